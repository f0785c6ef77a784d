// Stand-in for Windows' service control manager (System.ServiceProcess.ServiceController) and for the
// installer that registers a service (System.Configuration.Install.AssemblyInstaller): Mono leaves the
// first unimplemented and its AssemblyInstaller installs nothing. Services are kept where Windows keeps
// them, HKLM\SYSTEM\CurrentControlSet\Services\<name> in Mono's registry, with ImagePath (quoted),
// DisplayName and Status, so that a later run sees them. No process is started: Status is recorded.
// Mono's registry keeps key names in lower case, so the service name is kept as the value ServiceName.
using System.Collections;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public string DisplayName => Convert.ToString(Read("DisplayName"));

        public ServiceControllerStatus Status => (ServiceControllerStatus)Convert.ToInt32(Read("Status"));

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException($"An instance of the service '{ServiceName}' is already running.");
            Write(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException($"The service '{ServiceName}' is not started.");
            Write(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        /// <summary>The stand-in holds no handle of the service control manager.</summary>
        public void Dispose()
        {
        }

        public static ServiceController[] GetServices()
        {
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (services == null)
                    return new ServiceController[0];
                return services.GetSubKeyNames()
                    .Select(name => { using (var key = services.OpenSubKey(name)) return key?.GetValue("ImagePath") == null ? null : key.GetValue("ServiceName", name); })
                    .Where(name => name != null)
                    .Select(name => new ServiceController(Convert.ToString(name)))
                    .ToArray();
            }
        }

        private object Read(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName))
            {
                if (key?.GetValue("ImagePath") == null)
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                return key.GetValue(valueName);
            }
        }

        private void Write(ServiceControllerStatus status)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServicesKey + "\\" + ServiceName))
                key.SetValue("Status", (int)status, RegistryValueKind.DWord);
        }
    }
}

namespace System.Configuration.Install
{
    using System.ServiceProcess;

    public class AssemblyInstaller : IDisposable
    {
        private readonly string path;

        public AssemblyInstaller(string fileName, string[] commandLine)
        {
            path = fileName;
        }

        public bool UseNewContext { get; set; }

        /// <summary>
        /// Registers the executable as a stopped service named by its assembly's AssemblyTitle.
        /// </summary>
        public void Install(IDictionary stateSaver)
        {
            string fullPath = IO.Path.GetFullPath(path);
            // The AssemblyTitle is the file description of the executable's version resource.
            string name = Diagnostics.FileVersionInfo.GetVersionInfo(fullPath).FileDescription?.Trim();
            if (string.IsNullOrEmpty(name))
                throw new InvalidOperationException("No service installer was found in " + fullPath + ".");

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceController.ServicesKey + "\\" + name))
            {
                key.SetValue("ImagePath", "\"" + fullPath + "\"", RegistryValueKind.ExpandString);
                key.SetValue("ServiceName", name);
                key.SetValue("DisplayName", name);
                key.SetValue("Status", (int)ServiceControllerStatus.Stopped, RegistryValueKind.DWord);
            }
        }

        public void Commit(IDictionary savedState)
        {
        }

        public void Dispose()
        {
        }
    }
}

using System;
using System.IO;
using System.Linq;

using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading.Tasks;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using JALNEDOR.InGenious.Installer.CLI.Combined;

namespace JALNEDOR.InGenious.Installer.CLI.UninstallationSteps
{
    /// <summary>
    /// Contains main logic for uninstallation.
    /// </summary>
    public class Uninstallation
    {
        #region Public
        /// <summary>
        /// Uninstall InGenious application and dependencies.
        /// </summary>
        /// <returns></returns>
        public async Task UninstallInGenious()
        {
            Console.WriteLine("Uninstalling InGenious...");
            await Task.Delay(1000);

            ///Step 1: Uninstall background service.
            Console.WriteLine("Uninstalling background services...");
            // The path is read before the service is deleted, because sc delete removes the
            // registry entry it comes from.
            var servicePath = FindServicePath();
            UninstallService(servicePath);
            await Task.Delay(1000);

            // Processes are stopped before file removal, since running executables keep their
            // files locked.
            KillProcesses(Process.GetProcessesByName("JALNEDOR.InGenious"));
            KillProcesses(Process.GetProcessesByName("allscans")); // First time, when program was installed.

            ///Step 2: Remove files from installation directory.
            Console.WriteLine("Removing installation files...");
            // Deletes the folder two levels above the service executable:
            // C:\Apps\CalneRel\Service\svc.exe removes C:\Apps\CalneRel. An empty service path names
            // no folder, so no files are removed and the uninstall goes on.
            if (!string.IsNullOrEmpty(servicePath))
            {
                EmptyDirectory(Directory.GetParent(Directory.GetParent(servicePath).FullName).FullName);
            }

            ///Step 3: Unregister application.
            await Task.Delay(1000);
            Console.WriteLine("Unregistring application files...");
            RemoveUserChangeAbleSettingFromConfig();

            /// removing shortcut
            var shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "CalneRel InGenious.lnk");
            // File.Delete does not throw when the shortcut is already gone.
            File.Delete(shortcutPath);

            await Task.Delay(1000);

            Console.WriteLine("CalneRel InGenious is uninstalled successfully");
        }

        /// <summary>
        /// Uninstall E360 application.
        /// </summary>
        public async Task UninstallE360()
        {
            Console.WriteLine("Uninstalling CalneRel Enterprise 360...");
            await Task.Delay(1000);

            // The same executable used for installing, now given only -f.
            string e360ExePath = Path.Combine(Directory.GetCurrentDirectory(), CombinedConstants.E360ExecutablePath, CombinedConstants.E360ExecutableName);
            ProcessHelper installer = new ProcessHelper();
            installer.ProgressChanged += Installer_ProgressChanged;
            installer.ExecuteAsAdmin(e360ExePath, "-f");
        }

        public async Task UninstallFileSecure()
        {
            Console.WriteLine("Uninstalling CalneRel FileSecure...");
            await Task.Delay(1000);

            string fileSecureExePath = Path.Combine(Directory.GetCurrentDirectory(), CombinedConstants.FileSecureExecutablePath, CombinedConstants.FileSecureExecutableName);
            ProcessHelper installer = new ProcessHelper();
            installer.ProgressChanged += Installer_ProgressChanged;
            installer.ExecuteAsAdmin(fileSecureExePath, "-f");
        }

        private void Installer_ProgressChanged(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Kills the given processes.
        /// </summary>
        /// <param name="processes">An array of one or more processes to kill.</param>
        public static void KillProcesses(Process[] processes)
        {
            // kill each process and wait until it has exited.
            foreach (Process proc in processes)
            {
                // A process that has exited since it was listed is passed over. WaitForExit has no
                // timeout.
                try
                {
                    proc.Kill();
                    proc.WaitForExit();
                }
                catch (InvalidOperationException)
                {
                }
            }

        }

        /// <summary>
        /// remove 'USER_CHANGE_ABLE_SETTINGS' from config to again show setup screen for SMTP on next install.
        /// </summary>
        private void RemoveUserChangeAbleSettingFromConfig()
        {
            try
            {
                // This also repoints the shared settings path for the rest of the run.
                AppPreferences.UserPrefs.SettingsFilePath = Constants.Utility.GetProgramFilesFolder() + Common.Constants.AppConstants.CONFIG_INI_FILE_PATH;
                var iniData = Utility.IniHelper.ReadIniFromFile(AppPreferences.UserPrefs.SettingsFilePath);
                // Convert.ToString(true) stores "True".
                iniData["SETTINGS"]["USER_CHANGE_ABLE_SETTINGS"] = Convert.ToString(true);
                Utility.IniHelper.WriteToFile(AppPreferences.UserPrefs.SettingsFilePath, iniData);
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Handle display in case of failure.
        /// </summary>
        /// <param name="ex">Exception that occured during uninstallation.</param>
        public static void UninstallationFailed(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        
        /// <summary>
        /// Handle display in case of successful uninstallation.
        /// </summary>
        public static void UninstallationCompleted()
        {
            Console.WriteLine("CalneRel InGenious is uninstalled successfully");
        }
        #endregion

        #region Private
        /// <summary>
        /// Read registry to find service installation path.
        /// </summary>
        /// <returns></returns>
        public static string FindServicePath()
        {   ///Note: Keyname is hardcoded because it is fixed value. 
            ///So there is no reason to create unnecesssary  variables, init. and safe-guard extra checks.
            RegistryKey system = Registry.LocalMachine.OpenSubKey("SYSTEM", true);
            RegistryKey controlSet = system.OpenSubKey("CurrentControlSet", true);
            RegistryKey services = controlSet.OpenSubKey("Services", true);
            RegistryKey calneRelService = services.OpenSubKey("CalneRel InGenious", true);

            // Convert.ToString turns a missing key or value into an empty string.
            string servicePath = Convert.ToString(calneRelService?.GetValue("ImagePath"));
            calneRelService?.Close();
            services.Close();
            controlSet.Close();
            system.Close();

            ///Handling case if service is exist, but in some how path was removed manually from registry.
            string path = string.Empty;
            // Strips the first and last character, the surrounding quotes: "C:\a\svc.exe" becomes
            // C:\a\svc.exe. Values shorter than two characters throw and yield the empty path.
            try
            {   
                ///path coming from key is in raw-string format, so purifing it
                path = servicePath.Substring(1, (servicePath.Length - 2));
            }
            catch (Exception)
            {
                ///do nothing - an empty path is returned.
            }

            return path;
        }

        
        /// <summary>
        /// Delete installation directory.
        /// </summary>
        /// <param name="installationPath">Path to directory that is to be deleted</param>
        private void EmptyDirectory(string installationPath)
        {
            // Deletes the directory itself, not only its contents; any failure is ignored and
            // files may be left.
            DirectoryInfo installationDir = new DirectoryInfo(installationPath);
            try
            {
                if (installationDir.Exists)
                {
                    // Read-only attributes would make the recursive delete fail, so all attributes
                    // are cleared first.
                    SetAttributesNormal(installationDir);
                    installationDir.Delete(true);
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }
        
        /// <summary>
        /// Change file access attributes.
        /// </summary>
        /// <param name="dir">Directory info object.</param>
        private void SetAttributesNormal(DirectoryInfo dir)
        {
            // Children are handled before their parent.
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                SetAttributesNormal(subDir);
                subDir.Attributes = FileAttributes.Normal;
            }
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }

            dir.Attributes = FileAttributes.Normal;
        }

        

        /// <summary>
        /// Stops the service, kills its processes, then deletes its registration; any failure still
        /// runs the delete.
        /// </summary>
        public static void UninstallService(string exeFilename)
        {
            try
            {
                // If the service does not exist, reading Status throws and the catch still runs sc
                // delete.
                using ServiceController sc = new ServiceController("CalneRel InGenious");
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    // WaitForStatus has no timeout, so a service that never stops blocks here.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }

                KillProcesses(Process.GetProcessesByName("CalneRel InGenious"));
                KillProcesses(Process.GetProcessesByName("filescansilent"));

                ExecuteCommandSync("sc delete \"CalneRel InGenious\"");
            }
            catch(Exception)
            {
                Console.WriteLine("Please close the Service Viewer Window (if opened) if the service failed to uninstall.");
                ExecuteCommandSync("sc delete \"CalneRel InGenious\"");
            }
        }

        /// <summary>
        /// This method is used to execure terminal command synchronously.
        /// </summary>
        /// <param name="command">String containing command.</param>
        public static void ExecuteCommandSync(object command)
        {
            try
            {
                // The command object is turned into text by concatenation.
                var procStartInfo = new ProcessStartInfo("cmd", "/c " + command);
                procStartInfo.RedirectStandardOutput = true;
                procStartInfo.UseShellExecute = false;
                procStartInfo.CreateNoWindow = true;
                procStartInfo.Verb = "runas";
                using var proc = new Process { StartInfo = procStartInfo };
                proc.Start();

                // Reading output to the end blocks until cmd closes it, which makes the call
                // synchronous.
                Console.WriteLine(proc.StandardOutput.ReadToEnd());
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("InGenious Serice force uninsallation failed. " + ex.Message);
            }
        }
        #endregion
    }
}

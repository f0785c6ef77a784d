/*
 * Gives the installer tests their environment: the static constructor clears a scratch folder and
 * sets the Mono registry, path-mapping, desktop and PATH variables, which child processes started
 * later inherit. Tests call Reset and WorkFolder to get an empty machine and folder. They then
 * either run a built program under mono through Run or call installer code in-process through
 * Capture, and check services through Service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installers.Tests
{
    /// <summary>
    /// The machine the installers run on: Mono's registry and the desktop in a scratch folder,
    /// \Program Files at the file system's root, the cmd stand-in on PATH.
    /// </summary>
    public static class Machine
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Scratch = Path.Combine(Path.GetTempPath(), "calnerel-tests");
        public static readonly string Desktop = Path.Combine(Scratch, "Desktop");
        public const string Common = "/Program Files/CalneRel/Common";
        public const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        /// <summary>
        /// Name of the folder above the test binaries' folder, for example Debug for a base folder
        /// of .../bin/Debug/net48/, so the programs are looked for in the same build configuration.
        /// </summary>
        public static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        public static readonly string SuiteFolder = Path.Combine(Root, "001_JALNEDOR", "bin", Configuration, "net48");
        public static readonly string FileSecureFolder = Path.Combine(Root, "002_JALNEDORFileSecureInstallerCLI", "bin", Configuration, "net48");

        /// <summary>The build folder of JALNEDOR.exe or installFileSecure.exe.</summary>
        public static string FolderOf(string program) => program == "JALNEDOR.exe" ? SuiteFolder : FileSecureFolder;

        /// <summary>
        /// Runs once before Machine's first use; deleting the scratch folder here throws away the
        /// registry and desktop of an earlier run.
        /// </summary>
        static Machine()
        {
            if (Directory.Exists(Scratch))
                Directory.Delete(Scratch, true);
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Scratch, "registry"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
            // The stubs/cmd build folder goes first, so a lookup of cmd finds that build before
            // any other folder on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "cmd", "bin", Configuration, "net48")
                + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Climbs parent folders until one holds CalneRel.slnx. The trailing slash of the base
        /// directory is trimmed because Path.GetDirectoryName of a path ending in '/' returns that
        /// same folder, which would never climb.
        /// </summary>
        private static string FindRoot(string folder) =>
            File.Exists(Path.Combine(folder, "CalneRel.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));

        /// <summary>A machine where no product of the suite was ever installed.</summary>
        public static void Reset()
        {
            if (Directory.Exists("/Program Files/CalneRel"))
                Directory.Delete("/Program Files/CalneRel", true);
            if (Directory.Exists(Desktop))
                Directory.Delete(Desktop, true);
            Directory.CreateDirectory(Desktop);
            // CreateSubKey rather than OpenSubKey, so the Services key exists even on a fresh
            // registry; the false second argument makes deleting a missing tree a no-op.
            using (var services = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                services.DeleteSubKeyTree("CalneRel InGenious", false);
                services.DeleteSubKeyTree("CalneRel FileSecure", false);
            }
            foreach (string key in new[] { ".$enc", "filesecurefile", "*" })
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
        }

        /// <summary>A fresh working folder below the scratch folder.</summary>
        public static string WorkFolder(string name)
        {
            string folder = Path.Combine(Scratch, name);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs a built program under Mono in the given folder and returns all it printed.</summary>
        public static string Run(string folder, string program, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { program }.Concat(args.Select(a => "\"" + a + "\""))))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read, so a
                // full pipe on either side can't stall the child. The result is all of standard
                // output followed by all of standard error, not interleaved.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        /// <summary>Runs code of the installers in the given working folder and returns what it printed.</summary>
        public static string Capture(string folder, Action action)
        {
            // Console.Out and the current directory are process-wide, so this relies on the
            // assembly turning off test parallelization. The finally block restores both even when
            // action throws.
            var output = new StringWriter();
            var console = Console.Out;
            string current = Directory.GetCurrentDirectory();
            Console.SetOut(output);
            Directory.SetCurrentDirectory(folder);
            try
            {
                action();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Null when the service's key is missing, as after an uninstall.
        /// </summary>
        public static RegistryKey Service(string name) => Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + name);
    }
}

/*
 * Tests the uninstall path of both installers. Each test starts and ends with Machine.Reset; where
 * a test needs an installed product, it installs through InstallTests' methods in-process. It then
 * runs the built installer under mono and checks its output, the registry keys, the install
 * folders and the desktop. One test drives the confirmation prompt through a pseudo-terminal, one
 * starts from bare service keys, and one calls FindServicePath of both installers directly.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using FS = JALNEDOR.FileSecure.Installer.CLI;
using IG = JALNEDOR.InGenious.Installer.CLI;

namespace Installers.Tests
{
    /// <summary>
    /// Each installer, started after an install as a user starts it, removes what it finds.
    /// </summary>
    public class UninstallTests : System.IDisposable
    {
        private readonly string work;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a reset machine and
        /// an empty working folder; Dispose resets again afterwards.
        /// </summary>
        public UninstallTests()
        {
            Machine.Reset();
            work = Machine.WorkFolder("uninstall");
        }

        public void Dispose() => Machine.Reset();

        private void InstallInGenious()
        {
            Packages.InGenious(Path.Combine(work, "CFInGeniousFiles.zip"));
            // Capture makes the working folder current, where the package was just written, and
            // the install's console output is discarded.
            Machine.Capture(work, () => InstallTests.InstallInGenious(Path.Combine(work, "apps")));
        }

        /// <summary>
        /// Installs from the FileSecure installer's folder: the start menu has no folder here, so the
        /// start-menu shortcut lands in the working folder, where the uninstaller looks for it.
        /// </summary>
        private void InstallFileSecure()
        {
            // This package goes next to the standalone installer's build rather than into the
            // working folder.
            Packages.FileSecure(Path.Combine(Machine.FileSecureFolder, "CFFileSecureFiles.zip"));
            // The *\shell key is created before the install, since Reset deletes the whole * key.
            Registry.ClassesRoot.CreateSubKey(@"*\shell").Close();
            Machine.Capture(Machine.FileSecureFolder, () => InstallTests.InstallFileSecure(Path.Combine(work, "apps")));
        }

        [Fact]
        public void SuiteInstallerUninstallsAllItFinds()
        {
            InstallInGenious();
            InstallFileSecure();
            var config = JObject.Parse(File.ReadAllText(Path.Combine(Machine.Common, "config.json")));
            // Points the path recorded in the common config.json at a folder under the working
            // folder before the suite uninstalls.
            config["CF360_InstallationPath"] = Path.Combine(work, "apps", "CalneRel", "E360");
            File.WriteAllText(Path.Combine(Machine.Common, "config.json"), config.ToString());

            // With -f the uninstall starts without the confirmation prompt, which the prompt test
            // answers with keys.
            string output = Machine.Run(Machine.SuiteFolder, "JALNEDOR.exe", "-f");

            Assert.Contains("Starting uninstall...", output);
            Assert.Contains("[SC] DeleteService SUCCESS", output);
            Assert.Contains("CalneRel InGenious is uninstalled successfully", output);
            Assert.Contains("CalneRel Enterprise 360 is uninstalled successfully", output);
            Assert.Contains("CalneRel File Secure is uninstalled successfully", output);
            Assert.Null(Machine.Service("CalneRel InGenious"));
            Assert.False(Directory.Exists(Path.Combine(work, "apps", "CalneRel", "InGenious")));
            Assert.Contains("USER_CHANGE_ABLE_SETTINGS = True", File.ReadAllText(Path.Combine(Machine.Common, "config.ini")));
            Assert.False(File.Exists(Path.Combine(Machine.Desktop, "CalneRel InGenious.lnk")));
            Assert.Null(Machine.Service("CalneRel FileSecure"));

            // With nothing left installed, a run with a user and a company id goes on to license
            // validation.
            Assert.Contains("Validating user license...", Machine.Run(Machine.SuiteFolder, "JALNEDOR.exe", "-u", "a@b", "-c", "ACME1"));
        }

        [Fact]
        public void FileSecureInstallerUninstallsFileSecure()
        {
            InstallFileSecure();

            string output = Machine.Run(Machine.FileSecureFolder, "installFileSecure.exe", "-f");

            Assert.Contains("[SC] DeleteService SUCCESS", output);
            // The success message must be the last line printed.
            Assert.EndsWith("CalneRel File Secure is uninstalled successfully\n", output);
            Assert.Null(Machine.Service("CalneRel FileSecure"));
            Assert.False(Directory.Exists(Path.Combine(work, "apps", "CalneRel", "FileSecure")));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".$enc"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("filesecurefile"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"*\shell\Encrypt with FileSecure"));
            Assert.False(Directory.Exists(Path.Combine(Machine.Desktop, "My Secured Documents")));
            Assert.False(File.Exists(Path.Combine(Machine.Desktop, "CalneRel Security.lnk")));
            Assert.False(File.Exists(Path.Combine(Machine.FileSecureFolder, "CalneRel Security.lnk")));

            Assert.Contains("Validating user license...", Machine.Run(Machine.FileSecureFolder, "installFileSecure.exe", "-u", "a@b", "-c", "ACME1"));
        }

        [Fact]
        public void SuiteInstallerAsksAgainOnOtherKeysAndLeavesAllOnN()
        {
            InstallInGenious();

            // The prompt reads keys from a terminal: the keys go through a pseudo-terminal.
            var start = new ProcessStartInfo("script", "-qec \"mono JALNEDOR.exe\" /dev/null")
            {
                WorkingDirectory = Machine.SuiteFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            string output;
            // script -qec runs the command quietly in a pseudo-terminal and exits with its status;
            // /dev/null discards the typescript, and the output read here is what the terminal
            // showed.
            using (var process = Process.Start(start))
            {
                // The keys go without a newline: x is neither y nor n, so the prompt is shown
                // again, and n then declines.
                process.StandardInput.Write("xn");
                process.StandardInput.Flush();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            // Splitting on the prompt text gives one more piece than it has occurrences, so 2 here
            // means the prompt was shown twice, once per key.
            Assert.Equal(2, output.Split(new[] { "Are you sure want to uninstall? [y/n]" }, System.StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("Starting uninstall...", output);
            Assert.NotNull(Machine.Service("CalneRel InGenious"));
            // After n, the service, the install folder and the desktop shortcut are all still
            // there.
            Assert.True(Directory.Exists(Path.Combine(work, "apps", "CalneRel", "InGenious")));
            Assert.True(File.Exists(Path.Combine(Machine.Desktop, "CalneRel InGenious.lnk")));
        }

        [Fact]
        public void UninstallGoesOnWithoutAServicePathOrAContextMenuEntry()
        {
            // Service keys with an empty ImagePath and no install at all: there are no folders,
            // and no * key since Reset removed it, so there is no context-menu entry either.
            using (var services = Registry.LocalMachine.CreateSubKey(Machine.ServicesKey))
            {
                foreach (string name in new[] { "CalneRel InGenious", "CalneRel FileSecure" })
                {
                    using (var service = services.CreateSubKey(name))
                    {
                        service.SetValue("ImagePath", "");
                        service.SetValue("ServiceName", name);
                    }
                }
            }

            string output = Machine.Run(Machine.SuiteFolder, "JALNEDOR.exe", "-f");

            Assert.Contains("CalneRel InGenious is uninstalled successfully", output);
            Assert.Contains("CalneRel File Secure is uninstalled successfully", output);
            Assert.Null(Machine.Service("CalneRel InGenious"));
            Assert.Null(Machine.Service("CalneRel FileSecure"));
        }

        [Fact]
        public void FindServicePathStripsTheQuotesOfImagePathOrFindsNone()
        {
            // Without the service's key, as after an earlier uninstall, there is no path.
            Assert.Equal("", IG.UninstallationSteps.Uninstallation.FindServicePath());
            Assert.Equal("", FS.UninstallationSteps.Uninstallation.FindServicePath());

            using (var services = Registry.LocalMachine.CreateSubKey(Machine.ServicesKey))
            {
                using (var service = services.CreateSubKey("CalneRel InGenious"))
                    service.SetValue("ImagePath", "\"/apps/CalneRel/InGenious/svc.exe\"");
                using (var service = services.CreateSubKey("CalneRel FileSecure"))
                    service.SetValue("ImagePath", "\"/apps/CalneRel/FileSecure/app.exe\"");
            }

            // The surrounding double quotes of ImagePath are stripped from the returned path.
            Assert.Equal("/apps/CalneRel/InGenious/svc.exe", IG.UninstallationSteps.Uninstallation.FindServicePath());
            Assert.Equal("/apps/CalneRel/FileSecure/app.exe", FS.UninstallationSteps.Uninstallation.FindServicePath());
        }
    }
}

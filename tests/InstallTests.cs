/*
 * Runs the InGenious and FileSecure installers in-process, past their licence check, and checks
 * what they leave: extracted files, config files under Machine.Common, service entries, shortcut
 * files and registry file associations. Packages are built as local zips and reached through the
 * download-link environment variables as file URIs, or placed in the working folder.
 * InstallInGenious and InstallFileSecure set user details and the install folder on static state,
 * call PerformInstall and wait for the AutoResetEvent given to Installation. Callbacks runs posted
 * continuations on the test thread, so an exception from a failing install reaches the test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using FS = JALNEDOR.FileSecure.Installer.CLI;
using IG = JALNEDOR.InGenious.Installer.CLI;

namespace Installers.Tests
{
    /// <summary>
    /// Installs from behind the licence check: the tests set what a passed check sets, then call what
    /// Main calls next.
    /// </summary>
    public class InstallTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so Machine.Reset
        /// runs before and after every test.
        /// </summary>
        public InstallTests() => Machine.Reset();

        public void Dispose() => Machine.Reset();

        [Fact]
        public void InstallsInGeniousFromTheDownload()
        {
            string work = Machine.WorkFolder("ingenious");
            string download = Path.Combine(Machine.WorkFolder("downloads"), "CFInGeniousFiles.zip");
            Packages.InGenious(download);
            string prefs = Path.Combine(work, "prefs.ini");
            // The preferences are written as INI sections with KEY=value lines; further down they
            // are expected back in config.ini as KEY = value, with spaces around the equals sign.
            File.WriteAllText(prefs, "[DATA]\nEMAIL_ADDRESS=alerts@example.com\n[SETTINGS]\nSCAN_TYPE=1\n[MALWARE]\nDELETE_FILE=True\n");
            // AbsoluteUri turns the local zip path into a file URI, so the download reads the
            // package just built and needs no network.
            Environment.SetEnvironmentVariable("INGENIOUS_ZIP_DOWNLOAD_LINK", new Uri(download).AbsoluteUri);

            string output = Machine.Capture(work, () => InstallInGenious(Path.Combine(work, "apps"), prefs));

            string installed = Path.Combine(work, "apps", "CalneRel", "InGenious");
            Assert.True(File.Exists(Path.Combine(installed, "InGenious Service", "CalneRel InGenious.exe")));
            // The downloaded zip is expected to be gone from the working folder once the install
            // ends.
            Assert.False(File.Exists(Path.Combine(work, "CFInGeniousFiles.zip")));
            Assert.Equal("scan=all", File.ReadAllText(Path.Combine(work, "System32", "allscan.cfg")));
            Assert.Equal("someone@example.com", (string)JObject.Parse(File.ReadAllText(Path.Combine(Machine.Common, "config.json")))["Username"]);
            string ini = File.ReadAllText(Path.Combine(Machine.Common, "config.ini"));
            Assert.Contains("EMAIL_ADDRESS = alerts@example.com", ini);
            Assert.Contains("SCAN_TYPE = 1", ini);
            Assert.Contains("DELETE_FILE = True", ini);
            using (var service = Machine.Service("CalneRel InGenious"))
            {
                // The service entry's ImagePath is expected to be the service executable's full
                // path in double quotes, and Status 4 is ServiceControllerStatus.Running, so the
                // service has been registered and then started.
                Assert.Equal("\"" + Path.Combine(installed, "InGenious Service", "CalneRel InGenious.exe") + "\"", service.GetValue("ImagePath"));
                Assert.Equal(4, service.GetValue("Status"));
            }
            string target = "TargetPath=" + Path.Combine(installed, "InGenious App", "JALNEDOR.InGenious.exe");
            Assert.Contains(target, File.ReadAllText(Path.Combine(Machine.Desktop, "CalneRel InGenious.lnk")));
            Assert.Contains(target, File.ReadAllText(Path.Combine(work, "CalneRel InGenious.lnk")));
            // EndsWith with newline separators requires the health check to be the last step and
            // the success message to be the final line printed.
            Assert.EndsWith("Running initial health check...\nInGenious installed Successfully\n", output);
        }

        [Fact]
        public void AFailedDownloadOrADamagedPackageStopsTheInstall()
        {
            string work = Machine.WorkFolder("failed-install");
            string damaged = Machine.WorkFolder("damaged-packages");
            Packages.InGenious(Path.Combine(damaged, "CFInGeniousFiles.zip"));
            Packages.FileSecure(Path.Combine(damaged, "CFFileSecureFiles.zip"));
            Packages.DamageLastEntry(Path.Combine(damaged, "CFInGeniousFiles.zip"));
            Packages.DamageLastEntry(Path.Combine(damaged, "CFFileSecureFiles.zip"));
            IG.InstallationSteps.InstallationDir.Set(Path.Combine(work, "apps"), true, true);
            FS.InstallationSteps.InstallationDir.Set(Path.Combine(work, "apps"), true, true);
            var done = new AutoResetEvent(false);

            // Each installer runs under Callbacks, so an exception thrown in a posted
            // continuation, such as a download's completion, comes back as a value; Assert.IsType
            // requires exactly that type, not a subclass.
            void InstallFrom(string folder, Type error)
            {
                Environment.SetEnvironmentVariable("INGENIOUS_ZIP_DOWNLOAD_LINK", new Uri(Path.Combine(folder, "CFInGeniousFiles.zip")).AbsoluteUri);
                Environment.SetEnvironmentVariable("FILESECURE_ZIP_DOWNLOAD_LINK", new Uri(Path.Combine(folder, "CFFileSecureFiles.zip")).AbsoluteUri);
                Assert.IsType(error, Callbacks.Run(() => new IG.InstallationSteps.Installation(done).PerformInstall()));
                Assert.IsType(error, Callbacks.Run(() => new FS.InstallationSteps.Installation(done).PerformInstall()));
            }

            // A download that fails is not extracted; a package that can't be extracted is not installed.
            string output = Machine.Capture(work, () => InstallFrom(Machine.WorkFolder("no-packages"), typeof(WebException)));
            Assert.DoesNotContain("Extracting installation files...", output);
            // The damaged packages download but fail extraction with InvalidDataException.
            Machine.Capture(work, () => InstallFrom(damaged, typeof(InvalidDataException)));

            // WaitOne(0) checks without blocking that neither failed install signalled completion;
            // the checks after it require that no config folder, service entry or leftover zip was
            // created.
            Assert.False(done.WaitOne(0));
            Assert.False(Directory.Exists(Machine.Common));
            Assert.Null(Machine.Service("CalneRel InGenious"));
            Assert.Null(Machine.Service("CalneRel FileSecure"));
            Assert.False(File.Exists(Path.Combine(work, "CFInGeniousFiles.zip")));
            Assert.False(File.Exists(Path.Combine(work, "CFFileSecureFiles.zip")));
        }

        /// <summary>
        /// Runs what the installers post to the synchronization context, a download's completion
        /// among it, on the test's thread, and returns the first exception it throws.
        /// </summary>
        private sealed class Callbacks : SynchronizationContext
        {
            /// <summary>
            /// Post may be called from any thread; the unbounded collection queues the callbacks
            /// until Run takes them on the test thread.
            /// </summary>
            private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            /// <summary>
            /// Send is not overridden, so the base class runs sent callbacks at once on the calling
            /// thread; only posted ones are queued.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) => posted.Add(() => callback(state));

            /// <summary>
            /// Run installs this context as current, so awaits inside start capture it and post
            /// their continuations here. The loop ends when a callback throws or when none arrives
            /// within a minute. Record.Exception returns that first exception, or null if none is
            /// thrown.
            /// </summary>
            public static Exception Run(Action start)
            {
                var callbacks = new Callbacks();
                var previous = Current;
                SetSynchronizationContext(callbacks);
                try
                {
                    return Record.Exception(() =>
                    {
                        start();
                        while (callbacks.posted.TryTake(out Action callback, TimeSpan.FromMinutes(1)))
                            callback();
                    });
                }
                finally
                {
                    // The previous context is restored even when start throws, so later code on
                    // this thread doesn't post into a queue nobody drains.
                    SetSynchronizationContext(previous);
                }
            }
        }

        /// <summary>
        /// Preferences are loaded first when given. The UserValidation constructor reads an
        /// existing config.json into Information, so the user details set after it are the ones in
        /// place when PerformInstall runs.
        /// </summary>
        internal static void InstallInGenious(string folder, string prefs = null)
        {
            if (prefs != null)
                IG.AppPreferences.UserPrefs.LoadUserPrefs(prefs);
            new IG.InstallationSteps.UserValidation();
            IG.InstallationSteps.Information.UserInfo.Username = "someone@example.com";
            IG.InstallationSteps.Information.UserInfo.CompanyId = "ACME1";
            IG.InstallationSteps.Information.UserInfo.EncryptionKey = "KEY";
            IG.InstallationSteps.InstallationDir.Set(folder, true, true);
            var done = new AutoResetEvent(false);
            new IG.InstallationSteps.Installation(done).PerformInstall().GetAwaiter().GetResult();
            // The install counts as finished only once the event handed to Installation is set,
            // within one minute.
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void StartIngeniousServiceStopsAndStartsIt()
        {
            using (var service = Registry.LocalMachine.CreateSubKey(Machine.ServicesKey + @"\CalneRel InGenious"))
            {
                service.SetValue("ImagePath", "\"/apps/svc.exe\"");
                service.SetValue("DisplayName", "CalneRel InGenious");
                service.SetValue("Status", 4);
            }

            Assert.True(IG.AppPreferences.UserPrefs.StartIngeniousService(false));
            using (var service = Machine.Service("CalneRel InGenious"))
                Assert.Equal(1, service.GetValue("Status"));
            Assert.True(IG.AppPreferences.UserPrefs.StartIngeniousService(true));
            using (var service = Machine.Service("CalneRel InGenious"))
                Assert.Equal(4, service.GetValue("Status"));
        }

        [Fact]
        public void InstallsFileSecureFromThePackageInTheWorkingFolder()
        {
            string work = Machine.WorkFolder("filesecure");
            Packages.FileSecure(Path.Combine(work, "CFFileSecureFiles.zip"));
            Directory.CreateDirectory(Machine.Common);
            // An existing config.json with another user and an Enterprise 360 path is merged with
            // the user's fs-config.json: afterwards Username comes from UserInfo, Password is
            // dropped, FoldersToBackup comes from fs-config, FoldersToEncrypt gets the desktop
            // folder, and the other keys are kept.
            File.WriteAllText(Path.Combine(Machine.Common, "config.json"),
                "{\"Username\":\"old@example.com\",\"LastOnlineBackupDate\":\"2026-01-02T03:04:05\",\"CF360_InstallationPath\":\"/apps/CalneRel/E360\"}");
            string fsConfig = Path.Combine(work, "fs-config.json");
            File.WriteAllText(fsConfig, "{\"Username\":\"other@example.com\",\"Password\":\"p\",\"FoldersToBackup\":[\"/data\"]}");
            // HKCR\*\shell exists before the install; the Encrypt with FileSecure verb is expected
            // beneath it.
            Registry.ClassesRoot.CreateSubKey(@"*\shell").Close();

            Machine.Capture(work, () => InstallFileSecure(Path.Combine(work, "apps"), fsConfig));

            string installed = Path.Combine(work, "apps", "CalneRel", "FileSecure");
            Assert.True(File.Exists(Path.Combine(installed, "JALNEDOR.FileSecure.App.exe")));
            Assert.True(File.Exists(Path.Combine(Machine.Common, "filesecure.ini")));
            var config = JObject.Parse(File.ReadAllText(Path.Combine(Machine.Common, "config.json")));
            Assert.Equal("someone@example.com", (string)config["Username"]);
            Assert.Null((string)config["Password"]);
            Assert.Equal("/data", (string)config["FoldersToBackup"][0]);
            Assert.Equal(Path.Combine(Machine.Desktop, "My Secured Documents"), (string)config["FoldersToEncrypt"][0]);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), (DateTime)config["LastOnlineBackupDate"]);
            Assert.Equal("/apps/CalneRel/E360", (string)config["CF360_InstallationPath"]);

            string decrypt = Path.Combine(installed, "JALNEDOR.FileSecure.DecryptApp.exe");
            // .$enc maps to filesecurefile, whose open verb passes "1" and Decrypt verb "0" to the
            // decrypt app, with the exe path and %1 quoted in both.
            Assert.Equal("filesecurefile", Registry.GetValue(@"HKEY_CLASSES_ROOT\.$enc", "", null));
            Assert.Equal("\"" + decrypt + "\" \"%1\" \"1\"", Registry.GetValue(@"HKEY_CLASSES_ROOT\filesecurefile\shell\open\command", "", null));
            Assert.Equal("\"" + decrypt + "\" \"%1\" \"0\"", Registry.GetValue(@"HKEY_CLASSES_ROOT\filesecurefile\shell\Decrypt with FileSecure\command", "", null));
            Assert.Equal("\"" + Path.Combine(installed, "lock-128.ico") + "\"", Registry.GetValue(@"HKEY_CLASSES_ROOT\filesecurefile\DefaultIcon", "", null));
            Assert.Equal("\"" + Path.Combine(installed, "JALNEDOR.FileSecure.EncryptApp.exe") + "\" \"%1\"",
                Registry.GetValue(@"HKEY_CLASSES_ROOT\*\shell\Encrypt with FileSecure\command", "", null));
            using (var service = Machine.Service("CalneRel FileSecure"))
                Assert.Equal(4, service.GetValue("Status"));
            Assert.Contains("TargetPath=" + Path.Combine(installed, "JALNEDOR.FileSecure.UIApp.exe"),
                File.ReadAllText(Path.Combine(Machine.Desktop, "CalneRel Security.lnk")));
            Assert.True(File.Exists(Path.Combine(work, "CalneRel Security.lnk")));
            Assert.True(Directory.Exists(Path.Combine(Machine.Desktop, "My Secured Documents")));
        }

        internal static void InstallFileSecure(string folder, string fsConfig = null)
        {
            if (fsConfig != null)
                FS.AppPreferences.UserConfig.LoadUserConfig(fsConfig);
            new FS.InstallationSteps.UserValidation();
            FS.InstallationSteps.Information.UserInfo.Username = "someone@example.com";
            FS.InstallationSteps.Information.UserInfo.CompanyId = "ACME1";
            FS.InstallationSteps.Information.UserInfo.EncryptionKey = "KEY";
            FS.InstallationSteps.InstallationDir.Set(folder, true, true);
            var done = new AutoResetEvent(false);
            new FS.InstallationSteps.Installation(done).PerformInstall().GetAwaiter().GetResult();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void UserValidationReadsAnExistingUserFromCommonConfig()
        {
            // Both UserValidation constructors are expected to read the existing user from
            // config.json even with the byte order mark, setting UserExists and the user's fields,
            // including the hashed password and the encryption key.
            Directory.CreateDirectory(Machine.Common);
            // Written with a byte order mark, as some editors do.
            File.WriteAllText(Path.Combine(Machine.Common, "config.json"),
                "{\"Username\":\"old@example.com\",\"Password\":\"HASH\",\"CompanyId\":\"ACME9\",\"EncryptionKey\":\"K9\"}", new UTF8Encoding(true));

            new IG.InstallationSteps.UserValidation();
            new FS.InstallationSteps.UserValidation();

            Assert.True(IG.InstallationSteps.Information.UserPrefs.UserExists);
            Assert.Equal("old@example.com", IG.InstallationSteps.Information.UserInfo.Username);
            Assert.Equal("HASH", IG.InstallationSteps.Information.UserInfo.Password);
            Assert.Equal("ACME9", IG.InstallationSteps.Information.UserInfo.CompanyId);
            Assert.True(FS.InstallationSteps.Information.UserPrefs.UserExists);
            Assert.Equal("old@example.com", FS.InstallationSteps.Information.UserInfo.Username);
            Assert.Equal("K9", FS.InstallationSteps.Information.UserInfo.EncryptionKey);
        }
    }
}

/*
 * Checks how the suite installer chains its child installers, judged by their captured console
 * output, the shared config.json and the ProgressChanged lines of ProcessHelper. Machine.Reset
 * runs before and after each test, because xUnit builds a new instance per test and disposes it
 * afterwards. The first test puts user details and the install folder on the static state under
 * the IG alias before calling E360Installation and FileSecureInstallation, so those values must be
 * set first. The second test runs a child directly through ExecuteAsAdmin, once with too few
 * options and once with enough.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using IG = JALNEDOR.InGenious.Installer.CLI;

namespace Installers.Tests
{
    /// <summary>
    /// After InGenious, the suite installer runs the Enterprise 360 and FileSecure installers from
    /// Combined\CFApps below its folder and relays what they print.
    /// </summary>
    public class CombinedTests : System.IDisposable
    {
        public CombinedTests() => Machine.Reset();

        public void Dispose() => Machine.Reset();

        [Fact]
        public void RunsEnterprise360AndFileSecureInstallersWithEachValueAsOneArgument()
        {
            // The folder name holds quotes and a space, the username a space, and the company ID a
            // quote and a trailing backslash; the output assertion below passes only if each
            // reaches the child as one argument with its quoting intact.
            string root = Machine.WorkFolder("my \"apps\"");
            IG.InstallationSteps.Information.UserInfo.Username = "some one@example.com";
            IG.InstallationSteps.Information.UserInfo.CompanyId = "AC\"ME 1\\";
            IG.InstallationSteps.InstallationDir.Set(root, true, true);

            // Both installs share one Capture, so their relayed lines land in one string;
            // GetAwaiter().GetResult() blocks until each task ends and rethrows its exception
            // unwrapped instead of as an AggregateException.
            string output = Machine.Capture(Machine.SuiteFolder, () =>
            {
                JALNEDOR.Combined.Installer.CLI.Combined.CFApps.E360.E360Installation.InstallE360().GetAwaiter().GetResult();
                JALNEDOR.Combined.Installer.CLI.Combined.CFApps.FileSecure.FileSecureInstallation.InstallFileSecure(null).GetAwaiter().GetResult();
            });

            Assert.Contains("Installing CalneRel Enterprise 360 for some one@example.com (AC\"ME 1\\)...", output);
            var config = JObject.Parse(File.ReadAllText(Path.Combine(Machine.Common, "config.json")));
            Assert.Equal(Path.Combine(root, "CalneRel", "E360"), (string)config["CF360_InstallationPath"]);
            // The newline between the two lines checks that they are relayed in this order, one
            // after the other.
            Assert.Contains("Starting FileSecure installation...\nValidating user license...", output);
            Assert.Contains("License not valid", output);

            // A later start finds Enterprise 360 and takes only the uninstall options.
            Assert.Contains("Uninstalls CalneRel Applications without prompting user.", Machine.Run(Machine.SuiteFolder, "JALNEDOR.exe", "--help"));
        }

        [Fact]
        public void ChildErrorsAreRelayedAndFailTheRun()
        {
            // The handler locks the list, so lines raised from more than one thread can't corrupt
            // it while they are added.
            var relayed = new System.Collections.Generic.List<string>();
            var helper = new IG.Combined.ProcessHelper();
            helper.ProgressChanged += message => { lock (relayed) relayed.Add(message); };

            // With -u alone the child rejects the input for lacking an option from group 'cp',
            // which makes ExecuteAsAdmin return false; adding -c gives it enough to get past that
            // check.
            bool result = helper.ExecuteAsAdmin(Path.Combine(Machine.FileSecureFolder, "installFileSecure.exe"), "-u someone@example.com");

            Assert.False(result);
            Assert.Contains(relayed, line => line.Contains("At least one option from group 'cp'"));
            // A child that writes nothing to its error stream succeeds.
            Assert.True(helper.ExecuteAsAdmin(Path.Combine(Machine.FileSecureFolder, "installFileSecure.exe"), "-u someone@example.com -c ACME1"));
        }
    }
}

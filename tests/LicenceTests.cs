/*
 * Runs both installer executables as separate processes through Machine.Run and judges them only
 * by what they print. The first theory gives -u with -p or -c and expects the licence check to be
 * reached and to refuse, with no install started. The other tests give missing, blank or
 * unreadable input and expect an error message and no licence check.
 */
using System.IO;
using Xunit;

namespace Installers.Tests
{
    /// <summary>
    /// Both installers started as a user starts them: the licence server can't be reached, so every
    /// check refuses; input mistakes stop before the check.
    /// </summary>
    public class LicenceTests : System.IDisposable
    {
        /// <summary>
        /// Machine.Reset runs before and after each test, because xUnit builds and disposes a new
        /// instance for every test.
        /// </summary>
        public LicenceTests() => Machine.Reset();

        public void Dispose() => Machine.Reset();

        [Theory]
        [InlineData("JALNEDOR.exe", "-p", "secret")]
        [InlineData("JALNEDOR.exe", "-c", "ACME1")]
        [InlineData("installFileSecure.exe", "-p", "secret")]
        [InlineData("installFileSecure.exe", "-c", "ACME1")]
        public void LicenceCheckRefuses(string program, string option, string value)
        {
            // Each row pairs -u with either -p or -c; CombinedTests shows that -u alone fails the
            // 'cp' group, so one of the two is enough to reach the check.
            string output = Machine.Run(Machine.FolderOf(program), program, "-u", "someone@example.com", option, value);

            Assert.Contains("Validating user license...", output);
            Assert.Contains("License not valid", output);
            Assert.DoesNotContain("Starting install", output);
        }

        [Theory]
        [InlineData("JALNEDOR.exe", "Required option 'u, username' is missing.", "-c", "ACME1")]
        [InlineData("JALNEDOR.exe", "At least one option from group 'cp'", "-u", "someone@example.com")]
        [InlineData("JALNEDOR.exe", "A valid config.json file is required.", "-u", "a@b", "-c", "ACME1", "-f", "/no/such/config.json")]
        [InlineData("JALNEDOR.exe", "A valid config.json file is required.", "-u", "a@b", "-c", "ACME1", "-f", "/etc/hostname")]
        [InlineData("JALNEDOR.exe", "CalneRel account email address cannot be null/whitespace.", "-u", " ", "-c", "ACME1")]
        [InlineData("JALNEDOR.exe", "Company ID cannot be null/whitespace.", "-u", "a@b", "-c", " ")]
        [InlineData("JALNEDOR.exe", "Password cannot be null/whitespace.", "-u", "a@b", "-p", " ")]
        [InlineData("installFileSecure.exe", "CalneRel account email address cannot be null/whitespace.", "-u", " ", "-p", "secret")]
        [InlineData("installFileSecure.exe", "Company ID cannot be null/whitespace.", "-u", "a@b", "-c", " ")]
        [InlineData("installFileSecure.exe", "Password cannot be null/whitespace.", "-u", "a@b", "-p", " ")]
        public void InputMistakesStopBeforeTheLicenceCheck(string program, string message, params string[] args)
        {
            string output = Machine.Run(Machine.FolderOf(program), program, args);

            Assert.Contains(message, output);
            Assert.DoesNotContain("Validating user license...", output);
        }

        [Fact]
        public void AnInGeniousConfigIniThatCantBeLoadedStopsBeforeTheLicenceCheck()
        {
            string ini = Path.Combine(Machine.WorkFolder("prefs"), "config.ini");
            // The file has the three sections of a preferences file but SCHEDULED_SCAN=yes under
            // SETTINGS, and loading it is expected to fail with the config.ini message before any
            // licence check.
            File.WriteAllText(ini, "[DATA]\n[SETTINGS]\nSCHEDULED_SCAN=yes\n[MALWARE]\n");

            string output = Machine.Run(Machine.SuiteFolder, "JALNEDOR.exe", "-u", "a@b", "-c", "ACME1", "-i", ini);

            Assert.Contains("A valid config.ini file is required.", output);
            Assert.DoesNotContain("Validating user license...", output);
        }
    }
}

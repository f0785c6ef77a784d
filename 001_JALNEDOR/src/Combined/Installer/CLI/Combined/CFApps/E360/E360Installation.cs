/*
 * Launches the Enterprise 360 installer, found under the current working directory, with elevated
 * rights and prints each progress message it reports. The user name, company ID and installation
 * root are read from the shared Information state. Each is wrapped by QuoteArgument and passed as
 * -u, -c and -l.
 */
using JALNEDOR.InGenious.Installer.CLI;
using JALNEDOR.InGenious.Installer.CLI.Combined;
using JALNEDOR.InGenious.Installer.CLI.InstallationSteps;
using System;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Information = JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information;

namespace JALNEDOR.Combined.Installer.CLI.Combined.CFApps.E360
{
    public class E360Installation
    {
        /// <summary>
        /// Call Install Enterprise 360
        /// </summary>
        /// <returns></returns>
        public static async Task InstallE360()
        {
            Console.WriteLine("Starting Eterprise 360 installation...");
            await Task.Delay(1000);

            string e360ExePath = Path.Combine(Directory.GetCurrentDirectory(), CombinedConstants.E360ExecutablePath, CombinedConstants.E360ExecutableName);
            string installationPath = Information.UserPrefs.InstallationFolder;
            DirectoryInfo directory = new DirectoryInfo(installationPath);
            // Same root rule as FileSecure: D:\X\CalneRel is passed as D:\X.
            if (directory.Name.Equals("CalneRel", StringComparison.OrdinalIgnoreCase))
            {
                installationPath = directory.Parent.FullName;
            }
            // For user x, company 42 and root D:\X the arguments read -u "x" -c "42" -l "D:\X".
            string parameters = "-u " + QuoteArgument(Information.UserInfo.Username) + " -c " + QuoteArgument(Information.UserInfo.CompanyId) + " -l " + QuoteArgument(installationPath);
            await Task.Run(() => 
            {
                ProcessHelper installer = new ProcessHelper();
                // The handler is subscribed before the call, so any message raised during the run
                // reaches the console.
                installer.ProgressChanged += Installer_ProgressChanged;
                return installer.ExecuteAsAdmin(e360ExePath, parameters);
            });
            await Task.Delay(1000);
        }

        private static void Installer_ProgressChanged(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Wraps a value in quotes so it is passed as a single command-line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            // A quote and the backslashes just before it become doubled backslashes plus an
            // escaped quote, so one argument stays one argument: a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they cannot escape the closing quote: D:\X\
            // becomes "D:\X\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }
    }
}

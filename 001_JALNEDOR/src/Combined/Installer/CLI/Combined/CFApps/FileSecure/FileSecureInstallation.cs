using JALNEDOR.InGenious.Installer.CLI;
using JALNEDOR.InGenious.Installer.CLI.Combined;
using JALNEDOR.InGenious.Installer.CLI.InstallationSteps;
using System;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Information = JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information;

namespace JALNEDOR.Combined.Installer.CLI.Combined.CFApps.FileSecure
{
    /// <summary>
    /// Launches the bundled FileSecure installer with the account, company, install root and config
    /// path as arguments.
    /// </summary>
    public class FileSecureInstallation
    {

        /// <summary>
        /// Call Install FileSecure
        /// </summary>
        /// <param name="configFilePath">Path to config/json containing config.</param>
        /// <returns></returns>
        public static async Task InstallFileSecure(string configFilePath)
        {
            Console.WriteLine("Starting FileSecure installation...");
            string fileSecureExePath = Path.Combine(Directory.GetCurrentDirectory(), CombinedConstants.FileSecureExecutablePath, CombinedConstants.FileSecureExecutableName);
            string installationPath = Information.UserPrefs.InstallationFolder;
            DirectoryInfo directory = new DirectoryInfo(installationPath);
            // The child installer takes the root folder, so a trailing CalneRel folder is replaced
            // by its parent, e.g. C:\Apps\CalneRel becomes C:\Apps.
            if (directory.Name.Equals("CalneRel", StringComparison.OrdinalIgnoreCase))
            {
                installationPath = directory.Parent.FullName;
            }
            // A null config path still passes -f, followed by an empty quoted value.
            string parameters = "-u " + QuoteArgument(Information.UserInfo.Username) + " -c " + QuoteArgument(Information.UserInfo.CompanyId) + " -l " + QuoteArgument(installationPath) + " -f " + QuoteArgument(configFilePath);
            await Task.Run(() =>
            {
                ProcessHelper installer = new ProcessHelper();
                installer.ProgressChanged += Installer_ProgressChanged;
                return installer.ExecuteAsAdmin(fileSecureExePath, parameters);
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
            // Backslashes before a quote are doubled and the quote escaped; trailing backslashes
            // are doubled so the closing quote stays unescaped: C:\dir\ becomes "C:\dir\\".
            string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }
    }
}

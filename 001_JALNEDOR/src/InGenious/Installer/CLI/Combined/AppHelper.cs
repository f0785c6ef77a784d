/*
 * Checks whether related apps are present on this machine. One method reads the shared config.json
 * in the commons folder under Program Files and treats a non-blank installation path there as
 * installed. The other scans the Windows services for an exact service name.
 */
using JALNEDOR.InGenious.Installer.CLI.Constants;
using JALNEDOR.InGenious.Installer.CLI.Entities;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using System.ServiceProcess;
using System.IO;

namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public static class AppHelper
    {
        public static bool IsE360AppInstalled()
        {
            bool exists = false;
            var programFilesFolder = Constants.Utility.GetProgramFilesFolder() + AppConstants.COMMONS_FOLDER_PATH;
            var path = Path.Combine(programFilesFolder, AppConstants.CONFIG_FILE_NAME);

            if (File.Exists(path))
            {
                var config = JsonHelper.ReadObjectFromFile<Config>(path);
                if (!string.IsNullOrWhiteSpace(config.CF360_InstallationPath))
                {
                    exists = true;
                }
            }

            return exists;
        }

        public static bool IsAppInstalled(string serviceName)
        {
            bool exists = false;
            ServiceController[] scServices;
            scServices = ServiceController.GetServices();
            foreach (ServiceController scTemp in scServices)
            {
                // The comparison is ordinal and case-sensitive, and the loop keeps going after a
                // match, so duplicate names change nothing.
                if (scTemp.ServiceName == serviceName)
                {
                    exists = true;
                }
            }

            return exists;
        }
    }
}

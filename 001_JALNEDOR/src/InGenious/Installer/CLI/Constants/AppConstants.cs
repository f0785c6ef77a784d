/*
 * File names, the commons folder fragment and download settings used by the installer steps.
 * COMMONS_FOLDER_PATH here ends with a backslash, so a file name can be appended directly, as
 * WriteConfigIniFile does.
 */
namespace JALNEDOR.InGenious.Installer.CLI.Constants
{
    public class AppConstants
    {
        public const string ADMIN_CONSOLE_FILENAME = "JALNEDOR.InGenious.exe";
        public const string ZIP_FILENAME = "CFInGeniousFiles.zip";
        public const string CONFIG_FILE_NAME = "config.json";
        public const string CONFIG_INI_FILE_NAME = "config.ini";
        public const string COMMONS_FOLDER_PATH = @"\CalneRel\Common\";
        public const string ZIP_DOWNLOAD_LINK = @"https://installer-portal.example/Download/CFInGeniousFiles.zip";
        public const string DEFAULT_ENCRYPTION_KEY = "0123456789ABCDEF";
    }
}

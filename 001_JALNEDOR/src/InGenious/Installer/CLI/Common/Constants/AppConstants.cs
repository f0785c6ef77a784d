/*
 * Path fragments that callers append to a base folder. Each starts with a backslash, so plain
 * concatenation is used; Path.Combine would treat the fragment as rooted and drop the base.
 */
namespace JALNEDOR.InGenious.Installer.CLI.Common.Constants
{
    public class AppConstants
    {
        public const string CONFIG_INI_FILE_PATH = @"\CalneRel\Common\config.ini";
        public const string VIOLATIONS_FILE_NAME = @"\violations.txt";
        public const string COMMONS_FOLDER_PATH = @"\CalneRel\Common";
        public const string CUSTOM_SCRIPTS_FOLDER = @"\Custom Scripts";
        public const string POWERSCRIPT_FILE_PATH = @"\HealthCheck.ps1";
    }
}

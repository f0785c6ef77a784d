/*
 * Pairs a relative folder with an executable file name for each bundled app installer. The folders
 * use backslashes and have no leading or trailing separator.
 */
namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public class CombinedConstants
    {
        public const string E360ExecutablePath = @"Combined\CFApps\E360\CLI";
        public const string E360ExecutableName = "installE360.exe";

        public const string FileSecureExecutablePath = @"Combined\CFApps\FileSecure\CLI";
        public const string FileSecureExecutableName = "installFileSecure.exe";
    }
}

namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public class CombinedConstants
    {
        public const string E360ExecuteablePath = @"Combined\CFApps\E360\CLI";
        public const string E360ExecuteableName = "installE360.exe";

        public const string FileSecureExecuteablePath = @"Combined\CFApps\FileSecure\CLI";
        public const string FileSecureExecuteableName = "installFileSecure.exe";
    }
}

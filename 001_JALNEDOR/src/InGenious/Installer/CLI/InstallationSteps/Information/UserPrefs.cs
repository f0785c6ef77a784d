/*
 * Process-wide install choices. InstallationDir.Set fills the folder and shortcut flags,
 * UserValidation sets UserExists, and Installation reads them all.
 */
namespace JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information
{
    public static class UserPrefs
    {
        public static string InstallationFolder { get; set; }
        public static bool IsCreateDesktopShortcut { get; set; }
        public static bool IsCreateStartmenuShortcut { get; set; }
        public static bool IsLaunchAfterInstall { get; set; }
        public static bool UserExists { get; set; }
    }
}

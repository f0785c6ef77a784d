/*
 * Turns the user's install options into UserPrefs in one call.
 */
namespace JALNEDOR.InGenious.Installer.CLI.InstallationSteps
{
    using Constants;
    using JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information;
    using System.IO;

    public static class InstallationDir
    {
        public static void Set(string installationDir, bool? isCreateDesktopShortcut, bool? isCreateStartmenuShortcut)
        {
            var programFilesFolder = Utility.GetProgramFilesFolder() ?? "";

                // A blank or null folder falls back to Program Files on the system drive, and a
                // fixed subfolder is appended either way. For example, "D:\Apps" gives
                // "D:\Apps\CalneRel".
                UserPrefs.InstallationFolder = Path.Combine(
                    string.IsNullOrWhiteSpace(installationDir) ? programFilesFolder : installationDir, "CalneRel");

                // Null counts as yes; only an explicit false turns a shortcut off.
                UserPrefs.IsCreateDesktopShortcut = isCreateDesktopShortcut != false;
                UserPrefs.IsCreateStartmenuShortcut = isCreateStartmenuShortcut != false;
        }
    }
}

/*
 * Records where to install and which shortcuts to create in the shared preferences, which the
 * installation step reads later.
 */
using System.IO;

namespace JALNEDOR.FileSecure.Installer.CLI.InstallationSteps
{
     public static class InstallationDir
     {
          public static void Set(string installationDir, bool? isCreateDesktopShortcut, bool? isCreateStartmenuShortcut)
          {
               string programFilesFolder = Constants.Utility.GetProgramFilesFolder() ?? "";
               // A blank directory falls back to Program Files, and two fixed subfolders are
               // always appended, e.g. D:\Apps gains those two levels.
               Information.UserPrefs.InstallationFolder = Path.Combine(string.IsNullOrWhiteSpace(installationDir) ? programFilesFolder : installationDir, "CalneRel", "FileSecure");

               // Null counts as yes: only an explicit false turns a shortcut off.
               Information.UserPrefs.IsCreateDesktopShortcut = isCreateDesktopShortcut != false;
               Information.UserPrefs.IsCreateStartmenuShortcut = isCreateStartmenuShortcut != false;
          }
     }
}

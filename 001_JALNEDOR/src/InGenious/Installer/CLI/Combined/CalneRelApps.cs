/*
 * Process-wide static flags, one per related app, that stay false until code sets them after
 * detection.
 */
using System.Security.Policy;

namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public static class CalneRelApps
    {
        public static bool IsInGeniousInstalled { get; set; }
        public static bool IsE360Installed { get; set; }
        public static bool IsFileSecureInstalled { get; set; }
    }
}

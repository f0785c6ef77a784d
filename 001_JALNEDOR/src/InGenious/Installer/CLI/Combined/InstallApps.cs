/*
 * Static flags choosing which apps to install; both start false until set.
 */
namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public static class InstallApps
    {
        public static bool InGenious { get; set; }

        public static bool E360 { get; set; }
    }
}

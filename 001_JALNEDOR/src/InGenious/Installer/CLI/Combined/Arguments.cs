/*
 * Names the command-line switch "-f" as ForceUninstall for argument matching.
 */
namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public class Arguments
    {
        public const string ForceUninstall = "-f";
    }
}

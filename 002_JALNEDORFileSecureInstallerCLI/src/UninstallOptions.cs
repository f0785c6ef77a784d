/*
 * Uninstall-mode option: -f or --force skips the yes/no prompt.
 */
using CommandLine;

namespace JALNEDOR.FileSecure.Installer.CLI
{
     public class UninstallOptions
     {
          [Option('f', "force", HelpText = "Uninstalls File Secure without prompting user.", Required = false)]
          public bool ForceUninstall
          {
               get;
               set;
          }
     }
}

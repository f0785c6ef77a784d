/*
 * Service lookup and shell-command helpers, used to detect an installation and to remove the
 * service.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace JALNEDOR.FileSecure.Installer.CLI.Utility
{
     public static class AppHelper
     {
          /// <summary>
          /// Scans every installed service for an exact, case-sensitive name match; the loop does
          /// not stop at the first hit.
          /// </summary>
          public static bool IsAppInstalled()
          {
               bool isInstalled = false;
               ServiceController[] scServices = ServiceController.GetServices();

               foreach (ServiceController scTemp in scServices)
               {
                    if (scTemp.ServiceName == Constants.AppConstants.SERVICE_NAME)
                    {
                         isInstalled = true;
                    }
               }

               return isInstalled;
          }

          public static void ExecuteCommandSync(Object command)
          {
               try
               {
                    // cmd /c runs the command and exits. Output is redirected, which needs
                    // UseShellExecute false, and no window is shown.
                    ProcessStartInfo procStartInfo = new("cmd", "/c " + command)
                    {
                         RedirectStandardOutput = true,
                         UseShellExecute = false,
                         CreateNoWindow = true,
                         Verb = "runas"
                    };
                    using Process proc = new()
                    {
                         StartInfo = procStartInfo
                    };
                    _ = proc.Start();

                    // Get the output into a string
                    Console.WriteLine(proc.StandardOutput.ReadToEnd());
                    // All output is read before this wait so that a full output pipe cannot block
                    // the child process.
                    proc.WaitForExit();
               }
               catch (Exception ex)
               {
                    // A failure to start is printed, not thrown.
                    Console.WriteLine("InGenious Serice force uninsallation failed. " + ex.Message);
               }
          }
     }
}

/*
 * Removes an installation in a fixed order. It stops the app's processes, reads the service's
 * executable path from the registry, deletes the service, and empties that executable's folder. It
 * then removes the shell and service registry entries, the desktop folder and both shortcuts. The
 * path must be read before the service is deleted, because deleting a service removes the registry
 * key the path comes from. Failures while deleting the service or the files are caught, so the run
 * goes on to the later steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;

using JALNEDOR.FileSecure.Installer.CLI.Utility;

using Microsoft.Win32;

using AppHelper = JALNEDOR.FileSecure.Installer.CLI.Utility.AppHelper;

namespace JALNEDOR.FileSecure.Installer.CLI.UninstallationSteps
{
     public class Uninstallation
     {
          public async Task Uninstall()
          {
               Console.WriteLine("Starting uninstall...");
               await Task.Delay(1000);

               // App instances are stopped first so their files can be deleted.
               KillProcesses(Process.GetProcessesByName("JALNEDOR.FileSecure.App"));

               Console.WriteLine("Uninstalling background services...");
               string servicePath = FindServicePath();
               UninstallService(servicePath);

               await Task.Delay(1000);
               Console.WriteLine("Removing installation files...");
               /* An empty service path names no folder, so no files are removed and the uninstall goes on */
               if (!string.IsNullOrEmpty(servicePath))
               {
                    // The executable's parent folder is treated as the installation folder and
                    // removed.
                    EmptyDirectory(Directory.GetParent(servicePath).FullName);
               }

               await Task.Delay(1000);
               Console.WriteLine("Unregistring application files...");
               ModifyRegistry();

               await Task.Delay(1000);
               var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
               var securedDocumentsPath = Path.Combine(desktopDir, "My Secured Documents");
               if (Directory.Exists(securedDocumentsPath))
               {
                    // Deleted recursively, including any files the user placed in it.
                    Directory.Delete(securedDocumentsPath,true);
               }

               var desktopShortcutPath = Path.Combine(desktopDir, @"CalneRel Security.lnk");
               if (File.Exists(desktopShortcutPath))
               {
                    File.Delete(desktopShortcutPath);
               }

               var startMenuShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "CalneRel Security.lnk");
               if (File.Exists(startMenuShortcutPath))
               {
                    File.Delete(startMenuShortcutPath);
               }

               await Task.Delay(1000);

               Console.WriteLine("CalneRel File Secure is uninstalled successfully");
          }

          /// <summary>
          /// Each Kill is followed by a wait for exit so the process's files are released before
          /// the next step.
          /// </summary>
          public static void KillProcesses(Process[] processes)
          {
               foreach (Process p in processes)
               {
                    /* A process that has exited since it was listed is passed over */
                    try
                    {
                         p.Kill();
                         p.WaitForExit();
                    }
                    catch (InvalidOperationException)
                    {
                    }
               }
          }

          /* Remove the registry entries of the File Secure app */
          public static void ModifyRegistry()
          {
               var key = Registry.ClassesRoot;
               // With false as the second argument, a key that is already gone is skipped instead
               // of throwing.
               key.DeleteSubKeyTree(".$enc", false);

               /* Context menu entry, which an earlier uninstall may have removed */
               key.OpenSubKey("*", true)?.OpenSubKey("shell", true)?.DeleteSubKeyTree("Encrypt with FileSecure", false);

               /* Encrypted file handler */
               key.DeleteSubKeyTree("filesecurefile", false);
               key.Close();

               /* Service registry */
               RegistryKey system = Registry.LocalMachine.OpenSubKey(@"SYSTEM", true);
               RegistryKey controlSet = system.OpenSubKey(@"CurrentControlSet", true);
               RegistryKey services = controlSet.OpenSubKey(@"Services", true);
               services.DeleteSubKeyTree(Constants.AppConstants.SERVICE_NAME, false);
               services.Close();
               controlSet.Close();
               system.Close();
          }

          public static void UninstallationFailed(Exception ex)
          {
               Console.WriteLine(ex.Message);
          }

          public static void UninstallationCompleted()
          {
               Console.WriteLine("CalneRel InGenious is uninstalled successfully");
          }

          /* Find service path from the registry */
          public static string FindServicePath()
          {
               RegistryKey system = Registry.LocalMachine.OpenSubKey(@"SYSTEM", true);
               RegistryKey controlSet = system.OpenSubKey(@"CurrentControlSet", true);
               RegistryKey services = controlSet.OpenSubKey(@"Services", true);
               RegistryKey service = services?.OpenSubKey(Constants.AppConstants.SERVICE_NAME, true);
               // Convert.ToString turns a missing value into an empty string, so path is never
               // null.
               string path = Convert.ToString(service?.GetValue("ImagePath"));
               service?.Close();

               services?.Close();
               controlSet.Close();
               system.Close();

               string programPath = string.Empty;
               try
               {
                    /* The path is quoted, so the first and the last character are skipped */
                    programPath = path?.Substring(1, path.Length - 2);
               }
               catch (Exception)
               {
               }

               // For example, a stored value "C:\X\app.exe" in quotes yields C:\X\app.exe. An
               // empty value makes Substring throw, which leaves the empty string.
               return programPath;
          }

          /* Remove installation files */
          private void EmptyDirectory(string installationPath)
          {
               // Any failure, such as a file still in use, is swallowed so the uninstall carries
               // on.
               DirectoryInfo directory = new(installationPath);
               try
               {
                    if (directory.Exists)
                    {
                         // Read-only attributes are cleared first, because Delete fails on
                         // read-only files.
                         SetAttributesNormal(directory);
                         directory.Delete(true);
                    }
               }
               catch (Exception)
               {
               }
          }

          /// <summary>
          /// Depth first: each subfolder's contents are cleared before the subfolder itself, and
          /// the folder's own attribute is cleared last.
          /// </summary>
          private void SetAttributesNormal(DirectoryInfo dir)
          {
               foreach (DirectoryInfo subDir in dir.GetDirectories())
               {
                    SetAttributesNormal(subDir);
                    subDir.Attributes = FileAttributes.Normal;
               }
               foreach (FileInfo file in dir.GetFiles())
               {
                    file.Attributes = FileAttributes.Normal;
               }
               dir.Attributes = FileAttributes.Normal;
          }

          public static void UninstallService(string exeFilename)
          {
               try
               {
                    using ServiceController service = new(Constants.AppConstants.SERVICE_NAME);
                    // Stop applies only to a running service, and WaitForStatus blocks until it
                    // has fully stopped.
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                         service.Stop();
                         service.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                    KillProcesses(Process.GetProcessesByName("JALNEDOR.FileSecure.App"));
                    // Deletes the service through sc, run hidden via cmd.
                    AppHelper.ExecuteCommandSync("sc delete \"CalneRel FileSecure\"");
               }
               catch
               {
                    // Any failure, including a service that does not exist, ends this step with a
                    // hint, and the uninstall continues.
                    Console.WriteLine("Please close the Service Viewer Window (if opened) & try again.");
               }
          }
     }
}

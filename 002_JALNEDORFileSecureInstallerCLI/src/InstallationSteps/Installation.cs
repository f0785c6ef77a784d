/*
 * Downloads the installation archive, or reuses one already in the application data folder, and
 * unpacks it into the chosen folder. It then copies the config files, writes shell registration
 * entries, installs and starts the Windows service, and creates shortcuts and a desktop folder.
 * PerformInstall only starts the work, and the completion handler does the rest: it is called
 * directly when the archive exists, or raised by the web client when the download ends. finalPath
 * carries the archive location from PerformInstall to the handler. The shared AutoResetEvent is
 * set only after every step has succeeded, so the caller waits on that event rather than on the
 * returned task.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices;
using JALNEDOR.FileSecure.Installer.CLI.AppPreferences;
using JALNEDOR.FileSecure.Installer.CLI.InstallationSteps.Information;

namespace JALNEDOR.FileSecure.Installer.CLI.InstallationSteps
{
     public class Installation
     {
          private string finalPath;
          /// <summary>
          /// Owned by the caller, which waits on it; it is set at most once per successful install.
          /// </summary>
          private readonly System.Threading.AutoResetEvent installationCompletedEvent;

          public Installation(System.Threading.AutoResetEvent installationCompletedEvent)
          {
               this.installationCompletedEvent = installationCompletedEvent;
          }

          /// <summary>
          /// finalPath is stored before either branch, because the completion handler reads it in
          /// both cases.
          /// </summary>
          public async System.Threading.Tasks.Task PerformInstall()
          {
               Console.WriteLine("Starting install...");
               await System.Threading.Tasks.Task.Delay(1000);

               Console.WriteLine("Downloading installation package... ");
               // The environment variable overrides the built-in download address when it is set.
               string downloadURL = Environment.GetEnvironmentVariable("FILESECURE_ZIP_DOWNLOAD_LINK") ?? @"https://downloads.example/download/CalneRel%20FileSecure.zip";
               string archiveFileName = Constants.AppConstants.ZIP_FILENAME;
               string downloadDirectoryAppData = Constants.Utility.GetApplicationDirectory();
               finalPath = Path.Combine(downloadDirectoryAppData, archiveFileName);

               // An archive left from an earlier run skips the download. The null arguments tell
               // the handler there is no download result to check.
               if (File.Exists(finalPath))
               {
                    Console.WriteLine($"{Environment.NewLine}Required files already downloaded");
                    Client_DownloadFileCompleted(null, null);
               }
               else
               {
                    // The progress bar exists only on the download path, which is why the handler
                    // checks it for null before disposing it.
                    _downloadProgress = new ProgressBar();
                    using WebClient client = new();
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                    // Returns at once, so the task completes before the file arrives; the
                    // completed handler runs later.
                    client.DownloadFileAsync(new Uri(downloadURL), finalPath);
               }
          }

          ProgressBar _downloadProgress;
          private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
          {
               // ProgressPercentage runs from 0 to 100 and is scaled to a fraction, e.g. 45
               // becomes 0.45.
               _downloadProgress.Report((double)e.ProgressPercentage / 100);
          }

          /// <summary>
          /// Runs the installation steps in order, and later steps depend on what earlier ones put
          /// in place: the registry entries, service and shortcuts all point into the extracted
          /// folder.
          /// </summary>
          private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
          {
               if (_downloadProgress != null)
               {
                    _downloadProgress.Dispose();
                    // Ends the progress line so the next message starts on a fresh line.
                    Console.WriteLine();
               }

               /* A failed or cancelled download stops the install. Its partial file is deleted, or the
                  next run would take it as downloaded. */
               if (e != null && (e.Error != null || e.Cancelled))
               {
                    File.Delete(finalPath);
                    throw e.Error ?? new OperationCanceledException("The download was cancelled.");
               }

               bool isInstalled = false;
               try
               {
                    Console.WriteLine("Extracting installation files...");
                    // InstallationDir.Set must have run first, because it fills this folder path.
                    string programFilesFolder = Information.UserPrefs.InstallationFolder;
                    ExtractProgramFiles(finalPath, programFilesFolder);

                    Console.WriteLine("Registering application files...");
                    // Makes sure the shared product folder exists before config files are copied
                    // into the common folder.
                    string productFolder = Constants.Utility.GetProgramFilesFolder() + Constants.AppConstants.COMMONS_FOLDER_PATH;
                    if (!Directory.Exists(productFolder))
                    {
                         _ = Directory.CreateDirectory(productFolder);
                    }

                    // Copies only the top-level files of the extracted Configs folder.
                    DirectoryCopy(Path.Combine(programFilesFolder, "Configs"));
                    UserConfig.SaveUserConfig();

                    ModifyRegistry(Path.Combine(programFilesFolder, "JALNEDOR.FileSecure.DecryptApp.exe"),
                                    Path.Combine(programFilesFolder, "JALNEDOR.FileSecure.EncryptApp.exe"),
                                     Path.Combine(programFilesFolder, "lock-128.ico"));

                    System.Threading.Thread.Sleep(1000);
                    Console.WriteLine("Creating application shortcuts...");

                    // The service must be registered before the controller below can find and
                    // start it by SERVICE_NAME. The name the executable's installer registers has
                    // to equal that constant.
                    InstallService(programFilesFolder + "\\JALNEDOR.FileSecure.App.exe");
                    using ServiceController serv = new(Constants.AppConstants.SERVICE_NAME);

                    // Start returns without waiting for the service to reach the running state.
                    serv.Start();

                    // Both shortcut blocks use the same target and icon. They differ only in
                    // folder: the all-users Start menu here, the current user's desktop below.
                    if (Information.UserPrefs.IsCreateStartmenuShortcut)
                    {
                         string targetFileLocation = Path.Combine(programFilesFolder, Constants.AppConstants.ADMIN_CONSOLE_FILENAME);
                         string shortcutLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

                         CreateShortcut("CalneRel Security", shortcutLocation, targetFileLocation, "FileSecure Admin Console", Path.Combine(programFilesFolder, "logo.ico"));
                    }
                    if (Information.UserPrefs.IsCreateDesktopShortcut)
                    {
                         string targetFileLocation = Path.Combine(programFilesFolder, Constants.AppConstants.ADMIN_CONSOLE_FILENAME);
                         string shortcutLocation = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                         CreateShortcut("CalneRel Security", shortcutLocation, targetFileLocation, "FileSecure Admin Console", Path.Combine(programFilesFolder, "logo.ico"));
                    }

                    System.Threading.Thread.Sleep(1000);
                    Console.WriteLine("Initializing services...");

                    // The uninstall deletes this desktop folder together with its contents.
                    string appsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "My Secured Documents");
                    if (!Directory.Exists(appsDirectory))
                    {
                         _ = Directory.CreateDirectory(appsDirectory);
                    }

                    System.Threading.Thread.Sleep(500);
                    // Reached only when no earlier step threw.
                    isInstalled = true;
               }
               finally
               {
                    /* A failed install is not signalled as completed: its error ends the run */
                    if (isInstalled)
                    {
                         installationCompletedEvent.Set();
                    }
               }
          }

          /* Modify the registry to show context menu entries for File Secure app */
          public static void ModifyRegistry(string decryptPath, string encryptPath, string iconPath)
          {
               // Maps the .$enc extension to the file type filesecurefile, whose keys are created
               // next.
               Microsoft.Win32.RegistryKey classesKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@".$enc", true);
               classesKey.SetValue("", "filesecurefile");
               classesKey.Close();

               Microsoft.Win32.RegistryKey fileTypeKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"filesecurefile", true);
               Microsoft.Win32.RegistryKey shell = fileTypeKey.CreateSubKey("shell", true);
               Microsoft.Win32.RegistryKey open = shell.CreateSubKey("open");
               Microsoft.Win32.RegistryKey command = open.CreateSubKey("command");
               // The default open action, a double-click, runs the decrypt app with the file and a
               // trailing 1. The context-menu verb below passes 0 instead.
               command.SetValue("", string.Format("\"{0}\" \"%1\" \"1\"", decryptPath));
               command.Close();
               open.Close();
               shell.Close();
               fileTypeKey.Close();

               // CreateSubKey opens a key that already exists, so reopening filesecurefile adds to
               // the entries written above.
               Microsoft.Win32.RegistryKey shellKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"filesecurefile", true);
               Microsoft.Win32.RegistryKey decryptShell = shellKey.CreateSubKey("shell", true);
               Microsoft.Win32.RegistryKey decryptMenu = decryptShell.CreateSubKey("Decrypt with FileSecure", true);
               Microsoft.Win32.RegistryKey decryptCommand = decryptMenu.CreateSubKey("command", true);
               decryptCommand.SetValue("", string.Format("\"{0}\" \"%1\" \"0\"", decryptPath));
               decryptCommand.Close();
               decryptMenu.Close();
               decryptShell.Close();
               shellKey.Close();

               /* Application icon */
               Microsoft.Win32.RegistryKey iconKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"filesecurefile", true);
               Microsoft.Win32.RegistryKey icon = iconKey.CreateSubKey("DefaultIcon", true);
               // The icon path is quoted so a path with spaces stays whole.
               icon.SetValue("", "\"" + iconPath + "\"");
               icon.Close();
               iconKey.Close();


               // Entries under * apply to every file type. Unlike CreateSubKey, OpenSubKey needs *
               // and its shell subkey to exist already.
               Microsoft.Win32.RegistryKey starKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("*", true);
               Microsoft.Win32.RegistryKey contextKey = starKey.OpenSubKey("shell", true);
               Microsoft.Win32.RegistryKey menuKey = contextKey.CreateSubKey("Encrypt with FileSecure", true);
               Microsoft.Win32.RegistryKey encryptCommand = menuKey.CreateSubKey("command", true);
               // The encrypt app receives only the quoted file path, with no trailing flag.
               encryptCommand.SetValue("", string.Format("\"{0}\" \"%1\"", encryptPath));
               encryptCommand.Close();
               menuKey.Close();
               contextKey.Close();
               starKey.Close();
          }

          private static void ExtractProgramFiles(string sourceArchiveFileName, string destinationDirectoryName)
          {
               /* A damaged archive is deleted too, so that the next run downloads it again. */
               bool isExtracted = ExtractZip(sourceArchiveFileName, destinationDirectoryName);
               File.Delete(sourceArchiveFileName);
               if (!isExtracted)
               {
                    // ExtractZip reports failure by its return value; turning it into an exception
                    // here stops the remaining install steps.
                    throw new InvalidDataException("The installation files could not be extracted from " + sourceArchiveFileName);
               }
          }

          /// <summary>
          /// Returns false instead of throwing when any entry fails, and entries extracted before
          /// the failure stay on disk. Existing files are overwritten.
          /// </summary>
          public static bool ExtractZip(string archivePath, string extractionPath)
          {
               bool result = true;
               ZipArchive archive = null;
               // Called before the try, so a failure here throws rather than returning false.
               Directory.CreateDirectory(extractionPath);

               try
               {
                    archive = ZipFile.OpenRead(archivePath);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                         // Zip entry names use forward slashes, and a trailing slash marks a
                         // directory entry.
                         if (entry.FullName.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                         {
                              _ = Directory.CreateDirectory(Path.Combine(extractionPath, entry.FullName));
                         }
                         else
                         {
                              string fullFileName = entry.FullName;
                              // For example, bin/x/app.dll has its last slash at index 5, so bin/x
                              // is created before the file is written. A top-level name has no
                              // slash and needs no folder.
                              int lastSlashIndex = fullFileName.LastIndexOf('/');
                              if (lastSlashIndex != -1)
                              {
                                   string newDirectory = fullFileName.Substring(0, lastSlashIndex);
                                   if (!Directory.Exists(Path.Combine(extractionPath, newDirectory)))
                                   {
                                        _ = Directory.CreateDirectory(Path.Combine(extractionPath, newDirectory));
                                   }
                              }

                              ZipFileExtensions.ExtractToFile(entry, Path.Combine(extractionPath, fullFileName), true);
                         }
                    }
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error extracting files: " + ex.Message);
                    result = false;
               }
               finally
               {
                    // Disposed in finally so the archive is released before ExtractProgramFiles
                    // deletes it.
                    archive?.Dispose();
               }

               return result;
          }

          /// <summary>
          /// Writes a .lnk file through the Windows Script Host COM object; the target's own folder
          /// becomes the working directory.
          /// </summary>
          public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string description, string shortIcon)
          {

               string shortcutLocation = Path.Combine(shortcutPath, shortcutName + ".lnk");

               WshShell shell = new();
               IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

               shortcut.Description = description;
               shortcut.IconLocation = shortIcon;
               // For example, C:\Apps\X\admin.exe splits into four parts and the first three
               // rejoin as C:\Apps\X. A path with no backslash gives an empty working directory.
               string[] pathParts = targetFileLocation.Split(new char[] { '\\' });
               string workingDirectory = string.Join("\\", pathParts.Take(pathParts.Length - 1));


               shortcut.WorkingDirectory = workingDirectory;
               shortcut.TargetPath = targetFileLocation;
               shortcut.Save();
          }

          /// <summary>
          /// Copies only the files directly inside the source folder, not its subfolders, into the
          /// shared common folder and replaces files of the same name. A missing source throws,
          /// which stops the install.
          /// </summary>
          private void DirectoryCopy(string sourceDirName)
          {
               DirectoryInfo dir = new(sourceDirName);
               string destDirName = Constants.Utility.GetProgramFilesFolder() + "\\CalneRel\\Common";

               if (!dir.Exists)
               {
                    throw new DirectoryNotFoundException(
                         "Source directory does not exist or could not be found: "
                         + sourceDirName);
               }

               if (!Directory.Exists(destDirName))
               {
                    _ = Directory.CreateDirectory(destDirName);
               }

               FileInfo[] files = dir.GetFiles();
               foreach (FileInfo file in files)
               {
                    string tempPath = Path.Combine(destDirName, file.Name);
                    _ = file.CopyTo(tempPath, true);
               }
          }

          /// <summary>
          /// Same copy as DirectoryCopy, but the destination is the System32 folder.
          /// </summary>
          private void DirectoryCopySystem32(string sourceDirName)
          {
               DirectoryInfo dir = new(sourceDirName);
               string destDirName = Constants.Utility.GetSystem32Directory();

               if (!dir.Exists)
               {
                    throw new DirectoryNotFoundException(
                         "Source directory does not exist or could not be found: "
                         + sourceDirName);
               }

               if (!Directory.Exists(destDirName))
               {
                    _ = Directory.CreateDirectory(destDirName);
               }

               FileInfo[] files = dir.GetFiles();
               foreach (FileInfo file in files)
               {
                    string tempPath = Path.Combine(destDirName, file.Name);
                    _ = file.CopyTo(tempPath, true);
               }
          }

          /// <summary>
          /// Runs the installer components in the given executable and then commits them. An
          /// exception from Install skips Commit.
          /// </summary>
          public void InstallService(string executableFilename)
          {
              
               // The argument asks for the install log to be written to the console.
               using (AssemblyInstaller installer = new(executableFilename, new string[] { "/LogToConsole=true" }))
               {
                    installer.UseNewContext = true;
                    installer.Install(null);
                    installer.Commit(null);
               }
          }
     }
}

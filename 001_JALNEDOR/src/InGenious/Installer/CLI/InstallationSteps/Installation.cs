/*
 * Downloads, unpacks and registers the application, then signals completion through the
 * AutoResetEvent passed in. PerformInstall either reuses a package already in the current
 * directory or starts an asynchronous download; the rest of the install runs from the
 * download-completed handler. That handler extracts into the chosen folder, copies configs to the
 * commons folder and System32, writes config.json and preferences, installs and starts the Windows
 * service, creates shortcuts and runs the health-check script. PerformInstall returns before this
 * work ends, so the caller must wait on the event, which is set only on success.
 */
using JALNEDOR.InGenious.Installer.CLI.Constants;
using JALNEDOR.InGenious.Installer.CLI.Entities;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information;
using File = System.IO.File;

namespace JALNEDOR.InGenious.Installer.CLI.InstallationSteps
{
    public class Installation
    {
        /// <summary>
        /// Path of the package in the current directory. PerformInstall sets it, and the completed
        /// handler reads it because it has no other way to find the file.
        /// </summary>
        private string finalPath;
        /// <summary>
        /// Owned by the caller; set once, after a successful install.
        /// </summary>
        private readonly AutoResetEvent installationCompletedEvent;

        /// <summary>
        /// Stays null when the package was already present, so the completed handler disposes it
        /// only after a real download.
        /// </summary>
        private ProgressBar _downloadProgress;

        public Installation(AutoResetEvent installationCompletedEvent)
        {
            this.installationCompletedEvent = installationCompletedEvent;
        }

        public async Task PerformInstall()
        {
            Console.WriteLine("Installing InGenious...");

            await Task.Delay(1000);

            Console.Write("Downloading installation package... ");

            // The environment variable, when set, overrides the built-in download location.
            var remoteFileName = Environment.GetEnvironmentVariable("INGENIOUS_ZIP_DOWNLOAD_LINK") ?? AppConstants.ZIP_DOWNLOAD_LINK;
            string fileName = AppConstants.ZIP_FILENAME;
            var curDir = Constants.Utility.GetApplicationDirectory();
            finalPath = Path.Combine(curDir, fileName);

            // A package already on disk skips the download. The handler is called directly with
            // null arguments, which it reads as success.
            if (File.Exists(finalPath))
            {
                Console.WriteLine(Environment.NewLine + "Required files already downloaded");
                Client_DownloadFileCompleted(null, null);
            }
            else
            {
                _downloadProgress = new ProgressBar();
                // DownloadFileAsync returns at once, so PerformInstall completes while the
                // download is still running; the install continues in the completed event.
                using (var client = new WebClient())
                {
                    client.DownloadFileCompleted += Client_DownloadFileCompleted;
                    client.DownloadProgressChanged += Client_DownloadProgressChanged;
                    client.DownloadFileAsync(new Uri(remoteFileName), finalPath);
                }
            }
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100 and is scaled to a fraction for Report; for
            // example, 45 gives 0.45.
            _downloadProgress.Report((double)e.ProgressPercentage / 100);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_downloadProgress != null)
            {
                _downloadProgress.Dispose();
                Console.WriteLine();
            }

            // A failed or cancelled download stops the install. Its partial file is deleted, or the
            // next run would take it as downloaded.
            if (e != null && (e.Error != null || e.Cancelled))
            {
                File.Delete(finalPath);
                throw e.Error ?? new OperationCanceledException("The download was cancelled.");
            }

            bool isInstalled = false;
            try
            {
                Console.WriteLine("Extracting installation files...");
                // Files go into a subfolder of UserPrefs.InstallationFolder, which
                // InstallationDir.Set must have filled beforehand.
                string programFilesFolder = Path.Combine(UserPrefs.InstallationFolder, "InGenious");
                ExtractProgramFiles(finalPath, programFilesFolder);

                Console.WriteLine("Registering application files...");
                //copy config file and ini file to Program Files
                var commonsDirectory = Constants.Utility.GetProgramFilesFolder() + AppConstants.COMMONS_FOLDER_PATH;
                if (!Directory.Exists(commonsDirectory))
                {
                    Directory.CreateDirectory(commonsDirectory);
                }

                // Top-level files from the package's Configs folder overwrite those in the commons
                // folder, and AllScanConfig files go into System32 the same way. A missing source
                // folder throws and stops the install.
                DirectoryCopy(Path.Combine(programFilesFolder, "Configs"));
                DirectoryCopySystem32(Path.Combine(programFilesFolder, "AllScanConfig"));

                // Runs after the copy, so a config.json copied from Configs is read and updated
                // rather than replaced.
                UpdateConfigJson();
                AppPreferences.UserPrefs.SaveUserPrefs();

                Thread.Sleep(1000);
                //CreateShortcut dektop and Start folder
                Console.WriteLine("Creating application shortcuts...");
                // The service must be installed before it can be started by name. A failure in
                // either step throws, and the install is then not signalled.
                InstallService(programFilesFolder + "\\InGenious Service\\CalneRel InGenious.exe");
                using ServiceController sc = new ServiceController("CalneRel InGenious");
                // Start only requests the start; it does not wait for the service to be running.
                sc.Start();
                // Both shortcuts point at the same admin console executable and icon. This one
                // goes in the all-users Start Menu folder, the next one on the desktop.
                if (UserPrefs.IsCreateStartmenuShortcut)
                {
                    string executableFilePath = Path.Combine(programFilesFolder, "InGenious App", AppConstants.ADMIN_CONSOLE_FILENAME);
                    string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

                    CreateShortcut("CalneRel InGenious",
                        shortcutPath, executableFilePath,
                        "InGenious Admin Console",
                        Path.Combine(programFilesFolder, "logo.ico"));
                }

                if (UserPrefs.IsCreateDesktopShortcut)
                {
                    string executableFilePath = Path.Combine(programFilesFolder, "InGenious App", AppConstants.ADMIN_CONSOLE_FILENAME);
                    string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    CreateShortcut("CalneRel InGenious",
                        shortcutPath, executableFilePath,
                        "InGenious Admin Console",
                        Path.Combine(programFilesFolder, "logo.ico"));
                }

                Thread.Sleep(1000);
                Console.WriteLine("Initializing services...");

                Thread.Sleep(500);
                Console.WriteLine("Running initial health check...");

                // Script failures are caught and printed inside RunHealthCheckPS, so they do not
                // fail the install.
                RunHealthCheckPS();

                Console.WriteLine("InGenious installed Successfully");
                isInstalled = true;
            }
            finally
            {
                // A failed install is not signalled as completed: its error ends the run.
                if (isInstalled)
                {
                    installationCompletedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Merges the identity from UserInfo into config.json in the commons folder and keeps any
        /// other settings already in the file. For an existing user the file is left unchanged. A
        /// missing file, or one that reads back as null, starts from an empty Config.
        /// </summary>
        private void UpdateConfigJson()
        {
            var commonsDirectory = Constants.Utility.GetProgramFilesFolder() + AppConstants.COMMONS_FOLDER_PATH;
            var path = Path.Combine(commonsDirectory, AppConstants.CONFIG_FILE_NAME);

            Config config = null;
            if (File.Exists(path))
                config = JsonHelper.ReadObjectFromFile<Config>(path);

            if (config == null)
                config = new Config();

            if (!UserPrefs.UserExists)
            {
                config.Username = UserInfo.Username;
                config.Password = UserInfo.Password;
                config.EncryptionKey = UserInfo.EncryptionKey;
                config.CompanyId = UserInfo.CompanyId;

                JsonHelper.WriteObjectToFile(path, config);
            }
        }

        /// <summary>
        /// Runs the package's health-check script in-process, passing the commons folder as its one
        /// positional argument. Any exception, including a missing script file, is printed and
        /// swallowed. Non-terminating errors the script writes to the PowerShell error stream do
        /// not throw from Invoke and are not printed.
        /// </summary>
        public void RunHealthCheckPS()
        {
            //HealthCheck powershell script
            try
            {
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    var scriptText = File.ReadAllText(Path.Combine(UserPrefs.InstallationFolder, "InGenious", "InGenious App")
                        + "\\Custom Scripts\\HealthCheck.ps1");
                    // use "AddScript" to add the contents of a script file to
                    // the end of the execution pipeline. use "AddCommand" to add
                    // individual commands/cmdlets, "AddParameter" to add a
                    // parameter to the last command/cmdlet in the pipeline, and
                    // "AddArgument" to add an unnamed parameter to the last
                    // command/cmdlet in the pipeline.
                    PowerShellInstance.AddScript(scriptText);

                    // Uses the Common AppConstants fragment, so the argument has no trailing
                    // backslash.
                    var programFilesFolder = Constants.Utility.GetProgramFilesFolder() + Common.Constants.AppConstants.COMMONS_FOLDER_PATH;
                    PowerShellInstance.AddArgument(programFilesFolder);

                    // invoke execution on the pipeline (collecting output)
                    PowerShellInstance.Invoke();
                    Thread.Sleep(1000);
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
        }

        /// <summary>
        /// Deletion comes before the check, so a successful install leaves no package behind
        /// either. A failure becomes an InvalidDataException, so the completed handler stops before
        /// copying anything.
        /// </summary>
        private static void ExtractProgramFiles(string sourceArchiveFileName, string destinationDirectoryName)
        {
            // A damaged archive is deleted too, so that the next run downloads it again.
            bool isExtracted = ExtractZip(sourceArchiveFileName, destinationDirectoryName);
            File.Delete(sourceArchiveFileName);
            if (!isExtracted)
            {
                throw new InvalidDataException("The installation files could not be extracted from " + sourceArchiveFileName);
            }
        }

        /// <summary>
        /// Extracts every entry, overwriting existing files, and creates folders for directory
        /// entries and for each file's parent path. Any exception is printed and turned into false;
        /// files extracted before the failure stay on disk.
        /// </summary>
        public static bool ExtractZip(string archivePath, string extractionPath)
        {
            var success = true;
            ZipArchive archive = null;
            Directory.CreateDirectory(extractionPath);
            try
            {
                // Open the archive.
                archive = ZipFile.OpenRead(archivePath);
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Zip entry names use forward slashes, and a trailing slash marks a directory
                    // entry, for example "App/Configs/".
                    if (entry.FullName.EndsWith("/"))
                        Directory.CreateDirectory(Path.Combine(extractionPath, entry.FullName));
                    else
                    {
                        var fileName = entry.FullName;
                        // For "App/Configs/a.json", the parent "App/Configs" is created first
                        // because ExtractToFile needs the folder to exist. Path.Combine accepts
                        // the forward slashes on Windows.
                        var lastSlashIndex = fileName.LastIndexOf('/');
                        if (lastSlashIndex != -1)
                        {
                            var path = fileName.Substring(0, lastSlashIndex);
                            if (!Directory.Exists(Path.Combine(extractionPath, path)))
                            {
                                Directory.CreateDirectory(Path.Combine(extractionPath, path));
                            }
                        }

                        entry.ExtractToFile(Path.Combine(extractionPath, fileName), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error extracting files: " + ex.Message);
                success = false;
            }
            finally
            {
                // Disposed in finally so the file handle is released before ExtractProgramFiles
                // deletes the archive.
                archive?.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Writes a .lnk file named shortcutName into shortcutPath through the Windows Script Host
        /// shell. Save overwrites an existing shortcut of the same name.
        /// </summary>
        public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string description, string shortIcon)
        {
            string shortcutLocation = Path.Combine(shortcutPath, shortcutName + ".lnk");
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

            shortcut.Description = description;
            shortcut.IconLocation = shortIcon;

            // The working directory is the target path without its last backslash segment; for
            // example, "D:\A\App\x.exe" gives "D:\A\App". A target without backslashes gives an
            // empty working directory.
            var pathParts = targetFileLocation.Split('\\');
            var workingDirectory = string.Join("\\", pathParts.Take(pathParts.Length - 1));

            shortcut.WorkingDirectory = workingDirectory;
            shortcut.TargetPath = targetFileLocation;
            shortcut.Save();
        }

        /// <summary>
        /// Copies only the top-level files of sourceDirName into the commons folder, overwriting
        /// existing ones; subfolders are not copied. A missing source throws, which stops the
        /// install.
        /// </summary>
        private void DirectoryCopy(string sourceDirName)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            string destDirName = Constants.Utility.GetProgramFilesFolder() + AppConstants.COMMONS_FOLDER_PATH;

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }
        }

        /// <summary>
        /// Works like DirectoryCopy but targets System32 under the Windows folder. In a 32-bit
        /// process on 64-bit Windows, file system redirection sends these files to SysWOW64.
        /// </summary>
        private void DirectoryCopySystem32(string sourceDirName)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            string destDirName = Constants.Utility.GetSystem32Directory();
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }
        }


        /// <summary>
        /// Sets COMPANY_ID in the DATA section of config.ini. commonsDirectory must end with a
        /// backslash, as the Constants fragment does.
        /// </summary>
        private void WriteConfigIniFile(string commonsDirectory)
        {
            var path = commonsDirectory + AppConstants.CONFIG_INI_FILE_NAME;
            var ini = IniHelper.ReadIniFromFile(path);
            ini["DATA"]["COMPANY_ID"] = Information.UserInfo.CompanyId;
            IniHelper.WriteToFile(path, ini);
        }


        /// <summary>
        /// Install service
        /// </summary>
        /// <param name="executableFilename">Path of the service executable to install</param>
        public void InstallService(string executableFilename)
        {
            using (AssemblyInstaller inst = new AssemblyInstaller(executableFilename, null))
            {
                // UseNewContext gives the installer its own InstallContext. Install must run
                // before Commit, and any exception propagates to the completed handler.
                inst.UseNewContext = true;
                inst.Install(null);
                inst.Commit(null);
            }
        }
    }
}

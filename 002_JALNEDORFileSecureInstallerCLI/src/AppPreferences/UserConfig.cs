/*
 * Loads and writes the installer's JSON settings through one static Config that both methods
 * share. LoadUserConfig reads a given file and blanks its credential fields. SaveUserConfig writes
 * to a fixed path under Program Files. It refills the credentials from UserInfo, keeps two
 * online-backup values from any file already there, and fills empty folder settings with defaults.
 * SaveUserConfig therefore expects UserInfo to be filled first, as VerifyUserLicense does on
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALNEDOR.FileSecure.Installer.CLI.Constants;
using JALNEDOR.FileSecure.Installer.CLI.Entities;
using JALNEDOR.FileSecure.Installer.CLI.InstallationSteps.Information;
using JALNEDOR.FileSecure.Installer.CLI.Utility;

namespace JALNEDOR.FileSecure.Installer.CLI.AppPreferences
{
    public static class UserConfig
    {
        public static Config Config { get; set; }
        public static string ConfigFilePath { get; private set; }

        /// <summary>
        /// Returns true or throws InvalidDataException, both for a blank or missing path and when
        /// the file deserializes to null.
        /// </summary>
        public static bool LoadUserConfig(string configFilePath)
        {
            if (string.IsNullOrWhiteSpace(configFilePath) || !File.Exists(configFilePath))
            {
                throw new InvalidDataException("A valid config.json file path is required.");
            }

            Config = JsonHelper.ReadObjectFromFile<Config>(configFilePath) ?? throw new InvalidDataException("A valid config.json file path is required.");


            //Clear credential information that is not required for the File Secure Service
            Config.Username = Config.Password = Config.CompanyId = string.Empty;

            return true;
        }
        internal static void SaveUserConfig()
        {
            try
            {
                // For example, a ProgramFiles folder of D:\Program Files (x86) gives D:\Program
                // Files, followed by the common folder and the file name.
                ConfigFilePath = Constants.Utility.GetProgramFilesFolder() + Constants.AppConstants.COMMONS_FOLDER_PATH + Constants.AppConstants.CONFIG_FILE_NAME;

                if (Config == null)
                {
                    Config = new Config();
                }
                //keep online backup details from an existing config file
                if (File.Exists(ConfigFilePath))
                {
                    Config existingConfig = JsonHelper.ReadObjectFromFile<Config>(ConfigFilePath);
                    // These are copied even when they are null, so the values on disk replace what
                    // the in-memory Config held; a file that deserializes to null clears both.
                    Config.LastOnlineBackupDate = existingConfig?.LastOnlineBackupDate;
                    Config.CF360_InstallationPath = existingConfig?.CF360_InstallationPath;
                }

                //save folders to backup encrypted data
                string defaultBackupFolder = @"C:\Users\" + Environment.UserName + @"\OneDrive";
                //save credential information in config file
                Config.Username = UserInfo.Username;
                Config.Password = UserInfo.Password;
                Config.CompanyId = UserInfo.CompanyId;
                Config.EncryptionKey = UserInfo.EncryptionKey;

                // An empty list counts as unset here, so it is replaced by a single Desktop
                // subfolder, whereas FoldersToBackup keeps an empty list as it is.
                if (Config.FoldersToEncrypt == null || Config.FoldersToEncrypt.Count == 0)
                {
                    Config.FoldersToEncrypt = new List<string>
                        { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "My Secured Documents") };
                }
                if (Config.FoldersToBackup == null)
                {
                    Config.FoldersToBackup = new List<string>();
                }
                if (string.IsNullOrWhiteSpace(Config.BackupFolder))
                {
                    // Falls back to an empty string when that profile folder does not exist, so
                    // BackupFolder is not left null or blank-but-null here.
                    Config.BackupFolder = Directory.Exists(defaultBackupFolder) ? defaultBackupFolder : string.Empty;
                }
                JsonHelper.WriteObjectToFile(ConfigFilePath, Config);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

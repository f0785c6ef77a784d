/*
 * Shape of config.json as read and written through JsonHelper. Its credential fields are blanked
 * when the file is loaded and refilled from UserInfo when it is saved.
 */
using System;
using System.Collections.Generic;

namespace JALNEDOR.FileSecure.Installer.CLI.Entities
{
    public class Config
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyId { get; set; }
        public string EncryptionKey { get; set; }
        public List<string> FoldersToEncrypt { get; set; }
        public List<string> FoldersToBackup { get; set; }
        public string BackupFolder { get; set; }
        public string RestoreFolder { get; set; }
        public string BackupFileExtensions { get; set; }
        public bool BackupEncryptedFiles { get; set; }
        public bool BackupOnline { get; set; }
        public string OnlineUserId { get; set; }
        /// <summary>
        /// Nullable, so a config with no online backup yet can hold no date.
        /// </summary>
        public DateTime? LastOnlineBackupDate { get; set; }
        public string CF360_InstallationPath { get; set; }

    }
}

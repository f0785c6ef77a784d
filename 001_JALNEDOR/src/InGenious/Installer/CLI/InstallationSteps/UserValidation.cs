/*
 * Decides whether this machine already has a registered user, and verifies licenses. Creating an
 * instance reads config.json into UserInfo and sets UserPrefs.UserExists. It must therefore exist
 * before VerifyUserLicense is called, which then sends a stored password as already hashed.
 */
using JALNEDOR.InGenious.Installer.CLI.Constants;
using JALNEDOR.InGenious.Installer.CLI.Entities;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using System.IO;
using JALNEDOR.InGenious.Installer.CLI.InstallationSteps.Information;

namespace JALNEDOR.InGenious.Installer.CLI.InstallationSteps
{
    public class UserValidation
    {
        public UserValidation()
        {
            //check if we have an existing user on this PC
            UserPrefs.UserExists = CheckAndPopulateCalneRelUser();
        }

        private bool CheckAndPopulateCalneRelUser()
        {
            bool existingUserOnPc = false;
            //CHeck config.json - JALNEDOR.InGenious
            var programFilesFolder = Constants.Utility.GetProgramFilesFolder() + AppConstants.COMMONS_FOLDER_PATH;
            var path = Path.Combine(programFilesFolder, AppConstants.CONFIG_FILE_NAME);

            // No config file means a new user, and UserInfo is left as it was.
            if (!File.Exists(path))
            {
                return false;
            }

            var config = JsonHelper.ReadObjectFromFile<Config>(path);
            if (config != null)
            {
                UserInfo.Username = config.Username;
                UserInfo.Password = config.Password;
                UserInfo.CompanyId = config.CompanyId;
                UserInfo.EncryptionKey = config.EncryptionKey;
                // The identity fields are copied even when CompanyId is blank, but only a
                // non-blank CompanyId counts as an existing user.
                existingUserOnPc = !string.IsNullOrWhiteSpace(UserInfo.CompanyId);
            }

            return existingUserOnPc;
        }

        public bool VerifyUserLicense(string emailAddress, string auth, bool isAdmin = false)
        {
            var username = emailAddress.Trim();
            // Both inputs must be non-null because they are trimmed. A non-blank stored password
            // came from config.json already hashed, so it is not hashed again.
            var isSuccessful = Constants.Utility.VerifyUserLicense(username, auth.Trim(), isAdmin, !string.IsNullOrWhiteSpace(UserInfo.Password));
            return isSuccessful;
        }
    }
}

/*
 * Detects an earlier installation by reading its saved config file into the shared account
 * details. License checks are handed to the shared utility.
 */
using System;
using System.IO;

using JALNEDOR.FileSecure.Installer.CLI.Entities;
using JALNEDOR.FileSecure.Installer.CLI.Utility;

namespace JALNEDOR.FileSecure.Installer.CLI.InstallationSteps
{
     public class UserValidation
     {
          /// <summary>
          /// The lookup runs on construction, so creating this object fills UserInfo and
          /// UserPrefs.UserExists as a side effect.
          /// </summary>
          public UserValidation()
          {
               Information.UserPrefs.UserExists = CheckAndPopulateCalneRelUser();
          }

          private bool CheckAndPopulateCalneRelUser()
          {
               bool assigned = false;
               string file = Constants.Utility.GetProgramFilesFolder() + "\\CalneRel\\Common\\config.json";
               // A missing file, like unreadable JSON below, leaves UserInfo untouched and reports
               // no existing user.
               if (!File.Exists(file))
               {
                    return false;
               }

               Config config = JsonHelper.ReadObjectFromFile<Config>(file);
               if (config != null)
               {
                    Information.UserInfo.Username = config.Username;
                    Information.UserInfo.Password = config.Password;
                    Information.UserInfo.CompanyId = config.CompanyId;
                    Information.UserInfo.EncryptionKey = config.EncryptionKey;

                    // Counts as an existing user only when a company ID was saved; the other
                    // fields are copied either way.
                    assigned = !string.IsNullOrWhiteSpace(Information.UserInfo.CompanyId);
               }

               return assigned;
          }

          public bool VerifyUserLicense(string emailAddress, string auth, bool isAdmin = false)
          {
               // Both arguments are trimmed, so neither may be null.
               return Constants.Utility.VerifyUserLicense(emailAddress.Trim(), auth.Trim(), isAdmin, !string.IsNullOrWhiteSpace(Information.UserInfo.Password));
          }
     }
}

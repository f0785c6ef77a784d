/*
 * Holds fixed names and paths for the installer, plus small helpers for Windows folders and
 * license checking. VerifyUserLicense links this to the rest of the program. On success it stores
 * the key, user name, password and company id in UserInfo, and SaveUserConfig later copies those
 * into the saved config.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using JALNEDOR.FileSecure.Installer.CLI.Entities;
using JALNEDOR.FileSecure.Installer.CLI.InstallationSteps.Information;
using JALNEDOR.FileSecure.Installer.CLI.Utility;

namespace JALNEDOR.FileSecure.Installer.CLI.Constants
{
    public class AppConstants
    {
        public const string SERVICE_NAME = "CalneRel FileSecure";
        public const string COMMONS_FOLDER_PATH = @"\CalneRel\Common\";
        public const string ADMIN_CONSOLE_FILENAME = "JALNEDOR.FileSecure.UIApp.exe";
        public const string FILESECURE_ENCRYPTED_SCHEDULER_NAME = @"JALNEDOR.FileSecure.App.exe";

        public const string ZIP_FILENAME = "CFFileSecureFiles.zip";

        public const string PROGRAM_FOLDER_PATH = @"CalneRel\FileSecure";
        public const string CONFIG_FILE_NAME = "config.json";
        public const string ZIP_DOWNLOAD_LINK = @"https://filesecure.example/download/CalneRel%20FileSecure.zip";
        public const string DEFAULT_ENCRYPTION_KEY = "0123456789ABCDEF";

        
    }

    public class Utility
    {

        /// <summary>
        /// Returns the process's current working directory, which need not be the folder the
        /// executable sits in.
        /// </summary>
        public static string GetApplicationDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        public static string GetCurrentAssemblyPath()
        {
            // CodeBase is a file URI, so after GetDirectoryName the string begins with "file:\".
            // Dropping the first six characters leaves a plain local path.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
        }

        public static string GetSystem32Directory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32");
        }
        public static string GetSystemSysWOW64Directory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SysWOW64");
                
        }
        public static string GetProgramFilesFolder()
        {
            // Keeps only the drive part before the first backslash, so the result is
            // <drive>\Program Files even when the ProgramFiles special folder points to Program
            // Files (x86).
            string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Split('\\')[0];
            return systemDrive + "\\Program Files";
        }


        /// <summary>
        /// Returns true only when the service answers and the answer carries a non-empty encryption
        /// key; otherwise UserInfo is left unchanged. For a regular user, auth is a password and is
        /// sent as an MD5 digest unless isAlreadyHashedPassword marks it as one already. For an
        /// admin, auth is a company id and is sent as given.
        /// </summary>
        public static bool VerifyUserLicense(string username, string auth, bool isAdmin = false, bool isAlreadyHashedPassword = false)
        {
            bool ret = false;
            string url;
            if (!isAdmin)
            {
                if (!isAlreadyHashedPassword)
                {
                    using (MD5 md5Hash = MD5.Create())
                    {
                        //Calculate md5 hash for the password
                        byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(auth));

                        // Storing data in Stringbuilder
                        StringBuilder stringBuilder = new StringBuilder();

                        for (int i = 0; i < data.Length; i++)
                        {
                            // X2 gives two uppercase hex digits per byte, so the 16-byte digest
                            // becomes a 32-character string.
                            stringBuilder.Append(data[i].ToString("X2"));
                        }
                        auth = stringBuilder.ToString();
                    }
                }
                url = "https://filesecure.example/admin/Audit_Service/v2/AuthWithPassword.php?user_id=" + username + "&pass=" + auth;
            }
            else
            {
                url = "https://filesecure.example/admin/Audit_Service/v2/AuthWithCompany.php?user_id=" + username + "&company=" + auth;
            }
            // Check user license with credential
            ApiResponse apiRsp = RESTHelper.CallApi<ApiResponse>(url, "GET", "");

            if (apiRsp != null)
            {
                ret = !string.IsNullOrEmpty(apiRsp.EncryptionKey);

                if (ret)
                {
                    //User authentication successful at this stage

                    UserInfo.EncryptionKey = apiRsp.EncryptionKey;
                    UserInfo.Username = apiRsp.Username;
                    UserInfo.Password = apiRsp.Password;
                    UserInfo.CompanyId = isAdmin ? auth : apiRsp.CompanyId; //case when authenticated using company id on the Admin Console License Form,
                                                                            //the auth parameter is the company id
                }
            }
            return ret;
        }
    }
}

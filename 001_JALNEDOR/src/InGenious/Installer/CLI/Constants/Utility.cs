/*
 * Resolves machine folders and checks a user's license with a web service. VerifyUserLicense
 * builds one of two query URLs: an admin one keyed by company, or a user one keyed by a password
 * hash. It calls RESTHelper, and when the response carries an encryption key it stores the
 * returned identity in the static UserInfo for later installation steps.
 */
using JALNEDOR.InGenious.Installer.CLI.Entities;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace JALNEDOR.InGenious.Installer.CLI.Constants
{
    public class Utility
    {
        public static string GetApplicationDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        public static string GetCurrentAssemblyPath()
        {
            // CodeBase is a URI, so the first six characters of its directory, the scheme prefix,
            // are cut off to leave a file system path.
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
            // Keeps only the drive of the system's Program Files folder and appends "\Program
            // Files". For example, "D:\Program Files (x86)" gives "D:\Program Files", whatever the
            // process bitness.
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Split('\\')[0] + @"\Program Files";
        }

        public static bool VerifyUserLicense(string username, string auth, bool isAdmin = false, bool isAlreadyHashedPassword = false)
        {
            bool isSuccess = false;
            string url;
            if (isAdmin)
            {
                // Admin path: auth holds a company value, sent URL-escaped and not hashed.
                url = "https://installer-portal.example/admin/Audit_Service/v2/AuthWithCompany"+ ".php?user_id=" + Uri.EscapeDataString(username ?? string.Empty) + "&company=" + Uri.EscapeDataString(auth ?? string.Empty);
            }
            else
            {
                // A password not yet hashed becomes the uppercase hex MD5 of its ASCII bytes, 32
                // characters long. An already-hashed one, as read from config.json, is sent as it
                // is.
                if (!isAlreadyHashedPassword)
                {
                    using (MD5 md5Hash = MD5.Create())
                    {
                        var value = Encoding.ASCII.GetBytes(auth);
                        var value2 = md5Hash.ComputeHash(value);
                        var sb = new StringBuilder();
                        for (var i = 0; i < value2.Length; i++)
                        {
                            sb.Append(value2[i].ToString("X2"));
                        }
                        auth = sb.ToString().ToUpper();
                    }
                }
                url = "https://installer-portal.example/admin/Audit_Service/v2/AuthWithPassword" + ".php?user_id=" + Uri.EscapeDataString(username ?? string.Empty) + "&pass=" + auth;
            }

            var apiResponse = RESTHelper.CallApi<ApiResponse>(url, "GET");

            if (apiResponse != null)
            {
                // Success means only that a non-empty EncryptionKey came back. A null response, or
                // one without a key, returns false and leaves UserInfo unchanged.
                isSuccess = !string.IsNullOrEmpty(apiResponse.EncryptionKey);
                if (isSuccess)
                {
                    InstallationSteps.Information.UserInfo.EncryptionKey = apiResponse.EncryptionKey;
                    InstallationSteps.Information.UserInfo.Username = apiResponse.Username;
                    InstallationSteps.Information.UserInfo.Password = apiResponse.Password;
                    // In admin mode the company passed in as auth is stored, not the CompanyId
                    // from the response.
                    InstallationSteps.Information.UserInfo.CompanyId = isAdmin ? auth : apiResponse.CompanyId;
                }

            }
            return isSuccess;
        }
    }
}

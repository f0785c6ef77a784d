/*
 * Holds the account details as process-wide static properties. The validation step fills them from
 * a saved config file, and start-up code prefers them over command-line values.
 */
namespace JALNEDOR.FileSecure.Installer.CLI.InstallationSteps.Information
{
     public static class UserInfo
     {
          public static string Username
          {
               get;
               set;
          }

          /// <summary>
          /// Whether this is non-blank is passed as the last argument of every license check.
          /// </summary>
          public static string Password
          {
               get;
               set;
          }

          public static string CompanyId
          {
               get;
               set;
          }

          public static string File
          {
               get;
               set;
          }

          public static string EncryptionKey
          {
               get;
               set;
          }

          public static bool IsAdminInstall
          {
               get;
               set;
          }
     }
}

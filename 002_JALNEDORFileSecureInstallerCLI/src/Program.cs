/*
 * Entry point that chooses between uninstalling and installing by whether the service is already
 * registered. In uninstall mode it asks for confirmation unless forced, then runs the uninstall to
 * completion. In install mode it loads an optional settings file and reads any account saved by an
 * earlier install. It then verifies the license by company ID or password and runs the
 * installation. Finally it blocks on an event that the installation sets when its last step
 * finishes.
 */
using CommandLine;

using System;

using JALNEDOR.FileSecure.Installer.CLI.InstallationSteps;

using Information = JALNEDOR.FileSecure.Installer.CLI.InstallationSteps.Information;

namespace JALNEDOR.FileSecure.Installer.CLI
{
     class Program
     {
          static void Main(string[] args)
          {
               // Only the service's presence decides the mode, so leftover files with no
               // registered service lead to a fresh install.
               if (Utility.AppHelper.IsAppInstalled())
               {
                    ParserResult<UninstallOptions> result = Parser.Default.ParseArguments<UninstallOptions>(args);
                    _ = result.WithParsed(options =>
                    {
                         if (!options.ForceUninstall)
                         {
                              ConsoleKey response;
                              do
                              {
                                   Console.Write("Are you sure want to uninstall InGenious? [y/n] ");
                                   // ReadKey(false) echoes the key, and the loop repeats until Y
                                   // or N is pressed. Any key other than Enter is followed by a
                                   // newline.
                                   response = Console.ReadKey(false).Key;
                                   if (response != ConsoleKey.Enter)
                                   {
                                        Console.WriteLine();
                                   }
                              } while (response is not ConsoleKey.Y and not ConsoleKey.N);

                              if (response == ConsoleKey.N)
                              {
                                   return;
                              }
                         }

                         UninstallationSteps.Uninstallation uninstallation = new UninstallationSteps.Uninstallation();
                         uninstallation.Uninstall().GetAwaiter().GetResult();
                    });
               }
               else
               {
                    ParserResult<Options> result = Parser.Default.ParseArguments<Options>(args);
                    _ = result.WithParsed(options =>
                    {
                         // File.Exists returns false for a null path, so leaving out -f skips this
                         // step.
                         if (System.IO.File.Exists(options.ConfigFilePath) && System.IO.Path.GetExtension(options.ConfigFilePath).Equals(".json", StringComparison.OrdinalIgnoreCase))
                         {
                              AppPreferences.UserConfig.LoadUserConfig(options.ConfigFilePath);
                         }

                         // Constructed for its side effect: it fills UserInfo from an earlier
                         // install's config, and those values win over the command-line ones
                         // below.
                         InstallationSteps.UserValidation userValidation = new();
                         /* check if user has set own details or already installed */
                         string username = string.IsNullOrWhiteSpace(Information.UserInfo.Username)
                              ? options.UserName
                              : Information.UserInfo.Username;
                         if (string.IsNullOrWhiteSpace(username))
                         {
                              Console.WriteLine("CalneRel account email address cannot be null/whitespace.");
                              return;
                         }

                         bool isVerified = false;
                         // A company ID takes precedence over a password when both are given, and
                         // it checks the license as admin. If both are empty, isVerified stays
                         // false and the license is reported invalid.
                         if (!string.IsNullOrEmpty(options.CompanyId))
                         {
                              string companyId = string.IsNullOrWhiteSpace(Information.UserInfo.CompanyId)
                                   ? options.CompanyId
                                   : Information.UserInfo.CompanyId;

                              if (string.IsNullOrWhiteSpace(companyId))
                              {
                                   Console.WriteLine("A valid value is required. Company ID cannot be null/whitespace.");
                                   return;
                              }

                              Console.WriteLine("Validating user license...");
                              isVerified = userValidation.VerifyUserLicense(username, companyId, true);
                         }
                         else if (!string.IsNullOrEmpty(options.Password))
                         {
                              string password = string.IsNullOrWhiteSpace(Information.UserInfo.Password)
                                   ? options.Password
                                   : Information.UserInfo.Password;

                              if (string.IsNullOrWhiteSpace(password))
                              {
                                   Console.WriteLine("A valid value is required. Password cannot be null/whitespace.");
                                   return;
                              }

                              Console.WriteLine("Validating user license...");
                              isVerified = userValidation.VerifyUserLicense(username, password);
                         }

                         if (isVerified)
                         {
                              Console.WriteLine("User license is validated");
                              // Both shortcuts are always requested on this path.
                              InstallationSteps.InstallationDir.Set(options.InstallationDirectory, true, true);

                              System.Threading.AutoResetEvent installationCompletedEvent = new(false);
                              Installation installation = new(installationCompletedEvent);
                              // Blocks only until the install is started; the remaining steps run
                              // in the download completed handler.
                              installation.PerformInstall().GetAwaiter().GetResult();

                              // Waits up to 100 minutes; a timeout prints nothing.
                              if (installationCompletedEvent.WaitOne(TimeSpan.FromMinutes(100)))
                              {
                                   Console.WriteLine("Installation completed!");
                              }
                         }
                         else
                         {
                              Console.WriteLine("License not valid");
                         }
                    });
               }
          }
     }
}

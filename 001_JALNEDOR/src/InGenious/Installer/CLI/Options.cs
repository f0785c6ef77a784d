/*
 * Entry point of the installer command line, which either uninstalls or installs depending on
 * whether any of the three applications is already present. When one is found, arguments are read
 * as UninstallOptions, the user is asked to confirm unless forced, and each detected application
 * is removed in turn. Otherwise arguments are read as Options, the optional config files are
 * checked, and the license is verified by company ID or by password. Once the license is valid,
 * the InGenious install runs and signals an event, and only after that signal do the Enterprise
 * 360 and FileSecure installers run. Values already held in Information.UserInfo take precedence
 * over the same command-line options.
 */
using System;
using System.IO;
using System.Threading;
using CommandLine;
using JALNEDOR.InGenious.Installer.CLI.Combined;

namespace JALNEDOR.InGenious.Installer.CLI
{
    public class Options
    {
        [Option('u', "username", Required = true, HelpText = "CalneRel Account User Name.")]
        public string UserName { get; set; }

        /// <summary>
        /// The shared group "cp" makes the parser require at least one of -c and -p.
        /// </summary>
        [Option('c', "company-id", Required = false, HelpText = "Company ID.", Group ="cp")]
        public string CompanyId { get; set; }

        [Option('p', "password", Required = false, HelpText = "CalneRel Account password.", Group = "cp")]
        public string Password { get; set; }

        [Option('l', "install-dir", Required = false, HelpText = "Root folder path where you want to install CalneRel InGenious & Enterprise 360.")]
        public string InstallationDirectory { get; set; }

        [Option('i', "ig-config-file", Required = false, HelpText = "InGenious config.ini file path.")]
        public string InGeniousConfigFile { get; set; }

        [Option('f', "fs-config-file", Required = false, HelpText = "FileSecure config.json file path.")]
        public string FileSecureConfigFile { get; set; }
    }

    public class UninstallOptions
    {
        [Option('f', "force", Required = false, HelpText = "Uninstalls CalneRel Applications without prompting user.")]
        public bool ForceUninstall { get; set; }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // These flags are kept in the static CalneRelApps so the uninstall branch can read
            // them again after the prompt.
            CalneRelApps.IsInGeniousInstalled = AppHelper.IsAppInstalled("CalneRel InGenious");
            CalneRelApps.IsE360Installed = AppHelper.IsE360AppInstalled();
            CalneRelApps.IsFileSecureInstalled = AppHelper.IsAppInstalled("CalneRel FileSecure");


            // A single installed application is enough to switch the whole run to uninstalling, so
            // installing needs all three to be absent.
            if (CalneRelApps.IsInGeniousInstalled || CalneRelApps.IsE360Installed || CalneRelApps.IsFileSecureInstalled)
            {
                // If parsing fails, for example on an unknown option, the library prints its help,
                // the lambda never runs and Main ends.
                Parser.Default.ParseArguments<UninstallOptions>(args)
                    .WithParsed(options =>
                    {
                        if (!options.ForceUninstall)
                        {
                            ConsoleKey key;

                            // Any key other than Y or N repeats the prompt.
                            do
                            {
                                Console.Write("Are you sure want to uninstall? [y/n] ");
                                key = Console.ReadKey(false).Key;   // true is intercept key (dont show), false is show
                                if (key != ConsoleKey.Enter)
                                    Console.WriteLine();
                            } while (key != ConsoleKey.Y && key != ConsoleKey.N);

                            if (key == ConsoleKey.N)
                            {
                                // This return leaves only the lambda; the return after parsing
                                // then ends Main without installing anything.
                                return;
                            }
                        }

                        Console.WriteLine("Starting uninstall...");
                        var uninstallation = new UninstallationSteps.Uninstallation();

                        if (CalneRelApps.IsInGeniousInstalled)
                        {
                            // Main is synchronous, so each uninstall blocks until it finishes, in
                            // the order InGenious, Enterprise 360, FileSecure.
                            uninstallation.UninstallInGenious().GetAwaiter().GetResult();
                        }

                        if (CalneRelApps.IsE360Installed)
                        {
                            uninstallation.UninstallE360().GetAwaiter().GetResult();
                        }

                        if (CalneRelApps.IsFileSecureInstalled)
                        {
                            uninstallation.UninstallFileSecure().GetAwaiter().GetResult();
                        }
                    });
               
                return;
            }

            Parser.Default.ParseArguments<Options>(args)
                .WithParsed(options =>
                {
                    // The ini file is optional: a missing path or another extension is ignored
                    // without a message. One that can't be loaded stops the run, as its settings
                    // would be saved over the installed ones.
                    if (System.IO.File.Exists(options.InGeniousConfigFile) && 
                    Path.GetExtension(options.InGeniousConfigFile).Equals(".ini", StringComparison.OrdinalIgnoreCase))
                    {
                        // A failed load stops the run before license checks.
                        if (!AppPreferences.UserPrefs.LoadUserPrefs(options.InGeniousConfigFile))
                        {
                            DisplayError("A valid config.ini file is required.");
                            return;
                        }
                    }


                    // An empty or blank -f skips this check, and FileSecure is then given an empty
                    // -f argument.
                    if (!string.IsNullOrWhiteSpace(options.FileSecureConfigFile))
                    {
                        if (!System.IO.File.Exists(options.FileSecureConfigFile) ||
                           !Path.GetExtension(options.FileSecureConfigFile).Equals(".json", StringComparison.OrdinalIgnoreCase))
                        {
                            DisplayError("A valid config.json file is required.");
                            return;
                        }
                    }


                    var userValidation = new InstallationSteps.UserValidation();
                    // The stored user name wins when it is not blank; the command-line one is used
                    // otherwise.
                    var userName = string.IsNullOrWhiteSpace(InstallationSteps.Information.UserInfo.Username) ? options.UserName : InstallationSteps.Information.UserInfo.Username;
                    if (string.IsNullOrWhiteSpace(userName))
                    {
                        DisplayError("CalneRel account email address cannot be null/whitespace.");
                        return;
                    }


                    var isLicenseValid = false;
                    // The branch is chosen by the command-line company ID, so if both -c and -p
                    // are given the password is never used.
                    if (!string.IsNullOrEmpty(options.CompanyId))
                    {
                        var companyId = string.IsNullOrWhiteSpace(InstallationSteps.Information.UserInfo.CompanyId) ? options.CompanyId : InstallationSteps.Information.UserInfo.CompanyId;
                        // This fails only when -c is whitespace and no stored company ID exists,
                        // e.g. -c " ".
                        if (string.IsNullOrWhiteSpace(companyId))
                        {
                            DisplayError("A valid value is required. Company ID cannot be null/whitespace.");
                            return;
                        }

                        ///Verfiy license
                        Console.WriteLine("Validating user license...");
                        // The third argument tells verification whether the second is a company ID
                        // (true) or a password (false).
                        isLicenseValid = userValidation.VerifyUserLicense(userName, companyId, true);
                    }
                    else if (!string.IsNullOrEmpty(options.Password))
                    {
                        var password = string.IsNullOrWhiteSpace(InstallationSteps.Information.UserInfo.Password) ? options.Password : InstallationSteps.Information.UserInfo.Password;
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            DisplayError("A valid value is required. Password cannot be null/whitespace.");
                            return;
                        }
                        ///Verfiy license
                        Console.WriteLine("Validating user license...");
                        isLicenseValid = userValidation.VerifyUserLicense(userName, password, false);
                    }

                    // Without a company ID or password the flag stays false and the run ends with
                    // "License not valid".
                    if (isLicenseValid)
                    {
                        Console.WriteLine("User license is validated");
                        ///Validate install directory
                        InstallationSteps.InstallationDir.Set(options.InstallationDirectory, true, true);
                        // Starts unsignaled, so the wait below blocks until the Installation given
                        // this event sets it.
                        AutoResetEvent installationCompletedEvent = new AutoResetEvent(false);
                        Console.WriteLine("Starting install...");
                        var installation = new InstallationSteps.Installation(installationCompletedEvent);
                        installation.PerformInstall().GetAwaiter().GetResult();
                        // WaitOne returns false after 100 minutes without a signal, and then
                        // Enterprise 360 and FileSecure are not installed and nothing is printed.
                        if (installationCompletedEvent.WaitOne(TimeSpan.FromMinutes(100)))
                        {
                            // Wait for response from service installation
                            JALNEDOR.Combined.Installer.CLI.Combined.CFApps.E360.E360Installation.InstallE360().GetAwaiter().GetResult();
                            // A missing -f reaches here as null, which QuoteArgument turns into an
                            // empty quoted argument.
                            JALNEDOR.Combined.Installer.CLI.Combined.CFApps.FileSecure.FileSecureInstallation.InstallFileSecure(options.FileSecureConfigFile).GetAwaiter().GetResult();
                        }
                    }
                    else
                    {
                        DisplayError("License not valid");
                    }
                });
        }

        /// <summary>
        /// Resetting the color keeps later output in the console's default color.
        /// </summary>
        public static void DisplayError(string errorText)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(errorText);
            Console.ResetColor();
        }
    }
}

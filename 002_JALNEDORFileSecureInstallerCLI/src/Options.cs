/*
 * Command-line options for an install, parsed by CommandLineParser.
 */
using CommandLine;

namespace JALNEDOR.FileSecure.Installer.CLI
{
     public class Options
     {
          [Option('u', "username", Required = true, HelpText = "CalneRel Account User Name.")]
          public string UserName
          {
               get;
               set;
          }

          /// <summary>
          /// Company ID and password share group cp, so the parser requires at least one of them;
          /// the username is always required.
          /// </summary>
          [Option('c', "company-id", Group = "cp", HelpText = "Company ID.")]
          public string CompanyId
          {
               get;
               set;
          }

          [Option('p', "password", Group = "cp", HelpText = "CalneRel Account password.")]
          public string Password
          {
               get;
               set;
          }

          [Option('l', "install-dir", Required = false, HelpText = "Folder path where you want to install CalneRel File Secure.")]
          public string InstallationDirectory
          {
               get;
               set;
          }

          /// <summary>
          /// Used only when the file exists and ends in .json; otherwise it is ignored.
          /// </summary>
          [Option('f', "fs-config-file", Required = false, HelpText = "Path of the Json file containing File Secure settings.")]
          public string ConfigFilePath
          {
               get;
               set;
          }
     }
}

// Stand-in for the Enterprise 360 installer, another product's program. With -u -c -l it records
// Enterprise 360 as installed the way the suite installer reads it: CF360_InstallationPath
// (<-l>\CalneRel\E360) in \Program Files\CalneRel\Common\config.json, keeping the rest of that file.
// With -f it clears that value.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

/// <summary>
/// Flags are read in order, with -u, -c and -l each taking the next argument, and any other flag
/// exits with 1. The config sits on the Program Files drive. -f writes a JSON null, and installing
/// without -l gives a relative path.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        string user = null, company = null, folder = null;
        bool uninstall = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-u": user = args[++i]; break;
                case "-c": company = args[++i]; break;
                case "-l": folder = args[++i]; break;
                case "-f": uninstall = true; break;
                default:
                    Console.Error.WriteLine("Unknown option: " + args[i]);
                    return 1;
            }
        }

        string common = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Split('\\')[0] + @"\Program Files\CalneRel\Common";
        string configPath = Path.Combine(common, "config.json");
        JObject config = File.Exists(configPath) ? JObject.Parse(File.ReadAllText(configPath)) : new JObject();

        if (uninstall)
        {
            config["CF360_InstallationPath"] = null;
            File.WriteAllText(configPath, config.ToString(Newtonsoft.Json.Formatting.None));
            Console.WriteLine("CalneRel Enterprise 360 is uninstalled successfully");
            return 0;
        }

        if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(company))
        {
            Console.Error.WriteLine("-u and -c are required.");
            return 1;
        }

        Console.WriteLine("Installing CalneRel Enterprise 360 for " + user + " (" + company + ")...");
        string installationPath = Path.Combine(folder ?? "", "CalneRel", "E360");
        Directory.CreateDirectory(common);
        config["CF360_InstallationPath"] = installationPath;
        File.WriteAllText(configPath, config.ToString(Newtonsoft.Json.Formatting.None));
        Console.WriteLine("CalneRel Enterprise 360 installed in " + installationPath);
        return 0;
    }
}

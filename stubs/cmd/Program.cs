// Stand-in for Windows' command shell, for the one command the installers give it:
// cmd /c sc delete "NAME". It deletes the service from where the service stand-in keeps it,
// HKLM\SYSTEM\CurrentControlSet\Services\NAME in Mono's registry, and prints the outcome.
using System;
using System.Linq;
using Microsoft.Win32;

class Program
{
    static int Main(string[] args)
    {
        var words = args.SkipWhile(a => a.Equals("/c", StringComparison.OrdinalIgnoreCase)).ToArray();
        if (words.Length != 3 || !words[0].Equals("sc", StringComparison.OrdinalIgnoreCase) ||
            !words[1].Equals("delete", StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine("'" + string.Join(" ", words) + "' is not recognized by this stand-in.");
            return 1;
        }

        using (RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services", true))
        {
            if (services?.OpenSubKey(words[2]) == null)
            {
                Console.WriteLine("[SC] OpenService FAILED 1060:");
                Console.WriteLine();
                Console.WriteLine("The specified service does not exist as an installed service.");
                return 1060;
            }
            services.DeleteSubKeyTree(words[2]);
        }
        Console.WriteLine("[SC] DeleteService SUCCESS");
        return 0;
    }
}

/*
 * Reads and writes INI files through the IniParser library's FileIniDataParser, using a new parser
 * for each call.
 */
using IniParser;
using IniParser.Model;


namespace JALNEDOR.InGenious.Installer.CLI.Utility
{
    public class IniHelper
    {
        public static IniData ReadIniFromFile(string filepath)
        {
            var parser = new FileIniDataParser();
            return parser.ReadFile(filepath);
        }

        public static bool WriteToFile(string filepath, IniData data)
        {
            var parser = new FileIniDataParser();
            parser.WriteFile(filepath, data);

            // This is always true; a failed write surfaces as an exception from WriteFile instead.
            return true;
        }

    }

}

using System;
using System.Text;
using System.IO;

namespace JALNEDOR.InGenious.Installer.CLI.Utility
{
    /// <summary>
    /// Contains utility methods for working with files.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Get file's content in string.
        /// </summary>
        /// <param name="filepath">String contaning filepath.</param>
        /// <returns></returns>
        public static string ReadFile(string filepath)
        {
            // Any read failure is printed and an empty string returned, so a missing file looks
            // the same as an empty one.
            string fileContent = string.Empty;
            try
            {
                // A byte order mark is read as such and not kept in the text.
                fileContent = File.ReadAllText(filepath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading file: " + ex.Message);
            }

            return fileContent;
        }

        /// <summary>
        /// Write file from string.
        /// </summary>
        /// <param name="filepath">String containing filepath.</param>
        /// <param name="content">String containing content of the file.</param>
        /// <returns></returns>
        public static bool WriteFile(string filepath, string content)
        {
            bool isSuccessful = false;
            try
            {
                // GetBytes writes no byte order mark. Null content throws, is caught and returns
                // false.
                File.WriteAllBytes(filepath, Encoding.UTF8.GetBytes(content));
                isSuccessful = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading file: " + ex.Message);
            }

            return isSuccessful;
        }
    }
}

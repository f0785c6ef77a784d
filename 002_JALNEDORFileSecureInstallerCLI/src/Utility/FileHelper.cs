/*
 * UTF-8 file read and write helpers that report failure through their return value and a console
 * message instead of throwing.
 */
using System;
using System.IO;
using System.Text;

namespace JALNEDOR.FileSecure.Installer.CLI.Utility
{
     public class FileHelper
     {
          public static string ReadFile(string filepath)
          {
               // Stays empty on any failure, so a failed read looks the same as an empty file to
               // callers.
               string result = string.Empty;

               try
               {
                    result = File.ReadAllText(filepath, Encoding.UTF8);
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error reading file: " + ex.Message);
               }

               return result;
          }

          public static bool WriteFile(string filepath, string content)
          {
               bool result = false;

               try
               {
                    // GetBytes adds no byte-order mark to the output.
                    byte[] filecontent = Encoding.UTF8.GetBytes(content);
                    File.WriteAllBytes(filepath, filecontent);
                    // Set only after the write succeeds.
                    result = true;
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error reading file: " + ex.Message);
               }

               return result;
          }
     }
}

/*
 * Newtonsoft.Json wrappers that turn files and strings into objects and back. On failure they
 * print the error and return default or false instead of throwing.
 */
using System;
using Newtonsoft.Json;

namespace JALNEDOR.FileSecure.Installer.CLI.Utility
{
     public class JsonHelper
     {
          /// <summary>
          /// Returns default, which is null for classes, when the file is missing, unreadable,
          /// empty or not valid JSON.
          /// </summary>
          public static T ReadObjectFromFile<T>(string filepath)
               where T : new()
          {
               T result = default(T);

               try
               {
                    string content = FileHelper.ReadFile(filepath);
                    // ReadFile gives an empty string on failure, and that case is skipped here.
                    if (!string.IsNullOrEmpty(content))
                    {
                         result = JsonConvert.DeserializeObject<T>(content);
                    }
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error parsing object: " + ex.Message);
               }

               return result;
          }

          /// <summary>
          /// Returns false when either serialization or the file write fails.
          /// </summary>
          public static bool WriteObjectToFile<T>(string filepath, T contentObject)
          {
               bool isWritten = false;

               try
               {
                    string content = JsonConvert.SerializeObject(contentObject);
                    isWritten = FileHelper.WriteFile(filepath, content);
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error serializing object: " + ex.Message);
               }

               return isWritten;
          }

          /// <summary>
          /// Malformed or null input gives default after the error is printed.
          /// </summary>
          public static T Parse<T>(string json)
          {
               T result = default(T);

               try
               {
                    result = JsonConvert.DeserializeObject<T>(json);
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error parsing object from string: " + ex.Message);
               }

               return result;
          }
     }
}

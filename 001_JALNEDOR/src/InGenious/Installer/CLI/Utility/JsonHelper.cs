/*
 * Converts between JSON text and objects with Newtonsoft.Json, reading and writing files through
 * FileHelper. Each method catches its own errors, prints them, and returns default or false
 * instead of throwing.
 */
using Newtonsoft.Json;
using System;

namespace JALNEDOR.InGenious.Installer.CLI.Utility
{
    public class JsonHelper
    {
        public static T ReadObjectFromFile<T>(string filepath) where T : new()
        {
            var contentObject = default(T);
            try
            {
                string jsonString = FileHelper.ReadFile(filepath);
                // FileHelper.ReadFile gives an empty string for an unreadable file, so such a file
                // yields default(T), null for reference types, not a new T.
                if (!string.IsNullOrEmpty(jsonString))
                {
                    contentObject = JsonConvert.DeserializeObject<T>(jsonString);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error parsing object: " + ex.Message);
            }

            return contentObject;
        }

        public static bool WriteObjectToFile<T>(string filepath, T contentObject)
        {
            bool isSuccessful = false;
            try
            {
                string jsonString = JsonConvert.SerializeObject(contentObject);
                // The result mirrors the file write; a serialization error leaves it false.
                isSuccessful = FileHelper.WriteFile(filepath, jsonString);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error serializing object: " + ex.Message);
            }


            return isSuccessful;
        }

        public static T Parse<T>(string json)
        {
            var contentObject = default(T);

            try
            {
                // Malformed JSON is caught below and default(T) is returned.
                contentObject = JsonConvert.DeserializeObject<T>(json);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error parsing object from string: " + ex.Message);
            }

            return contentObject;
        }
    }
}

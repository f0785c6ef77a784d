/*
 * Sends an HTTP request and parses the JSON object in the response body into T, returning default
 * on any error.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace JALNEDOR.FileSecure.Installer.CLI.Utility
{
     public class RESTHelper
     {
          /// <summary>
          /// content is sent only for POST, as a UTF-8 form-urlencoded body; other methods send no
          /// body.
          /// </summary>
          public static T CallApi<T>(string url, string method, string content = "")
          {
               string result = string.Empty;
               T parsedObject = default(T);

               try
               {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    request.Method = method.ToString();
                    // Accepts gzip and deflate responses and decompresses them before they are
                    // read.
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    if (method == "POST")
                    {
                         request.ContentType = "application/x-www-form-urlencoded";

                         Stream requestStream = request.GetRequestStream();
                         byte[] buffer = Encoding.UTF8.GetBytes(content);
                         requestStream.Write(buffer, 0, buffer.Length);
                         requestStream.Close();
                    }

                    // GetResponse throws for error status codes, which ends in the catch and
                    // returns default.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                         using (Stream stream = response.GetResponseStream())
                         {
                              using (StreamReader reader = new(stream))
                              {
                                   result = reader.ReadToEnd();
                              }
                         }
                    }

                    // Greedy match from the first { to the last }, so text around a JSON object is
                    // dropped, e.g. cb({"a":1}); gives {"a":1}. With no brace, the empty match is
                    // parsed.
                    string reg = @"\{(.|\s)*\}";
                    parsedObject = JsonHelper.Parse<T>(Regex.Match(result, reg).ToString());
               }
               catch (Exception ex)
               {
                    Console.WriteLine("Error calling api: " + ex.Message);
               }

               return parsedObject;
          }
     }
}

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace JALNEDOR.InGenious.Installer.CLI.Utility
{
    /// <summary>
    /// Contains methods for making REST calls and parsing response.
    /// </summary>
    public class RESTHelper
    {
        /// <summary>
        /// Make REST calls
        /// </summary>
        /// <typeparam name="T">Object type to parse response to.</typeparam>
        /// <param name="url">URL to call.</param>
        /// <param name="method">Request method (GET, POST).</param>
        /// <param name="content">Content of the request.</param>
        /// <returns></returns>
        public static T CallApi<T>(string url, string method, string content = "")
        {
            string response = string.Empty;
            var hydratedObject = default(T);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method.ToString();
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // The comparison is case-sensitive, so only "POST" sends a body; content must
                // already be form-urlencoded.
                if (method == "POST")
                {
                    request.ContentType = "application/x-www-form-urlencoded";

                    var reqStream = request.GetRequestStream();
                    var byteArray = Encoding.UTF8.GetBytes(content);
                    reqStream.Write(byteArray, 0, byteArray.Length);
                    // The body is written and the stream closed before GetResponse sends the
                    // request.
                    reqStream.Close();
                }

                // Error status codes throw WebException, which ends in the catch and returns
                // default(T).
                using (var responseResp = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = responseResp.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            response = streamReader.ReadToEnd();
                        }
                    }
                }

                ///Extracting only request body: removing init/trail surrounding garbage text from response.
                string extractResponseRegex = @"\{(.|\s)*\}";
                // The pattern is greedy and spans lines, taking the first '{' to the last '}':
                // xx{"a":1}yy gives {"a":1}. With no match an empty string is parsed.
                hydratedObject = JsonHelper.Parse<T>(Regex.Match(response, extractResponseRegex).ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error calling api: " + ex.Message);
            }

            return hydratedObject;
        }
    }
}

/*
 * Provides two diagnostic helpers. The first sends a fire-and-forget JSON POST: it writes the body
 * synchronously and then collects the response in a callback. The second prints a message to the
 * console.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LanroMex
{
    static class DebugUtils
    {
        public static void RequestHttpPostAsync(string url, string jsonStr)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The 1000 ms limit applies to the synchronous GetRequestStream call, not to the
            // BeginGetResponse call below.
            request.Timeout = 1000;
            request.Method = WebRequestMethods.Http.Post;
            try
            {
                // With a null or empty body, no content headers are set and the POST goes out with
                // no payload.
                if (!String.IsNullOrEmpty(jsonStr))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(jsonStr);
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // Send the data.
                        requestStream.Write(bytes, 0, bytes.Length);
                    }
                }
                // The request is passed as the async state so the callback can get it back and end
                // the call. The response is closed at once without reading its body, so the caller
                // learns nothing of the outcome.
                request.BeginGetResponse((result) =>
                {
                    HttpWebRequest req = result.AsyncState as HttpWebRequest;
                    if (req == null)
                    {
                        return;
                    }

                    try
                    {
                        HttpWebResponse response = req.EndGetResponse(result) as HttpWebResponse;
                        response?.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }, request);
            }
            catch (Exception ex)
            {
                // Errors while building or writing the request are printed to standard error and
                // the request is aborted; nothing is rethrown.
                Console.Error.WriteLine(ex);
                request?.Abort();
            }
        }
        
        public static void DebugToFeiShu(string content)
        {
            Console.WriteLine(content);
        }
    }
}

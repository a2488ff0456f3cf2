/*
 * Checks that DebugUtils.RequestHttpPostAsync sends its body to a local HttpListener as a JSON
 * POST. It also checks that a 500 reply is written to the error output while the test carries on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanroMex.Tests
{
    public class DebugUtilsTests
    {
        [Fact]
        public void RequestHttpPostAsyncDeliversTheJsonReport()
        {
            // Binding to port 0 makes the system pick a free port, which is released again for
            // HttpListener to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The context is requested before the post, so the incoming request cannot be
                // missed.
                Task<HttpListenerContext> received = listener.GetContextAsync();

                // The call is not awaited, so the request may arrive later.
                DebugUtils.RequestHttpPostAsync("http://127.0.0.1:" + port + "/report", "{\"msg\":\"出错了\"}");

                // The test waits up to 5 s for the request.
                Assert.True(received.Wait(5000));
                HttpListenerRequest request = received.Result.Request;
                Assert.Equal("POST", request.HttpMethod);
                Assert.Equal("application/json", request.ContentType);
                using (StreamReader reader = new StreamReader(request.InputStream))
                {
                    Assert.Equal("{\"msg\":\"出错了\"}", reader.ReadToEnd());
                }
                received.Result.Response.Close();

                // A refused report is written to the error output, on the response's thread, and the program goes on.
                TextWriter console = Console.Error;
                StringWriter errors = new StringWriter();
                // The writer is wrapped in Synchronized because the error is written from another
                // thread while the test reads it.
                Console.SetError(TextWriter.Synchronized(errors));
                try
                {
                    received = listener.GetContextAsync();
                    DebugUtils.RequestHttpPostAsync("http://127.0.0.1:" + port + "/report", "{}");
                    Assert.True(received.Wait(5000));
                    received.Result.Response.StatusCode = 500;
                    received.Result.Response.Close();
                    // This polls for up to 50 × 100 ms = 5 s, because the error line appears only
                    // after the 500 reaches the client.
                    for (int i = 0; i < 50 && !errors.ToString().Contains("500"); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Contains("500", errors.ToString());
                }
                finally
                {
                    Console.SetError(console);
                }
            }
        }
    }
}

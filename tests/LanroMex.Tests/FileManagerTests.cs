/*
 * Drives FileManager's update and launch against a fake CDN: a background HttpListener serves byte
 * arrays by file name and is set as the default web proxy. One test runs through a first install,
 * an up-to-date check, an upgrade and a missing version file. The other runs a shell script as the
 * client and reads back its arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Xunit;

// DebugUtils gives its request 1 s: the update's threads beside it would starve Mono's thread pool.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanroMex.Tests
{
    // FileManager reads its paths once, from the current directory: every test here shares one folder.
    public class FileManagerTests
    {
        /// <summary>
        /// A fresh folder for each run keeps an earlier run's game or version file from being taken
        /// as installed.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "LanroMex.Tests." + Guid.NewGuid().ToString("N"));

        // The CDN's files, by name; the CDN is an HttpListener that WebClient reaches as a proxy.
        private static readonly ConcurrentDictionary<string, byte[]> Cdn = new ConcurrentDictionary<string, byte[]>();

        static FileManagerTests()
        {
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener listener = new HttpListener();
            // The wildcard host accepts proxied requests, whose Host names the CDN's server rather
            // than 127.0.0.1.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Only the last path segment is matched: any URL ending in /v2.zip looks up
                    // v2.zip.
                    string name = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
                    if (Cdn.TryGetValue(name, out byte[] body))
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // Unknown names get a 404, which is how the test makes the version file
                        // unreadable.
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        /// <summary>
        /// Builds an archive holding client.exe with the given text, an empty UnityPlayer.dll and
        /// an empty client_Data folder.
        /// </summary>
        private static byte[] GameZip(string client)
        {
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                zip.AddEntry("client.exe", client);
                zip.AddEntry("UnityPlayer.dll", "");
                zip.AddDirectoryByName("client_Data");
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        // Runs CheckFile as the window does; returns the progress texts, and whether finish was called.
        private static List<string> Check(out bool finished)
        {
            List<string> texts = new List<string>();
            bool done = false;
            ManualResetEventSlim ended = new ManualResetEventSlim();
            FileManager.SetCallback((percent, text) =>
            {
                lock (texts)
                {
                    texts.Add(text);
                }
                // A failed version read calls no finish, so that exact text also ends the wait.
                if (text == "读取线上版本号失败")
                {
                    ended.Set();
                }
            }, () =>
            {
                done = true;
                ended.Set();
            });
            FileManager.CheckFile();
            Assert.True(ended.Wait(30000), "CheckFile did not end");
            // FileManager clears its callbacks just after calling finish: the next SetCallback waits for that.
            Thread.Sleep(200);
            finished = done;
            lock (texts)
            {
                return new List<string>(texts);
            }
        }

        [Fact]
        public void CheckFileDownloadsUnpacksAndReplacesTheGame()
        {
            string game = Path.Combine(Root, "game");
            // The \r\n here and the \n later check that the version is trimmed: the saved version
            // file holds just v2.
            Cdn["shunWangVersion.txt"] = Encoding.UTF8.GetBytes("v2\r\n");
            Cdn["v2.zip"] = GameZip("build 2");
            List<string> texts = Check(out bool finished);
            Assert.True(finished);
            Assert.Contains("开始解压文件", texts);
            Assert.Equal("下载完成", texts[texts.Count - 1]);
            Assert.Equal("build 2", File.ReadAllText(Path.Combine(game, "client.exe")));
            Assert.True(Directory.Exists(Path.Combine(game, "client_Data")));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(Root, "version")));
            Assert.False(File.Exists(Path.Combine(Root, "v2.zip")));

            // On a second run with the same version, nothing is downloaded and the check ends on
            // the up-to-date text.
            texts = Check(out finished);
            Assert.True(finished);
            Assert.DoesNotContain("开始下载资源", texts);
            Assert.Equal("检查更新完成", texts[texts.Count - 1]);

            // This stray file must be gone after the upgrade, so the game folder is replaced
            // rather than unpacked over.
            File.WriteAllText(Path.Combine(game, "old.txt"), "");
            Cdn["shunWangVersion.txt"] = Encoding.UTF8.GetBytes("v3\n");
            Cdn["v3.zip"] = GameZip("build 3");
            Assert.True(Check(out finished).Contains("开始下载资源") && finished);
            Assert.Equal("build 3", File.ReadAllText(Path.Combine(game, "client.exe")));
            Assert.False(File.Exists(Path.Combine(game, "old.txt")));
            Assert.Equal("v3", File.ReadAllText(Path.Combine(Root, "version")));

            // Without the version file, the check stops at the failure and finish is never called.
            Cdn.TryRemove("shunWangVersion.txt", out _);
            texts = Check(out finished);
            Assert.False(finished);
            Assert.Equal("读取线上版本号失败", texts[texts.Count - 1]);
        }

        [Fact]
        public void StartGameRunsTheClientWithItsArguments()
        {
            string client = Path.Combine(Root, "game", "client.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(client));
            // The script writes its arguments to a .tmp file and then renames it, so .args appears
            // only once fully written.
            File.WriteAllText(client, "#!/bin/sh\necho \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
            Process.Start("chmod", "+x " + client).WaitForExit();

            FileManager.StartGame("userId=10001,swTag=abc");

            // This polls for up to 100 × 100 ms = 10 s.
            for (int i = 0; i < 100 && !File.Exists(client + ".args"); i++)
            {
                Thread.Sleep(100);
            }
            // echo adds the newline, and the arguments arrive as one word joined by commas.
            Assert.Equal("userId=10001,swTag=abc\n", File.ReadAllText(client + ".args"));
        }
    }
}

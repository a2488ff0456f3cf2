/*
 * Keeps a local game copy in step with the version name published on the remote server, and
 * launches it. CheckFile starts a worker thread that fetches the version name, waits a second,
 * then checks the game folder. If files are missing or the stored version differs, it deletes the
 * folder, downloads the matching zip asynchronously, extracts it and writes the version file.
 * Progress and completion are reported through the two callbacks, which SetCallback must set
 * beforehand and which are cleared after success. serverZipFileName carries the fetched name from
 * the version check into the download and comparison.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;

namespace LanroMex
{
    internal static class FileManager
    {
        /// <summary>
        /// Every path hangs off the process working directory, so starting the program from another
        /// directory reads and writes the game elsewhere.
        /// </summary>
        private static readonly string ROOT_PATH = Environment.CurrentDirectory;

        /// <summary>
        /// game版本信息
        /// </summary>
        private static readonly string LOCAL_VERSION_FILE = Path.Combine(ROOT_PATH, "version");

        /// <summary>
        /// 游戏路径
        /// </summary>
        private static readonly string GAME_PATH = Path.Combine(ROOT_PATH, "game");

        /// <summary>
        /// 游戏exe路径
        /// </summary>
        private static readonly string GAME_LAUNCH_PATH = Path.Combine(GAME_PATH, "client.exe");

        /// <summary>
        /// Base address for both the version text file and the zip; the zip is named by the version
        /// text plus ".zip".
        /// </summary>
        private static readonly string CDN = "http://cdn.example/resource/zpk/poerpatch/ResourceListBaseVersion/Client/";

        /// <summary>
        /// cdn version地址
        /// </summary>
        private static readonly string CDN_VERSION_FILE = CDN + "shunWangVersion.txt";

        /// <summary>
        /// 服务器版本信息
        /// </summary>
        private static string serverZipFileName;

        /// <summary>
        /// Receives a percentage and a status text, where -1 marks completion. It is invoked from
        /// the worker thread and from WebClient events, so a handler may run off the UI thread.
        /// </summary>
        private static Action<int, string> UpdateProgressCallback;

        private static Action FinishCallback;
        
        /// <summary>
        /// Must run before CheckFile. UpdateProgressCallback is invoked without a null check at
        /// every step, while FinishCallback may be null.
        /// </summary>
        internal static void SetCallback(Action<int, string> updateProgressCallback, Action finishCallback)
        {
            UpdateProgressCallback = updateProgressCallback;
            FinishCallback = finishCallback;
        }

        internal static void StartGame(string gameStartArgs)
        {
            Console.WriteLine("启动参数：" + gameStartArgs);
            // Runs client.exe from the game folder with the given arguments; Process.Start throws
            // if the executable is absent.
            Process.Start(GAME_LAUNCH_PATH, gameStartArgs);
        }
        
        internal static void CheckFile()
        {
            // The whole check runs on a new foreground thread, so the caller returns at once and
            // every later step runs off the calling thread.
            System.Threading.Thread thread = new System.Threading.Thread(GetServerZipFileName);
            thread.Start();
        }

        private static void WaitForMilliseconds(int milliseconds, Action callback)
        {
            // Blocks the worker thread, then runs the callback on that same thread.
            System.Threading.Thread.Sleep(milliseconds);
            callback.Invoke();
        }
        
        private static void GetServerZipFileName()
        {
            try
            {
                UpdateProgressCallback.Invoke(0, "获取线上版本信息");
                using (var client = new WebClient())
                {
                    // The time query value changes every second, so each request has a distinct
                    // URL and a cached copy of the version file is not reused.
                    serverZipFileName = client.DownloadString(new Uri(CDN_VERSION_FILE + "?time=" + GetTimeStamp()));
                    // Trailing CR, LF and spaces are stripped because the text becomes a file name
                    // and is compared with the first line of the local version file.
                    serverZipFileName = serverZipFileName.TrimEnd(new[] { '\r', '\n', ' ' });
                    if (!string.IsNullOrEmpty(serverZipFileName))
                    {
                        UpdateProgressCallback.Invoke(0, "检查更新");
                        WaitForMilliseconds(1000, CheckingRootDirectory);
                    }
                    else
                    {
                        // An empty version text is turned into an exception so it gets the same
                        // failure message below. The check then stops without calling
                        // FinishCallback.
                        throw new Exception();
                    }
                }
            } 
            catch(Exception ex) 
            {
                UpdateProgressCallback.Invoke(0, "读取线上版本号失败");
            }
        }

        private static void CheckingRootDirectory()
        {
            if (!Directory.Exists(ROOT_PATH))
            {
                Directory.CreateDirectory(ROOT_PATH);
            }
            
            CheckGameDirectory();
        }

        private static void CheckGameDirectory()
        {
            // 资源不完整 或者 有新版本
            if (!CheckingGameFileIntegrity() || CheckGameDirectoryVersion())
            {
                if (Directory.Exists(GAME_PATH))
                {
                    // The old install is removed before downloading; ExtractZipFile deletes and
                    // recreates the folder again before extracting.
                    Directory.Delete(GAME_PATH, true);
                }

                UpdateProgressCallback.Invoke(0, "开始下载资源");
                var fullServerZipFileName = serverZipFileName + ".zip";
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadProgressChanged += (sender, e) =>
                        {
                            UpdateProgressCallback.Invoke(e.ProgressPercentage, "已下载" + e.ProgressPercentage + "%");
                        };
                        // On a download error this shows a message box and returns without calling
                        // FinishCallback. A failed extraction likewise leaves both callbacks set.
                        client.DownloadFileCompleted += (sender, e) =>
                        {
                            if (e.Error != null)
                            {
                                System.Windows.MessageBox.Show("资源下载出错了");
                                UpdateProgressCallback.Invoke(0, "资源下载出错了");
                                return;
                            }
                            UpdateProgressCallback.Invoke(0, "开始解压文件");
                            // 资源下载完成 解压
                            if (ExtractZipFile(fullServerZipFileName))
                            {
                                // 解压成功
                                using (StreamWriter writer = new StreamWriter(LOCAL_VERSION_FILE))
                                {
                                    writer.Write(serverZipFileName);
                                }
                            
                                // Both callbacks are cleared after completion, so SetCallback must
                                // be called again before another CheckFile.
                                UpdateProgressCallback.Invoke(-1, "下载完成");
                                FinishCallback?.Invoke();
                                FinishCallback = null;
                                UpdateProgressCallback = null;
                            }
                        };
                        // The zip is saved in the root folder under its own name.
                        // DownloadFileAsync returns immediately, and the remaining work happens in
                        // the handlers above.
                        client.DownloadFileAsync(new Uri(CDN + fullServerZipFileName + "?time=" + GetTimeStamp()), Path.Combine(ROOT_PATH, fullServerZipFileName));
                    }
                }
                catch (Exception ex)
                {
                    // Catches only errors raised while starting the download; errors during the
                    // transfer arrive in DownloadFileCompleted instead.
                    System.Windows.MessageBox.Show("资源下载出错了");
                    UpdateProgressCallback.Invoke(0, "资源下载出错了");
                }
            }
            else
            {
                UpdateProgressCallback.Invoke(-1, "检查更新完成");
                FinishCallback?.Invoke();
                FinishCallback = null;
                UpdateProgressCallback = null;
            }
        }
        
        private static bool CheckingGameFileIntegrity()
        {
            // Treats the install as complete when these four entries exist; file contents and
            // versions are not checked.
            return Directory.Exists(GAME_PATH) && 
                   Directory.Exists(Path.Combine(GAME_PATH, "client_Data")) && 
                   File.Exists(GAME_LAUNCH_PATH) &&
                   File.Exists(Path.Combine(GAME_PATH, "UnityPlayer.dll"));
        }

        /// <summary>
        /// Returns true when an update is needed. A missing, unreadable or empty version file
        /// leaves localVersion empty, which forces a download.
        /// </summary>
        private static bool CheckGameDirectoryVersion()
        {
            string localVersion = "";
            if (File.Exists(LOCAL_VERSION_FILE))
            {
                try
                {
                    string[] lines = File.ReadAllLines(LOCAL_VERSION_FILE);
                    if(lines.Length > 0)
                    {
                        localVersion = lines[0];
                    }
                }
                catch (Exception)
                {

                }
            }
            // The comparison is exact and case-sensitive against the trimmed server text; the
            // local line itself is not trimmed.
            return string.IsNullOrEmpty(localVersion) || !(serverZipFileName.Equals(localVersion));
        }

        private static bool ExtractZipFile(string fullServerZipFileName)
        {
            try
            {
                Console.WriteLine("删除旧game目录:" + GAME_PATH);
                if (Directory.Exists(GAME_PATH))
                {
                    Directory.Delete(GAME_PATH, true);
                }
                Console.WriteLine("创建新的game目录");
                Directory.CreateDirectory(GAME_PATH);
                var fullpath = Path.Combine(ROOT_PATH, fullServerZipFileName);
                Console.WriteLine("开始解压:" + fullpath);
                using (ZipFile zip = ZipFile.Read(fullpath))
                {
                    zip.ExtractAll(GAME_PATH, ExtractExistingFileAction.OverwriteSilently);
                }
                Console.WriteLine("删除压缩文件");
                // The zip is deleted only after a full extraction; if extraction fails, the zip
                // stays in the root folder.
                File.Delete(fullpath);

                return true;
            }
            catch (Exception ex)
            {
                // Returning false makes the completion handler skip writing the version file.
                UpdateProgressCallback.Invoke(0, "资源解压失败");
                return false;
            }
        }

        private static string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch, measured from local time rather than UTC; it is
            // used only to make request URLs differ.
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}

/*
 * Shows the login page in a browser and, once a load reaches the redirect address, passes that
 * page's text to LoginManager. Accepted login data replaces the browser with a progress display
 * and starts FileManager's file check. Its progress callback updates that display, and its finish
 * callback launches the game and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LanroMex
{
    internal class MainWindow : Window
    {
        private readonly WebBrowser browser = new WebBrowser();

        private readonly ProgressBar progressBar = new ProgressBar { Height = 20 };

        private readonly TextBlock progressText = new TextBlock();

        internal MainWindow()
        {
            Width = 1024;
            Height = 768;
            Content = browser;
            browser.LoadCompleted += OnLoadCompleted;
            browser.Navigate(new Uri(Config.loginUri));
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            // Only loads whose address begins with the redirect address carry login data, so every
            // other load is ignored.
            if (e.Uri == null || !e.Uri.ToString().StartsWith(Config.redirectUri))
            {
                return;
            }

            // 跳转页返回的登录数据
            string loginData = ((dynamic)browser.Document).body.innerText;
            if (!LoginManager.ParseLoginData(loginData))
            {
                // Rejected data sends the browser back to the login page.
                browser.Navigate(new Uri(Config.loginUri));
                return;
            }

            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(40) };
            panel.Children.Add(progressBar);
            panel.Children.Add(progressText);
            Content = panel;

            // Both callbacks go through Dispatcher.BeginInvoke, so the controls are changed on the
            // window's thread whichever thread FileManager calls from. A negative percent is shown
            // as a full bar: -1 gives 100.
            FileManager.SetCallback(
                (percent, text) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBar.Value = percent < 0 ? 100 : percent;
                    progressText.Text = text;
                })),
                () => Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The game is started before Close, because closing the main window ends App's
                    // Run.
                    FileManager.StartGame(LoginManager.GameStartArgs);
                    Close();
                })));
            FileManager.CheckFile();
        }
    }
}

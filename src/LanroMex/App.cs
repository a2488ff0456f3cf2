/*
 * Runs MainWindow as the application's main window on an STA thread.
 */
using System;
using System.Windows;

namespace LanroMex
{
    internal class App : Application
    {
        [STAThread]
        internal static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}

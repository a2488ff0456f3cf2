// Stand-in for WPF's PresentationFramework, for the tests under Mono, which has none:
// only the MessageBox.Show that FileManager calls, writing the text to the console.
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

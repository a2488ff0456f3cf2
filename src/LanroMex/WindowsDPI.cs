/*
 * Reads the horizontal logical DPI by getting a device context for the entire screen, querying it,
 * then releasing it.
 */
using System;

namespace LanroMex
{
    static class WindowsDPI
    {
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int DESKTOPVERTRES = 117;
        private const int DESKTOPHORZRES = 118;

        public static int DpiX
        {
            get
            {
                // IntPtr.Zero requests the whole screen's context, and the release passes the same
                // zero window handle.
                IntPtr ptr = Win32API.GetDC(IntPtr.Zero);
                int returnValue = Win32API.GetDeviceCaps(ptr, LOGPIXELSX);
                Win32API.ReleaseDC(IntPtr.Zero, ptr);
                return returnValue;
            }
        }
    }
}

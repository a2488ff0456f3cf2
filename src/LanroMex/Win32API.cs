/*
 * Declares the user32 and gdi32 calls used to get a screen device context, query one of its
 * capabilities and release it.
 */
using System;
using System.Runtime.InteropServices;

namespace LanroMex
{
    static class Win32API
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}

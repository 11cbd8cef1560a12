using System;
using System.Runtime.InteropServices;

namespace MystifyScreensaver
{
    /// <summary>
    /// The user32 calls that place the preview and full-screen windows. The constants carry their
    /// Win32 values and go straight to the native calls.
    /// </summary>
    internal static class NativeMethods
    {
        public const uint WsChild = 0x40000000;
        public const uint WsVisible = 0x10000000;
        public const uint SwpNoZorder = 0x0004;
        public const uint SwpNoActivate = 0x0010;

        // HWND_TOPMOST: SetWindowPos puts the window above all non-topmost windows.
        public static readonly IntPtr HwndTopmost = new IntPtr(-1);

        // RECT: Right and Bottom lie just outside the rectangle, so Right - Left is its width.
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeRectangle
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(IntPtr windowHandle, out NativeRectangle rectangle);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr windowHandle);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(
            IntPtr windowHandle,
            IntPtr insertAfterHandle,
            int x,
            int y,
            int width,
            int height,
            uint flags);
    }
}

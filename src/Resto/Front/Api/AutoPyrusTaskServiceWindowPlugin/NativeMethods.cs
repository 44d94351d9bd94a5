/*
 * Declares the native calls and structs used by MouseHook and the card, plus three helpers.
 * GetWindowState fills a WINDOWPLACEMENT and maps its show command to a WPF WindowState;
 * WindowStateMonitor polls it from a timer thread, so it may run off the UI thread.
 * IgnoreMouseEvents is an HwndSource hook that acts on one message only. Scale is plain arithmetic
 * with no native call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// user32 calls of the card and its mouse hook, and two helpers built on them.
    /// </summary>
    public static class NativeMethods
    {
        private const int WM_NCHITTEST = 0x0084;
        private const int HTTRANSPARENT = -1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;

        internal delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout follows the native field order; the four normal* ints take the place
        /// of the native RECT of the restored position, so Marshal.SizeOf gives the native size of
        /// 44 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public int normalLeft;
            public int normalTop;
            public int normalRight;
            public int normalBottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// For WH_MOUSE_LL a thread id of 0 makes the hook global, and Windows calls the delegate
        /// on the thread that installed it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        internal static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Minimized, Maximized or Normal from the window's placement; null for a zero handle or a
        /// failed call.
        /// </summary>
        public static WindowState? GetWindowState(IntPtr window)
        {
            if (window == IntPtr.Zero)
                return null;

            // The API expects length to hold the struct size before the call, so it is set in the
            // initializer.
            var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
            if (!GetWindowPlacement(window, ref placement))
                return null;

            // Only showCmd is read: 2 gives Minimized, 3 gives Maximized, and any other value,
            // such as a normal or restored window, gives Normal.
            switch (placement.showCmd)
            {
                case SW_SHOWMINIMIZED:
                    return WindowState.Minimized;
                case SW_SHOWMAXIMIZED:
                    return WindowState.Maximized;
                default:
                    return WindowState.Normal;
            }
        }

        /// <summary>
        /// HwndSource hook that makes the window transparent to hit-testing, so clicks fall through
        /// to the window below it.
        /// </summary>
        public static IntPtr IgnoreMouseEvents(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For every other message handled stays false and zero is returned, so WPF's own
            // processing still runs.
            if (msg != WM_NCHITTEST)
                return IntPtr.Zero;

            // Setting handled makes WPF hand HTTRANSPARENT (-1) back to Windows instead of running
            // its default hit test.
            handled = true;
            return new IntPtr(HTTRANSPARENT);
        }

        public static Rectangle Scale(Rectangle rectangle, double xRatio, double yRatio)
        {
            // Each value is scaled on its own and rounded with Math.Round's default to-even rule
            // before the cast: 170 × 1.875 = 318.75 gives 319, while an exact 2.5 would give 2.
            return new Rectangle(
                (int)Math.Round(rectangle.X * xRatio),
                (int)Math.Round(rectangle.Y * yRatio),
                (int)Math.Round(rectangle.Width * xRatio),
                (int)Math.Round(rectangle.Height * yRatio));
        }
    }
}

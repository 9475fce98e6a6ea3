// Stands in for the maker's ControlLibrary: the user32 calls and message values that the program uses.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    public static class Win32API
    {
        public const int WM_SIZE = 0x0005;
        public const int WM_SYSCOMMAND = 0x0112;

        public const int SC_SIZE = 0xF000;
        public const int SC_MOVE = 0xF010;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_RESTORE = 0xF120;

        public const int SIZE_RESTORED = 0;
        public const int SIZE_MINIMIZED = 1;
        public const int SIZE_MAXIMIZED = 2;

        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int HTCAPTION = 2;
        private const int SC_MOUSEMENU = 0xF090;
        private const int SW_SHOWNORMAL = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public NativeMethods.RECT rcNormalPosition;
        }

        [DllImport("user32.dll")]
        public static extern bool SetProcessDpiAwarenessContext(IntPtr value);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hwnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hwnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect(ref NativeMethods.RECT rect, int flags);

        /// <summary>
        /// The restore bounds in pixels and whether the window is maximised: "left,top,right,bottom,1".
        /// </summary>
        public static string GetWindowPosition(Window window)
        {
            var wp = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            GetWindowPlacement(new WindowInteropHelper(window).Handle, ref wp);

            var r = wp.rcNormalPosition;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                r.Left, r.Top, r.Right, r.Bottom, WindowState.Maximized == window.WindowState ? 1 : 0);
        }

        /// <summary>
        /// Applies a text of GetWindowPosition; false for an empty or unreadable text, or for bounds
        /// that lie on no monitor.
        /// </summary>
        public static bool SetWindowPosition(string text, Window window)
        {
            var parts = (text ?? string.Empty).Split(',');
            var v = new int[5];

            if (v.Length != parts.Length) return false;
            for (int i = 0; i < v.Length; i++)
            {
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i])) return false;
            }

            if (v[2] <= v[0] || v[3] <= v[1]) return false;

            var wp = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>(), showCmd = SW_SHOWNORMAL };
            wp.rcNormalPosition = new NativeMethods.RECT { Left = v[0], Top = v[1], Right = v[2], Bottom = v[3] };
            if (IntPtr.Zero == MonitorFromRect(ref wp.rcNormalPosition, NativeMethods.MONITOR_DEFAULTTONULL)) return false;

            if (!SetWindowPlacement(new WindowInteropHelper(window).Handle, ref wp)) return false;
            if (1 == v[4]) window.WindowState = WindowState.Maximized;

            return true;
        }

        /// <summary>
        /// Where Windows would open its own system menu by mouse (a right-click on the caption, a
        /// click on the icon), calls show instead and marks the message handled.
        /// </summary>
        public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
        {
            if ((WM_NCRBUTTONUP == msg && HTCAPTION == wParam.ToInt64()) ||
                (WM_SYSCOMMAND == msg && SC_MOUSEMENU == (wParam.ToInt64() & 0xFFF0)))
            {
                show();
                handled = true;
            }
        }
    }
}

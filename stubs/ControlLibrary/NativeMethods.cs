// Stands in for the maker's ControlLibrary: the monitor calls of user32 that ScreenCapture and Libs share.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ControlLibrary
{
    internal static class NativeMethods
    {
        public const int MONITOR_DEFAULTTONULL = 0;
        public const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;

            // MONITORINFOF_PRIMARY
            public bool IsPrimary => (dwFlags & 1) != 0;
        }

        private delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, ref RECT rect, IntPtr data);

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr clip, MonitorEnumProc proc, IntPtr data);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFOEX info);

        /// <summary>
        /// Every monitor of the desktop.
        /// </summary>
        public static List<MONITORINFOEX> Monitors()
        {
            var list = new List<MONITORINFOEX>();

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr monitor, IntPtr hdc, ref RECT rect, IntPtr data) =>
            {
                if (Info(monitor, out var info)) list.Add(info);
                return true;
            }, IntPtr.Zero);

            return list;
        }

        /// <summary>
        /// The monitor that holds the window; flags says what to give when none does.
        /// </summary>
        public static bool MonitorOf(IntPtr hwnd, int flags, out MONITORINFOEX info)
        {
            return Info(MonitorFromWindow(hwnd, flags), out info);
        }

        private static bool Info(IntPtr monitor, out MONITORINFOEX info)
        {
            info = new MONITORINFOEX { cbSize = Marshal.SizeOf<MONITORINFOEX>() };

            return IntPtr.Zero != monitor && GetMonitorInfo(monitor, ref info);
        }
    }
}

// Stands in for the maker's ControlLibrary: value checks for the settings file and the screen metrics.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    public static class Libs
    {
        private const int SM_CXSIZEFRAME = 32;
        private const int SM_CYSIZEFRAME = 33;
        private const int SM_CYCAPTION = 4;
        private const int SM_CXPADDEDBORDER = 92;

        [DllImport("user32.dll")]
        private static extern int GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// The colour of a "#AARRGGBB" text (or a colour name); value where the text is empty or
        /// doesn't parse.
        /// </summary>
        public static Color CheckValue(string text, Color value)
        {
            if (string.IsNullOrEmpty(text)) return value;
            try
            {
                return (Color)ColorConverter.ConvertFromString(text);
            }
            catch
            {
                return value;
            }
        }

        public static int CheckValue(string text, int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : value;
        }

        public static string CheckValue(string text, string value)
        {
            return string.IsNullOrEmpty(text) ? value : text;
        }

        public static DpiScale GetDpi(IntPtr hwnd)
        {
            var scale = GetDpiForWindow(hwnd) / 96.0;
            return new DpiScale(scale, scale);
        }

        /// <summary>
        /// The pixel bounds of the monitor that holds the window (the nearest one when it is on none).
        /// </summary>
        public static Rect GetScreen(IntPtr hwnd)
        {
            NativeMethods.MonitorOf(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST, out var info);

            var r = info.rcMonitor;
            return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }

        /// <summary>
        /// kind 0: the caption alone (cx 0, cy its height); any other kind: the sizing frame and the
        /// caption (cx the frame's width, cy the frame's height plus the caption's).
        /// </summary>
        public static void BorderSize(out int cx, out int cy, int kind)
        {
            var padded = GetSystemMetrics(SM_CXPADDEDBORDER);

            cx = 0 == kind ? 0 : GetSystemMetrics(SM_CXSIZEFRAME) + padded;
            cy = GetSystemMetrics(SM_CYCAPTION) + (0 == kind ? 0 : GetSystemMetrics(SM_CYSIZEFRAME) + padded);
        }
    }
}

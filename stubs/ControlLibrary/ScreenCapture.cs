// Stands in for the maker's ControlLibrary: captures the monitors into PNG files in a folder.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ControlLibrary
{
    /// <summary>
    /// Keeps one PNG per monitor in the folder, named after the monitor's device (DISPLAY1.png).
    /// </summary>
    public class ScreenCapture
    {
        private readonly string _folder;

        public ScreenCapture(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Captures every monitor, or only the primary one when primaryOnly is true.
        /// </summary>
        public void CaptureAll(bool primaryOnly)
        {
            foreach (var info in NativeMethods.Monitors())
            {
                if (!primaryOnly || info.IsPrimary) Capture(info);
            }
        }

        /// <summary>
        /// Gives the PNG of the monitor that holds the window, capturing that monitor first when
        /// capture is true; false when the window is on no monitor or its monitor has no PNG.
        /// </summary>
        public bool Search(IntPtr hwnd, out string file, bool capture)
        {
            file = null;

            if (!NativeMethods.MonitorOf(hwnd, NativeMethods.MONITOR_DEFAULTTONULL, out var info)) return false;

            if (capture) Capture(info);

            file = FileOf(info);
            return File.Exists(file);
        }

        private string FileOf(NativeMethods.MONITORINFOEX info)
        {
            // "\\.\DISPLAY1" gives DISPLAY1.png
            return Path.Combine(_folder, info.szDevice.Trim('\\', '.') + ".png");
        }

        private void Capture(NativeMethods.MONITORINFOEX info)
        {
            var r = info.rcMonitor;

            using (var bmp = new Bitmap(r.Right - r.Left, r.Bottom - r.Top, PixelFormat.Format24bppRgb))
            {
                using (var gr = Graphics.FromImage(bmp))
                {
                    gr.CopyFromScreen(r.Left, r.Top, 0, 0, bmp.Size);
                }
                bmp.Save(FileOf(info), ImageFormat.Png);
            }
        }
    }
}

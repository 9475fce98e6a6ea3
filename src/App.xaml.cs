/*
 * Starts the application and holds the state and layout math that the emblem pieces share. At
 * startup it parses the command line, sets the resource culture, hooks the color theme, captures
 * the screen and builds the jump list, and only then opens the main window. At exit it frees the
 * theme hook. The static helpers map a fixed 1440×1380 design space into the current `_Area`, so
 * `_Area` has to be set and `Calculation` run before `Position` or `PieceSize` give scaled
 * results.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace Emblem
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Application identifier handed to the jump-list creation in `OnStartup`.
        /// </summary>
        private const String _strAppID = "MelvoLia.Emblem2020.v1";

        private const int _EmblemW = 1440;
        private const int _EmblemH = 1380;

        private const int _Piece = 160;

        private const int _offX = 70;   // 左端に余白を加える
        private const int _offY = 120;  // 上端に余白を加える

        /// <summary>
        /// Only `Calculation` writes `_Scale` and `_Offset`, so until it runs they stay 1 and (0,0)
        /// and `Position` returns its input unchanged. Example: an area of 1920×1080 gives a scale
        /// of 1080/1380 ≈ 0.7826 and an offset of ((1920−1440·0.7826−70)/2,
        /// (1080−1380·0.7826−120)/2) ≈ (361.5, −60).
        /// </summary>
        public static double _Scale { get; private set; } = 1d;
        public static Point _Offset { get; private set; } = new Point(0, 0);

        public static string WorkPath { get; private set; } = String.Empty;
        public static ControlLibrary.ScreenCapture ScreenImage { get; private set; }

        public static int _SeenNo = 0;  // 選択キー
        public static int _Endkey = 45;  // 終了キー
        public static int _Easing = 0;  // イージングバックファンクション
        public static bool _Paint = false;  // 塗りつぶし

        /// <summary>
        /// With the default 0×0 area, `Calculation` yields a scale of 0 and `Center` yields (−80,
        /// −80).
        /// </summary>
        public static Size _Area = new Size(0, 0);
        public static string argFile = string.Empty;

        protected override void OnStartup(StartupEventArgs e)
        {
            ControlLibrary.Win32API.SetProcessDpiAwarenessContext(-4);
            base.OnStartup(e);

            // 作業フォルダ
            WorkPath = ControlLibrary.AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), "");
            // 取り込み処理
            ScreenImage = new ControlLibrary.ScreenCapture(WorkPath);

            String str = String.Empty;
            String file = String.Empty;
            Boolean doc = false;

            // コマンドライン引数をチェックする
            foreach (String arg in e.Args)
            {
                // Switches match in any letter case. After `/doc`, the next argument that is not
                // one of the three switches becomes the file. A later `/ja`, `/en` or file
                // overrides an earlier one, so "/DOC /en a.xml" gives en-US and a.xml.
                switch (arg.ToLower())
                {
                    case "/doc": doc = true; continue;
                    case "/ja": str = "ja-JP"; continue;
                    case "/en": str = "en-US"; continue;
                }
                if (doc)
                {
                    file = arg;
                    doc = false;
                }
            }

            Emblem.Properties.Resources.Culture = ControlLibrary.Lang.SetCultureInfo(str);
            // テーマ
            ControlLibrary.ColorTheme.DllHook(false, true);
            // 最前面でキャプチャ
            ScreenImage.CaptureAll(false);

            // タスクバーのジャンプリストを更新
            ControlLibrary.JumpAPI.CreateJumpList(_strAppID);

            // This is assigned before `MainWindow` is constructed, so the file is already in place
            // while the window initializes.
            argFile = file;

            var window = new MainWindow();
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Undoes the `DllHook` call made in `OnStartup`.
            ControlLibrary.ColorTheme.DllFree();

            base.OnExit(e);
        }

        public static Boolean GetScreen(IntPtr hwnd, out string strfile)
        {
            // Depends on `OnStartup` having created `ScreenImage`; before that it is null.
            return ScreenImage.Search(hwnd, out strfile, false);
        }

        public static Point Position(Point pos)
        {
            // Maps a design-space point into the area. For example, (100, 0) at scale 0.7826 and
            // offset (361.5, −60) gives about (439.8, −60).
            return new Point(pos.X * _Scale + _Offset.X,
                             pos.Y * _Scale + _Offset.Y);
        }
        public static int PieceSize()
        {
            // The cast truncates: 160 × 0.7826 = 125.2 becomes 125.
            return (int)(_Piece * _Scale);
        }
        public static Point Center()
        {
            // Uses the unscaled 160 piece size, so 1920×1080 gives (880, 460) whatever the scale.
            return new Point(
                0.5 * (_Area.Width - _Piece),
                0.5 * (_Area.Height - _Piece));
        }

        /// <summary>
        /// _Scale _Offset 用のサイズ計算
        /// </summary>
        public static void Calculation()
        {
            // 縮小率
            _Scale = Math.Min(_Area.Width, _Area.Height) / Math.Min(_EmblemW, _EmblemH);

            // オフセット( X Y ) 
            _Offset = new Point(
                (_Area.Width - _EmblemW * _Scale - _offX) / 2, 
                (_Area.Height - _EmblemH * _Scale - _offY) / 2);
        }
        /// <summary>
        /// Rewrites the shared `VerInfo` fields on every call, then passes `hwnd` to the dialog.
        /// </summary>
        public static void AboutDlg(IntPtr hwnd)
        {
            // バージョン情報を作成
            VerInfo.Title = $"{Emblem.Properties.Resources.AppName} Version {VerInfo.VersionStr}";
            VerInfo.VectorUrl = @"https://downloads.example/soft/emblem.html";
            VerInfo.Copyright = @"Copyright 2016-2026.";

            VerInfo.IconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Emblem.ico"));

            var dlg = new ControlLibrary.AboutDialog(VerInfo);

            dlg.Show3(hwnd, null);
        }

        /// <summary>
        /// Built once from the executing assembly and reused by every call to `AboutDlg`.
        /// </summary>
        public static ControlLibrary.VersionInfo VerInfo { get; private set; } = new ControlLibrary.VersionInfo(Assembly.GetExecutingAssembly());
    }
}

/*
 * Shows 45 emblem pieces on a WPF canvas, moves them between random, Olympic, Paralympic, grouped
 * and sorted layouts, and saves or restores their state as XML. The constructor loads settings and
 * wires window events. Loaded creates one piece per _Olympics entry, and when the last piece
 * reports loaded, LoadToFile reads the saved layout back. Keys and buttons call the AnimateN
 * methods, which set App._Endkey and start each piece's animation; em_EventComplete then walks
 * App._SeenNo through a fixed sequence when a run starts at 0. Background colour, screen-image
 * transparency and the window hook share the Transparency and _Maximized flags, and _EnableChange
 * mutes combo-box reactions while a file loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using ControlLibrary;

using MessageBox = System.Windows.MessageBox;
using Bitmap = System.Drawing.Bitmap;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Emblem {
    public partial class MainWindow :Window {
        /// <summary>
        /// Key of the last _Olympics entry, so it is also the last piece added to the canvas;
        /// em_EventLoaded waits for this key, and most animations store it in App._Endkey.
        /// </summary>
        const Int32 _EndKey = 45;
        /// <summary>
        /// Sent once a window move or resize ends; WndProc uses it to rebuild the transparent
        /// background at the new spot.
        /// </summary>
        const Int32 WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// Default file name, combined with App.WorkPath whenever SaveToFile or LoadToFile gets an
        /// empty name.
        /// </summary>
        const String _EmblemFile = "Emblem.xml";
        /// <summary>
        /// Written as the Match element on save; LoadToFile rejects any file whose Match text
        /// differs from this exact string.
        /// </summary>
        const String _MatchKey = "20160510";

        /// <summary>
        /// Set by Animate6 to whether the frame colour is anything but Transparent; button6_Click
        /// reads it to toggle the frame on or off.
        /// </summary>
        bool _FrameVisible = false;
        /// <summary>
        /// Stays false until the first LoadToFile finishes, and is false again during each load, so
        /// the two combo-box handlers ignore selection changes made by code then.
        /// </summary>
        bool _EnableChange = false;

        /// <summary>
        /// Read by GetBackground to choose between the windowed and maximized viewbox; set on
        /// SourceInitialized, in SetBackColor and from WM_SIZE.
        /// </summary>
        bool _Maximized = false;

        ColorTheme _Theme = new ColorTheme();
        /// <summary>
        /// True when the background colour is Colors.Transparent; WndProc does its size handling
        /// only while this is set, and SetTransparent clears it when no screen image can be built.
        /// </summary>
        Boolean Transparency;

        /// <summary>
        /// Background colour, loaded from the BackColor setting in Loaded and replaced when a
        /// colour is picked in the BackChange action mode.
        /// </summary>
        public Color clrBack { get; private set; } = Colors.White;
        public Color clrFace { get; private set; } = Colors.Black;

        /// <summary>
        /// Combo-box source, filled in the constructor with every named colour in Colors; colours
        /// not in it are added later as unnamed entries.
        /// </summary>
        List<ColorData> vBackList = new List<ColorData>();

        /// <summary>
        /// Built anew on each access from the window's HWND, so it is only valid once the native
        /// window exists, from SourceInitialized onward.
        /// </summary>
        nint Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;

        /// <summary>
        /// Context menu taken from the window resources under the key "systemMenu"; null when that
        /// resource is missing or not a ContextMenu, which ShowContextMenu checks for.
        /// </summary>
        private System.Windows.Controls.ContextMenu SystemMenu => Resources["systemMenu"] as System.Windows.Controls.ContextMenu;

        /// <summary>
        /// Comparison for List.Sort ordering by X first, then by Y as a tie-break; two equal points
        /// give 0. For example, (10, 5) comes before (10, 7), and both come before (11, 0).
        /// </summary>
        public static Int32 CompareByXPosition( FrameData s1, FrameData s2 ) {
            if( s1.pt.X < s2.pt.X ) {
                return -1;
            }
            if( s1.pt.X > s2.pt.X ) {
                return 1;
            }
            if( s1.pt.Y < s2.pt.Y ) {
                return -1;
            }
            if( s1.pt.Y > s2.pt.Y ) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same as CompareByXPosition with the axes swapped: Y decides, and X only breaks ties.
        /// </summary>
        public static Int32 CompareByYPosition( FrameData s1, FrameData s2 ) {
            if( s1.pt.Y < s2.pt.Y ) {
                return -1;
            }
            if( s1.pt.Y > s2.pt.Y ) {
                return 1;
            }
            if( s1.pt.X < s2.pt.X ) {
                return -1;
            }
            if( s1.pt.X > s2.pt.X ) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Orders by angle alone, so pieces with equal angles compare as 0 and their relative order
        /// after sorting is not fixed.
        /// </summary>
        public static Int32 CompareByAngle( FrameData s1, FrameData s2 ) {
            if( s1.angle < s2.angle ) {
                return -1;
            }
            if( s1.angle > s2.angle ) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Orders by the RectType value, using the enum's underlying numeric order.
        /// </summary>
        public static Int32 CompareByType( FrameData s1, FrameData s2 ) {
            if( s1.type < s2.type ) {
                return -1;
            }
            if( s1.type > s2.type ) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Device pixels per device-independent unit for the window's monitor, read in Loaded from
        /// TransformToDevice.M11; it stays 1.0 if no presentation source exists then. At 144 DPI it
        /// becomes 1.5.
        /// </summary>
        public Double SystemDpi {
            get;
            private set;
        } = 1.0;

        /// <summary>
        /// Sets up settings, the colour list and window-life events. Position restore waits for
        /// SourceInitialized because it needs the native handle.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
       
            Loaded += MainWindow_Loaded;
            KeyDown += MainWindow_KeyDown;

            Title = Properties.Resources.AppName;
            // Settings are loaded here, before Loaded reads BackColor and PaintColor_Loaded reads
            // PaintColor.
            Properties.Settings.Default.LoadSetting();

            // Reflection over the public static properties of Colors, so the list holds every
            // predefined colour by name, Transparent among them, in the order reflection returns
            // them.
            foreach( var item in typeof( Colors ).GetProperties() ) {
                vBackList.Add( new ColorData( (Color)item.GetValue( null, null ), item.Name ) );
            }

            // SystemEvents is static and holds its handlers, so Closing removes this one again;
            // the new delegate there matches because delegates compare by target and method.
            SystemEvents.SessionEnding += new SessionEndingEventHandler( SystemEvents_SessionEnding );

            SourceInitialized += ( s, e ) => {
                // A false return from the position restore means no usable stored position, and
                // the window then opens maximized.
                if( !Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this ) ) {
                    WindowState = WindowState.Maximized;
                }
                // Records the starting state so the first SetBackColor and GetBackground use the
                // right viewbox.
                _Maximized = WindowState.Maximized == WindowState;
            };
            // On close, saves the window placement and settings, then writes the layout to the
            // default Emblem.xml. SessionEnding does the same when the user logs off.
            Closing += ( s, ex ) => {
                SystemEvents.SessionEnding -= new SessionEndingEventHandler( SystemEvents_SessionEnding );
                Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition( this );
                Properties.Settings.Default.SaveSetting();

                // Calls SaveToFile with no name, which saves to the default file and also resets
                // App.argFile to empty.
                SaveToFile();
            };
        }

        /// <summary>
        /// Olympic layout: 45 pieces keyed 1 to 45 in ascending key order, each with a design-space
        /// point, a rotation and a size type (18 S, 18 M, 9 L). Loaded creates the canvas children
        /// in this order, and App.Position maps pt onto the canvas.
        /// </summary>
        private FrameData[] _Olympics = new FrameData[] {
            new FrameData() { key =  1, pt = new Point( 10.406 , 699.9482  ), angle = 0.0, type = RectType.S },
            new FrameData() { key =  2, pt = new Point( 89.3975, 678.7824  ), angle = - 30.0, type = RectType.S },
            new FrameData() { key =  3, pt = new Point( 89.3975, 836.7654  ), angle = 30.0, type = RectType.M },
            new FrameData() { key =  4, pt = new Point( 89.3975, 994.7484  ), angle = - 30.0, type = RectType.S },
            new FrameData() { key =  5, pt = new Point( 110.5632, 484.1394 ), angle = - 30.0, type = RectType.L },
            new FrameData() { key =  6, pt = new Point( 147.2233, 620.9567 ), angle = - 60.0, type = RectType.S },
            new FrameData() { key =  7, pt = new Point( 189.5547, 347.3221 ), angle = - 60.0, type = RectType.M },
            new FrameData() { key =  8, pt = new Point( 226.2148, 757.7739 ), angle = 0.0, type = RectType.M },
            new FrameData() { key =  9, pt = new Point( 226.2148, 915.7569 ), angle = - 30.0, type = RectType.L },
            new FrameData() { key = 10, pt = new Point( 226.2148, 1073.7399), angle = 0.0, type = RectType.M },
            new FrameData() { key = 11, pt = new Point( 247.3805, 563.1309 ), angle = 30.0, type = RectType.M },
            new FrameData() { key = 12, pt = new Point( 305.2063, 189.3391 ), angle = 60.0, type = RectType.S },
            new FrameData() { key = 13, pt = new Point( 305.2063, 1210.5572), angle = - 60.0, type = RectType.S },
            new FrameData() { key = 14, pt = new Point( 326.372 , 426.3136 ), angle = 0.0, type = RectType.L },
            new FrameData() { key = 15, pt = new Point( 326.372 , 268.3306 ), angle = 90.0, type = RectType.S },
            new FrameData() { key = 16, pt = new Point( 363.0321, 994.7484 ), angle = 30.0, type = RectType.M },
            new FrameData() { key = 17, pt = new Point( 363.0321, 1152.7314), angle = - 30.0, type = RectType.S },
            new FrameData() { key = 18, pt = new Point( 463.1893, 189.3391 ), angle = - 60.0, type = RectType.M },
            new FrameData() { key = 19, pt = new Point( 463.1893, 347.3221 ), angle = - 30.0, type = RectType.M },
            new FrameData() { key = 20, pt = new Point( 499.8494, 1073.7399), angle = - 30.0, type = RectType.L },
            new FrameData() { key = 21, pt = new Point( 499.8494, 1231.7229), angle = 0.0, type = RectType.M },
            new FrameData() { key = 22, pt = new Point( 600.0066, 110.3476 ), angle = 90.0, type = RectType.S },
            new FrameData() { key = 23, pt = new Point( 600.0066, 268.3306 ), angle = 0.0, type = RectType.L },
            new FrameData() { key = 24, pt = new Point( 657.8324, 1073.7399), angle = 90.0, type = RectType.M },
            new FrameData() { key = 25, pt = new Point( 657.8324, 1231.7229), angle = 30.0, type = RectType.L },
            new FrameData() { key = 26, pt = new Point( 736.8239, 189.3391 ), angle = - 30.0, type = RectType.M },
            new FrameData() { key = 27, pt = new Point( 736.8239, 347.3221 ), angle = - 60.0, type = RectType.M },
            new FrameData() { key = 28, pt = new Point( 757.9896, 1131.5657), angle = 0.0, type = RectType.S },
            new FrameData() { key = 29, pt = new Point( 836.9811, 994.7484 ), angle = 60.0, type = RectType.M },
            new FrameData() { key = 30, pt = new Point( 836.9811, 1152.7314), angle = 30.0, type = RectType.S },
            new FrameData() { key = 31, pt = new Point( 873.6412, 268.3306 ), angle = 90.0, type = RectType.S },
            new FrameData() { key = 32, pt = new Point( 894.8069, 189.3391 ), angle = - 60.0, type = RectType.S },
            new FrameData() { key = 33, pt = new Point( 894.8069, 347.3221 ), angle = 60.0, type = RectType.S },
            new FrameData() { key = 34, pt = new Point( 894.8069, 462.9737 ), angle = - 30.0, type = RectType.M },
            new FrameData() { key = 35, pt = new Point( 894.8069, 1210.5572), angle = 60.0, type = RectType.S },
            new FrameData() { key = 36, pt = new Point( 973.7984, 599.7909 ), angle = 30.0, type = RectType.L },
            new FrameData() { key = 37, pt = new Point( 973.7984, 757.7739 ), angle = 90.0, type = RectType.M },
            new FrameData() { key = 38, pt = new Point( 973.7984, 915.7569 ), angle = 30.0, type = RectType.L },
            new FrameData() { key = 39, pt = new Point( 973.7984, 1073.7399), angle = 90.0, type = RectType.M },
            new FrameData() { key = 40, pt = new Point( 1031.6242, 383.9822), angle = 0.0, type = RectType.L },
            new FrameData() { key = 41, pt = new Point( 1110.6157, 520.7994), angle = 60.0, type = RectType.M },
            new FrameData() { key = 42, pt = new Point( 1110.6157, 679.5091), angle = 30.0, type = RectType.S },
            new FrameData() { key = 43, pt = new Point( 1110.6157, 838.3721), angle = 60.0, type = RectType.M },
            new FrameData() { key = 44, pt = new Point( 1110.6157, 994.7484), angle = 30.0, type = RectType.S },
            new FrameData() { key = 45, pt = new Point( 1189.6072, 699.9482), angle = 0.0, type = RectType.S },
        };

        /// <summary>
        /// Paralympic layout for 31 of the 45 keys. Type and angle repeat those of the same key in
        /// _Olympics; Animate2 reads only pt, and Animate5 reads only key.
        /// </summary>
        private FrameData[] _Paralympics = new FrameData[] {
            new FrameData() { key =  2, pt = new Point( 1110.6156, 405.1479), angle =  - 30.0, type = RectType.S },
            new FrameData() { key =  5, pt = new Point(  384.1978, 958.0884), angle =  - 30.0, type = RectType.L },
            new FrameData() { key =  6, pt = new Point(  463.1893,1252.8887), angle =  - 60.0, type = RectType.S },
            new FrameData() { key =  7, pt = new Point(  305.2063, 778.9397), angle =  - 60.0, type = RectType.M },
            new FrameData() { key =  8, pt = new Point(  973.7983, 326.1564), angle =    0.0, type = RectType.M },
            new FrameData() { key = 11, pt = new Point( 1110.6156, 563.1309), angle =   30.0, type = RectType.M },
            new FrameData() { key = 14, pt = new Point(  168.389 , 699.9482), angle =    0.0, type = RectType.L },
            new FrameData() { key = 15, pt = new Point(  442.0236, 699.9482), angle =   90.0, type = RectType.S },
            new FrameData() { key = 16, pt = new Point(  521.0151,1037.0799), angle =   30.0, type = RectType.M },
            new FrameData() { key = 17, pt = new Point(  521.0151,1195.0629), angle =  - 30.0, type = RectType.S },
            new FrameData() { key = 18, pt = new Point(  463.1893, 821.2711), angle =  - 60.0, type = RectType.M },
            new FrameData() { key = 19, pt = new Point(  305.2063, 620.9567), angle =  - 30.0, type = RectType.M },
            new FrameData() { key = 20, pt = new Point(  973.7983, 484.1394), angle =  - 30.0, type = RectType.L },
            new FrameData() { key = 21, pt = new Point(  384.1978,1116.0714), angle =    0.0, type = RectType.M },
            new FrameData() { key = 22, pt = new Point(  600.0066, 742.2796), angle =   90.0, type = RectType.S },
            new FrameData() { key = 23, pt = new Point(  600.0066, 900.2626), angle =    0.0, type = RectType.L },
            new FrameData() { key = 24, pt = new Point(  815.8153,1116.0714), angle =   90.0, type = RectType.M },
            new FrameData() { key = 25, pt = new Point(  815.8153, 958.0884), angle =   30.0, type = RectType.L },
            new FrameData() { key = 26, pt = new Point(  736.8238, 821.2711), angle =  - 30.0, type = RectType.M },
            new FrameData() { key = 27, pt = new Point(  894.8068, 620.9567), angle =  - 60.0, type = RectType.M },
            new FrameData() { key = 28, pt = new Point(  600.0066,1173.8972), angle =    0.0, type = RectType.S },
            new FrameData() { key = 29, pt = new Point(  678.9981,1037.0799), angle =   60.0, type = RectType.M },
            new FrameData() { key = 30, pt = new Point(  678.9981,1195.0629), angle =   30.0, type = RectType.S },
            new FrameData() { key = 31, pt = new Point(  757.9895, 699.9482), angle =   90.0, type = RectType.S },
            new FrameData() { key = 33, pt = new Point(  736.8238,1252.8887), angle =   60.0, type = RectType.S },
            new FrameData() { key = 34, pt = new Point(  894.8068, 778.9397), angle =  - 30.0, type = RectType.M },
            new FrameData() { key = 36, pt = new Point(  226.2148, 484.1394), angle =   30.0, type = RectType.L },
            new FrameData() { key = 37, pt = new Point(  226.2148, 326.1564), angle =   90.0, type = RectType.M },
            new FrameData() { key = 40, pt = new Point( 1031.6241, 699.9482), angle =    0.0, type = RectType.L },
            new FrameData() { key = 41, pt = new Point(   89.3975, 563.1309), angle =   60.0, type = RectType.M },
            new FrameData() { key = 42, pt = new Point(   89.3975, 405.1479), angle =   30.0, type = RectType.S },
        };

        /// <summary>
        /// Splits keys 1 to 45 into three groups of 15 each, used by Animate3 and Animate4. The
        /// highest key in groups 1, 2 and 3 is 19, 41 and 45, which those methods use as
        /// App._Endkey.
        /// </summary>
        private FrameGroup[] _Groups = new FrameGroup[] {
            new FrameGroup() { key =  1, no = 1 },
            new FrameGroup() { key =  2, no = 1 },
            new FrameGroup() { key =  3, no = 1 },
            new FrameGroup() { key =  4, no = 1 },
            new FrameGroup() { key =  5, no = 1 },
            new FrameGroup() { key =  6, no = 1 },
            new FrameGroup() { key =  7, no = 1 },
            new FrameGroup() { key =  8, no = 1 },
            new FrameGroup() { key =  9, no = 1 },
            new FrameGroup() { key = 10, no = 1 },
            new FrameGroup() { key = 11, no = 1 },
            new FrameGroup() { key = 12, no = 2 },
            new FrameGroup() { key = 13, no = 1 },
            new FrameGroup() { key = 14, no = 1 },
            new FrameGroup() { key = 15, no = 2 },
            new FrameGroup() { key = 16, no = 3 },
            new FrameGroup() { key = 17, no = 1 },
            new FrameGroup() { key = 18, no = 2 },
            new FrameGroup() { key = 19, no = 1 },
            new FrameGroup() { key = 20, no = 3 },
            new FrameGroup() { key = 21, no = 3 },
            new FrameGroup() { key = 22, no = 2 },
            new FrameGroup() { key = 23, no = 2 },
            new FrameGroup() { key = 24, no = 3 },
            new FrameGroup() { key = 25, no = 3 },
            new FrameGroup() { key = 26, no = 2 },
            new FrameGroup() { key = 27, no = 2 },
            new FrameGroup() { key = 28, no = 3 },
            new FrameGroup() { key = 29, no = 3 },
            new FrameGroup() { key = 30, no = 3 },
            new FrameGroup() { key = 31, no = 2 },
            new FrameGroup() { key = 32, no = 2 },
            new FrameGroup() { key = 33, no = 2 },
            new FrameGroup() { key = 34, no = 2 },
            new FrameGroup() { key = 35, no = 3 },
            new FrameGroup() { key = 36, no = 2 },
            new FrameGroup() { key = 37, no = 2 },
            new FrameGroup() { key = 38, no = 3 },
            new FrameGroup() { key = 39, no = 3 },
            new FrameGroup() { key = 40, no = 2 },
            new FrameGroup() { key = 41, no = 2 },
            new FrameGroup() { key = 42, no = 3 },
            new FrameGroup() { key = 43, no = 3 },
            new FrameGroup() { key = 44, no = 3 },
            new FrameGroup() { key = 45, no = 3 },

        };

        /// <summary>
        /// Runs once the layout exists. It reads the DPI, hooks WndProc, sizes the work area,
        /// creates every piece and applies the stored background.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            _Theme.Setup(this, false, true, false);

            PresentationSource source = PresentationSource.FromVisual(this);
            if( source != null && source.CompositionTarget != null ) {
                this.SystemDpi = source.CompositionTarget.TransformToDevice.M11;
            }

            // The hook routes native messages through WndProc, for the system menu, theme changes
            // and WM_SIZE/WM_EXITSIZEMOVE.
            System.Windows.Interop.HwndSource.FromHwnd( Handle ).AddHook( new System.Windows.Interop.HwndSourceHook( WndProc ) );

            // Copies the canvas size into App._Area before App.Calculation, the same order Update
            // and LoadToFile use.
            UpdateArea();

            App.Calculation();

            // Each piece is hooked to the colour, loaded and complete events before SetData, and
            // is added in _Olympics order, so the piece with key 45 is the last child.
            foreach( var data in _Olympics ) {
                Emblem00 em = null;

                // L gets Emblem01, M gets Emblem02 and S gets Emblem03; an entry of any other type
                // would be skipped.
                if( RectType.L == data.type ) {
                    em = new Emblem01();

                } else if( RectType.M == data.type ) {
                    em = new Emblem02();

                } else if( RectType.S == data.type ) {
                    em = new Emblem03();
                }
                if( null != em ) {
                    em.EventColor += new Emblem00.EventColorHandler( em_EventColor );
                    em.EventLoaded += em_EventLoaded;
                    em.EventComplete += em_EventComplete;

                    em.SetData( data );

                    em.SetFaceColor( Colors.White );
                    canvas.Children.Add( em );
                }
            }

            // Uses the stored back colour; Colors.Transparent switches to the screen-image
            // background.
            clrBack = Properties.Settings.Default.BackColor;
            Transparency = ( Colors.Transparent == clrBack );
            SetBackColor();
        }

        /// <summary>
        /// Copies the canvas's actual size into App._Area. Before the first layout pass both values
        /// are 0.
        /// </summary>
        private void UpdateArea() {
            App._Area.Width = canvas.ActualWidth;
            App._Area.Height = canvas.ActualHeight;
        }

        /// <summary>
        /// Only the piece with _EndKey triggers the first file load, so all 45 pieces exist by the
        /// time saved colours and positions are applied to them.
        /// </summary>
        void em_EventLoaded( object sender, EventArgs e ) {
            Emblem00 em = sender as Emblem00;
            if( null != em ) {
                if( _EndKey == em.Data.key ) {
                    bool result = LoadToFile( App.argFile );
                    // With no file argument, App.argFile is empty, the call above has already
                    // loaded the default Emblem.xml, and its result is ignored. With an argument,
                    // a failure shows the message and falls back to the default file.
                    if( 0 < App.argFile.Length ) {
                        if( !result ) {
                            MsgBox.Show( this, Properties.Resources.M_File + App.argFile + "\n" + Properties.Resources.E_Load, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, new Rect() );
                            LoadToFile();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts that reuse the button handlers with a null event argument. Handled
        /// starts true and is reset in the default branch so that unmapped keys keep routing.
        /// </summary>
        void MainWindow_KeyDown( object sender, KeyEventArgs e ) {
            e.Handled = true; 

            switch( e.Key ) {
                case Key.Escape:
                    Application.Current.Shutdown();
                    break;
                case Key.L:
                    button1_Click( this, null );
                    break;
                case Key.A:
                    button2_Click( this, null );
                    break;

                // The top-row digit keys 0, 1, 2 and 3 map to the start sequence, Olympic,
                // Paralympic and frame toggle.
                case Key.D0:
                    button3_Click( this, null );
                    break;
                case Key.D1:
                    button4_Click( this, null );
                    break;
                case Key.D2:
                    button5_Click( this, null );
                    break;
                case Key.D3:
                    button6_Click( this, null );
                    break;

                case Key.X:
                    button7_Click( this, null );
                    break;

                case Key.O:
                    // Any exception from the file dialog or the load is swallowed, so the key has
                    // no effect on error.
                    try {
                        Microsoft.Win32.OpenFileDialog f1 = new Microsoft.Win32.OpenFileDialog {
                            Filter = "Emblem Files ( *.emblem )|*.emblem", Title = Properties.Resources.M_LFile,
                        };
                        // ShowDialog returns a nullable bool; only true passes, so cancel (false)
                        // and null both skip the load.
                        if( false != f1.ShowDialog( this ) ) {
                            if( !LoadToFile( f1.FileName ) ) {
                                MsgBox.Show( this, Properties.Resources.E_Load2, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, new Rect() );
                            }
                        }
                    } catch( Exception ) {
                    }
                    break;

                case Key.S:
                    try {
                        Microsoft.Win32.SaveFileDialog f2 = new Microsoft.Win32.SaveFileDialog {
                            Filter = "Emblem Files ( *.emblem )|*.emblem", Title = Properties.Resources.M_SFile,
                        };
                        if( false != f2.ShowDialog( this ) ) {
                            if( !SaveToFile( f2.FileName ) ) {
                                MsgBox.Show( this, Properties.Resources.E_Save2, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, new Rect() );
                            }
                        }
                    } catch( Exception ) {
                    }
                    break;

                // Writes back to the file given on the command line, or the last file loaded or
                // saved. Nothing happens when App.argFile is empty.
                case Key.W:
                    if( 0 < App.argFile.Length ) {
                        if( !SaveToFile( App.argFile ) ) {
                            MsgBox.Show( this, Properties.Resources.M_File + App.argFile + "\n" + Properties.Resources.E_Save, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, new Rect() );
                        }
                    }
                    break;

                case Key.V:
                    App.AboutDlg( Handle );
                    break;

                default:
                    e.Handled = false;
                    break;
            }
        }

        /// <summary>
        /// Logoff path: saves placement, settings and the default layout file, the same work
        /// Closing does.
        /// </summary>
        private void SystemEvents_SessionEnding( object sender, SessionEndingEventArgs e ) {
            Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition( this );
            Properties.Settings.Default.SaveSetting();

            SaveToFile();
        }

        /// <summary>
        /// Each system-menu item sends the matching WM_SYSCOMMAND to this window, so the native
        /// window manager carries out the restore, move, size, minimize or maximize.
        /// </summary>
        private void Restores_Click( object sender, RoutedEventArgs e ) {
            Win32API.SendMessage( Handle, Win32API.WM_SYSCOMMAND, new IntPtr( Win32API.SC_RESTORE ), IntPtr.Zero );
        }
        private void Move_Click( object sender, RoutedEventArgs e ) {
            Win32API.SendMessage( Handle, Win32API.WM_SYSCOMMAND, new IntPtr( Win32API.SC_MOVE ), IntPtr.Zero );
        }
        private void Size_Click( object sender, RoutedEventArgs e ) {
            Win32API.SendMessage( Handle, Win32API.WM_SYSCOMMAND, new IntPtr( Win32API.SC_SIZE ), IntPtr.Zero );
        }
        private void Minimum_Click( object sender, RoutedEventArgs e ) {
            Win32API.SendMessage( Handle, Win32API.WM_SYSCOMMAND, new IntPtr( Win32API.SC_MINIMIZE ), IntPtr.Zero );
        }
        private void Maximum_Click( object sender, RoutedEventArgs e ) {
            Win32API.SendMessage( Handle, Win32API.WM_SYSCOMMAND, new IntPtr( Win32API.SC_MAXIMIZE ), IntPtr.Zero );
        }
        private void Version_Click( object sender, RoutedEventArgs e ) {
            App.AboutDlg( Handle );
        }
        private void Close_Click( object sender, RoutedEventArgs e ) {
            Close();
        }
        /// <summary>
        /// Popup placement callback that puts the popup at the target's top-left corner (0, 0),
        /// with the vertical axis as primary.
        /// </summary>
        public System.Windows.Controls.Primitives.CustomPopupPlacement[] placePopup( Size popupSize, Size targetSize, Point offset ) {
            var placement = new System.Windows.Controls.Primitives.CustomPopupPlacement( new Point( 0, 0 ), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical );
            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { placement };
        }

        /// <summary>
        /// Opens the resource context menu as the window's system menu. It enables item 0 only when
        /// maximized and items 1, 2 and 4 only when not, leaving item 3 unchanged.
        /// </summary>
        private void ShowContextMenu() {
            if( SystemMenu == null ) {
                return;
            }

            this.SystemMenu.PlacementTarget = this;

            var isMaximized = ( WindowState == WindowState.Maximized );
            ( this.SystemMenu.Items[ 0 ] as MenuItem ).IsEnabled = isMaximized;
            ( this.SystemMenu.Items[ 1 ] as MenuItem ).IsEnabled = !isMaximized;
            ( this.SystemMenu.Items[ 2 ] as MenuItem ).IsEnabled = !isMaximized;
            ( this.SystemMenu.Items[ 4 ] as MenuItem ).IsEnabled = !isMaximized;

            SystemMenu.IsOpen = true;
        }

        /// <summary>
        /// Alt+Space arrives with Key set to System, so the real key is read from SystemKey.
        /// Marking it handled here keeps the KeyDown handlers from also acting on it.
        /// </summary>
        protected override void OnKeyDown( KeyEventArgs e ) {
            if( Keyboard.Modifiers == ModifierKeys.Alt ) {
                if( e.SystemKey == Key.Space ) {
                    ShowContextMenu();
                    e.Handled = true;
                    return;
                }
            }

            base.OnKeyDown( e );
        }

        /// <summary>
        /// Native message hook. System-menu and theme messages are checked first on every call; the
        /// size handling below runs only while Transparency is set, because only the screen-image
        /// background depends on window position.
        /// </summary>
        private IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled ) {
            // Lets Win32API decide whether this message should open the custom system menu; it may
            // set handled.
            Win32API.SystemMenu( () => ShowContextMenu(), msg, wParam, ref handled );

            if( _Theme.CheckTheme( this, msg, lParam, false ) ) {
                handled = true;
            }

            if( !Transparency )
                return IntPtr.Zero;

            // On restore or maximize, the background viewbox is recomputed for the new bounds. On
            // minimize, a screen capture is scheduled instead.
            if( Win32API.WM_SIZE == msg ) {
                switch( wParam.ToInt32() ) {
                    case Win32API.SIZE_RESTORED:
                        _Maximized = false;
                        SetTransparent();
                        break;
                    case Win32API.SIZE_MAXIMIZED:
                        _Maximized = true;
                        SetTransparent();
                        break;
                    case Win32API.SIZE_MINIMIZED:
                        _Maximized = false;
                        Capture();
                        break;
                    default:
                        break;
                }
            }
            // Dragging moves the window without a WM_SIZE, so the background is also rebuilt when
            // a move or resize ends.
            if( WM_EXITSIZEMOVE == msg ) {
                SetTransparent();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Builds an ImageBrush showing the part of the stored screen image that lies behind the
        /// window, so the window looks see-through. It returns false if no image path exists or any
        /// step throws.
        /// </summary>
        private bool GetBackground( out ImageBrush brs, Size size) {
            brs = null;
            try {
                if( !App.GetScreen( Handle, out var filePath ) ) {
                    return false;
                }

                var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                var fs = System.IO.File.OpenRead( filePath );
                imageSource.BeginInit();
                // OnLoad caching reads the whole image during EndInit, which is why the stream can
                // be closed right after.
                imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                imageSource.StreamSource = fs;
                imageSource.EndInit();

                fs.Close();

                var dpi = Libs.GetDpi( Handle );
                var screen = Libs.GetScreen( Handle );

                // Offsets are in device pixels relative to the monitor's top-left. Window position
                // in device-independent units times SystemDpi gives pixels, and ratio scales the
                // border size from Libs.BorderSize from this monitor's DPI to the system DPI.
                var ratio = dpi.DpiScaleX / SystemDpi;
                var adx = Left * SystemDpi - screen.Left;
                var ady = Top * SystemDpi - screen.Top;
                
                Libs.BorderSize( out var cx, out var cy, 2 );
                adx += cx * ratio;
                ady += cy * ratio;

                // Viewbox units are relative to the image, so each value is a fraction of the
                // screen. With a 1920-wide screen at Left 0, window Left 100, SystemDpi 1.0 and a
                // border of 8, ofx = 108 / 1920 = 0.05625; a 960-wide window gives ox = 0.5.
                var ofx = adx / screen.Width;
                var ofy = ady / screen.Height;

                var ox = size.Width / screen.Width;
                var oy = size.Height / screen.Height;

                // Maximized windows span the full width, so only a top offset from the other
                // Libs.BorderSize query is kept, and the height runs from there to the bottom.
                if( _Maximized ) {
                    Libs.BorderSize( out _, out var cyw, 0 );

                    ady = cyw;
                    ofx = 0.0;
                    ofy = ady / screen.Height;

                    ox = 1.0;
                    oy = ( screen.Height - ady ) / screen.Height;
                }

                brs = new ImageBrush( imageSource );
                brs.Viewbox = new Rect( ofx, ofy, ox, oy );

                brs.AlignmentX = System.Windows.Media.AlignmentX.Left;
                brs.AlignmentY = System.Windows.Media.AlignmentY.Top;
                // No stretching and top-left alignment keep the image at one-to-one scale, so
                // screen pixels line up with the window.
                brs.Stretch = System.Windows.Media.Stretch.None;

            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Schedules a full screen capture on the dispatcher after msec milliseconds (800 by
        /// default) without blocking the message hook that calls it.
        /// </summary>
        private void Capture( Int32 msec = 800 ) {
            this.Dispatcher.InvokeAsync( async () => {
                await System.Threading.Tasks.Task.Delay( msec );
                App.ScreenImage.CaptureAll( false );
            } );
        }

        /// <summary>
        /// When no background brush can be built, it falls back to black and clears Transparency,
        /// which also ends WndProc's size handling until a transparent colour is chosen again.
        /// </summary>
        private void SetTransparent() {
            if( !GetBackground( out var brs, new Size( this.Width, this.Height ) ) ) {
                myGrid.Background = Brushes.Black;
                Transparency = false;
                return;
            }
            myGrid.Background = brs;
        }

        /// <summary>
        /// Applies clrBack. In transparent mode, it resyncs _Maximized before building the
        /// screen-image brush and always uses a white button colour. Otherwise it uses a solid
        /// brush, with the button colour chosen by ColorCheck to contrast with it.
        /// </summary>
        private void SetBackColor() {
            if( Transparency ) {
                _Maximized = WindowState.Maximized == WindowState;
                SetTransparent();

                expButton.Foreground = Brushes.White;
                
                return;
            }
            myGrid.Background = new SolidColorBrush( clrBack );

            expButton.Foreground = new SolidColorBrush( ColorCheck.chooseTextColor( clrBack ) );
        }

        /// <summary>
        /// Copies the canvas's on-screen rectangle to a 24-bit bitmap. With board true it goes to
        /// the clipboard; otherwise it is saved as a PNG in the Pictures folder.
        /// </summary>
        private void CaptureScreen( Boolean board = true ) {
            var p0 = this.PointToScreen( new Point( 0, 0 ) );
            var p1 = this.PointToScreen( new Point( canvas.ActualWidth, canvas.ActualHeight ) );

            // PointToScreen returns device pixels. Taking the smaller corner and the absolute
            // difference keeps the rectangle valid even if the mapped points come out reversed.
            Int32 x = p0.X < p1.X ? (Int32)p0.X : (Int32)p1.X;
            Int32 y = p0.Y < p1.Y ? (Int32)p0.Y : (Int32)p1.Y;

            Int32 w = (Int32)Math.Abs( p1.X - p0.X );
            Int32 h = (Int32)Math.Abs( p1.Y - p0.Y );

            // A zero-width or zero-height canvas would make the Bitmap constructor throw, so
            // nothing is captured then.
            if( w == 0 || h == 0 ) {
                return;
            }

            using( var bmp = new Bitmap( w, h, PixelFormat.Format24bppRgb ) ) {
                using( var gr = System.Drawing.Graphics.FromImage( bmp ) ) {
                    gr.CopyFromScreen( new System.Drawing.Point( x, y ), System.Drawing.Point.Empty, bmp.Size );
                    if( board ) {
                        // The second argument asks the clipboard to keep a copy after the
                        // application exits.
                        System.Windows.Clipboard.SetDataObject( bmp, true );
                    } else {
                        // The file name is "img" followed by the current local time as year,
                        // month, day, hour, minute and second, with a .png extension; saving twice
                        // within the same second overwrites the file.
                        var path = Environment.GetFolderPath( Environment.SpecialFolder.MyPictures );
                        var fileName = string.Format( "img{0:yyyyMMddHHmmss}", DateTime.Now );
                        bmp.Save( System.IO.Path.ChangeExtension( System.IO.Path.Combine( path, fileName ), "png" ), ImageFormat.Png );
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the work area and layout values, then stops and refreshes every piece. Each
        /// button does this before starting a new animation so pieces start from current sizes.
        /// </summary>
        private void Update() {
            UpdateArea();

            App.Calculation();

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    em.ResetAnime();
                    em.Update();
                }
            }
        }

        #region Button Evnets

        /// <summary>
        /// Sets App._SeenNo to 9999 so em_EventComplete runs no sequence step, then gathers every
        /// piece at the centre.
        /// </summary>
        private void button1_Click( object sender, RoutedEventArgs e ) { // reset

            App._SeenNo = 9999;

            Update();

            Animate9( 2, false );
        }

        private void button2_Click( object sender, RoutedEventArgs e ) { // random

            App._SeenNo = 9999;

            Update();

            Animate0( 2, true );
        }

        /// <summary>
        /// A _SeenNo of 0 starts the chained sequence: after this random scatter, each completion
        /// in em_EventComplete starts the next step.
        /// </summary>
        private void button3_Click( object sender, RoutedEventArgs e ) { // random - start sequence

            App._SeenNo = 0; // 1st animation

            Update();

            Animate0( 2, true );
        }

        private void button4_Click( object sender, RoutedEventArgs e ) { // olympic

            App._SeenNo = 9999; // not 2nd animation

            Update();

            Animate1( 2, false );
        }

        private void button5_Click( object sender, RoutedEventArgs e ) { // paralympic

            App._SeenNo = 9999; // not 2nd animation

            Update();

            Animate2( 2, false );
        }

        /// <summary>
        /// Toggles the frame. When hidden, it shows red on a transparent background or the inverted
        /// background colour otherwise. When visible, it passes Transparent, which makes Animate6
        /// mark the frame hidden.
        /// </summary>
        private void button6_Click( object sender, RoutedEventArgs e ) { // frame

            var clr = Colors.Transparent;

            if( !_FrameVisible ) {

                var back = Properties.Settings.Default.BackColor;

                if( Colors.Transparent == back ) {
                    clr = Colors.Red;

                } else {
                    clr = ColorCheck.Inverted( back );
                }
            }

            App._SeenNo = 9999; // not 2nd animation

            Update();

            Animate6( clr, 1 );
        }

        private void button7_Click( object sender, RoutedEventArgs e ) { // capture

            // Shift held saves to a file; otherwise the capture goes to the clipboard.
            Boolean board = !((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);

            CaptureScreen( board );
        }

        #endregion

        #region Emblem Events
        /// <summary>
        /// Picks the next step from App._SeenNo, then increments it. Only one branch can match
        /// because the value changes only at the end. From 0, steps 0 to 22 play in order: sort by
        /// type, group colours, group moves, face and frame colours, Paralympic, random, reset.
        /// </summary>
        void em_EventComplete( object sender, EventArgs e ) {
            if( 0 == App._SeenNo ) {

                Animate8( RectType.S, 2 );
            }
            if( 1 == App._SeenNo ) {

                Animate8( RectType.M, 2 );
            }
            if( 2 == App._SeenNo ) {

                Animate8( RectType.L, 2 );
            }
            if( 3 == App._SeenNo ) {

                Animate4( 1, Colors.Chartreuse, 2 );
            }
            if( 4 == App._SeenNo ) {

                Animate4( 2, Colors.Fuchsia, 2 );
            }
            if( 5 == App._SeenNo ) {

                Animate4( 3, Colors.DodgerBlue, 2 );
            }
            if( 6 == App._SeenNo ) {

                Animate3( 1, 2 );
            }
            if( 7 == App._SeenNo ) {

                Animate3( 2, 2 );
            }
            if( 8 == App._SeenNo ) {

                Animate3( 3, 2 );
            }
            if( 9 == App._SeenNo ) {

                Animate7( Colors.DarkSlateBlue, 2 );
            }
            if( 10 == App._SeenNo ) {

                Animate6( Colors.Red, 4 );
            }
            if( 11 == App._SeenNo ) {

                Animate6( Colors.Black, 2 );
            }
            if( 12 == App._SeenNo ) {

                Animate6( Colors.Green, 2 );
            }
            if( 13 == App._SeenNo ) {

                Animate6( Colors.Transparent, 2 );
            }
            if( 14 == App._SeenNo ) {

                Animate5( Colors.Orange, 2 );
            }
            if( 15 == App._SeenNo ) {

                Animate2( 2 );
            }
            if( 16 == App._SeenNo ) {

                Animate7( Colors.DarkSlateBlue, 2 );
            }
            if( 17 == App._SeenNo ) {

                Animate7( Colors.DimGray, 2 );
            }
            if( 18 == App._SeenNo ) {

                Animate7( Colors.DarkSlateBlue, 2 );
            }
            if( 19 == App._SeenNo ) {

                Animate7( Colors.DarkBlue, 2 );
            }
            if( 20 == App._SeenNo ) {

                Animate0( 2 );
            }
            if( 21 == App._SeenNo ) {

                Animate7( Colors.White, 2 );
            }
            if( 22 == App._SeenNo ) {

                Animate9( 2, true );
            }
            // Values above 23, including the 9999 set by buttons and loads, only refresh the
            // pieces. A value of 23 runs no step and just advances to 24.
            if( 23 < App._SeenNo ) {

                Update();
            }
            App._SeenNo++;
        }

        /// <summary>
        /// Selects the colour a piece reports in the combo box, adding it as an unnamed entry first
        /// if it is not listed. The selection change then reaches PaintColor_SelectionChanged.
        /// </summary>
        void em_EventColor( object sender, ColorEventArgs e ) {
            var idx = vBackList.FindIndex( s => s.Code == e.Col );
            if( 0 <= idx ) {
                PaintColor.SelectedIndex = idx;
                return;
            }
            vBackList.Add( new ColorData( e.Col, "" ) );
            // List<T> raises no change notifications, so the ItemsSource is cleared and set again
            // to make the combo box show the added entry.
            PaintColor.ItemsSource = null;
            PaintColor.ItemsSource = vBackList;
            // FindLast picks the entry just appended, even if an earlier unnamed entry has the
            // same colour.
            PaintColor.SelectedItem = vBackList.FindLast( s => s.Code == e.Col );
        }

        #endregion

    #region Color Combobox Event
        /// <summary>
        /// Binds the colour list and selects the stored paint colour, adding it as an unnamed entry
        /// when it is not a named colour; clrFace is set either way.
        /// </summary>
        private void PaintColor_Loaded( object sender, RoutedEventArgs e ) {
            if( !( sender is ComboBox combo ) ) {
                return;
            }

            combo.ItemsSource = vBackList;

            var clr = Properties.Settings.Default.PaintColor;
            combo.SelectedItem = vBackList.Find( s => s.Code == clr );

            if( null != combo.SelectedItem ) {
                clrFace = clr;
                return;
            }

            vBackList.Add( new ColorData( clr, "" ) );
            combo.ItemsSource = null;
            combo.ItemsSource = vBackList;
            combo.SelectedItem = vBackList.FindLast( s => s.Code == clr );

            clrFace = clr;
        }

        /// <summary>
        /// Stops every piece's animation before recolouring, so a running face animation cannot
        /// overwrite the new colour.
        /// </summary>
        private void ChangeColor( Color color ) {

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    em.ResetAnime();
                    em.SetFaceColor( color );
                }
            }
        }

        /// <summary>
        /// App._Easing takes the raw action index, and App._Paint is true only for the PaintON
        /// index. Both are stored even while _EnableChange is false, for example when LoadToFile
        /// sets the index.
        /// </summary>
        private void ActionMode_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
            App._Easing = _action.SelectedIndex;
            App._Paint = ( (Int32)ActionMode.PaintON == _action.SelectedIndex );

            if( !_EnableChange ) {
                return;
            }

            // Switching into FaceChange or BackChange applies the current colour at once, either
            // to all pieces or to the background.
            if( (Int32)ActionMode.FaceChange == _action.SelectedIndex ) {
                ChangeColor( clrFace );

            } else if( (Int32)ActionMode.BackChange == _action.SelectedIndex ) {
                SetBackColor();
            }
        }

        /// <summary>
        /// Always stores the chosen colour as PaintColor and clrFace. Pieces or the background
        /// change only in the FaceChange or BackChange mode.
        /// </summary>
        private void PaintColor_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
            if( !_EnableChange ) {
                return;
            }
            var item = (ColorData)PaintColor.SelectedItem;
            if( null != item ) {
                Properties.Settings.Default.PaintColor = clrFace = item.Code;

                if( (Int32)ActionMode.FaceChange == _action.SelectedIndex ) {
                    ChangeColor( clrFace );
                    
                } else if( (Int32)ActionMode.BackChange == _action.SelectedIndex ) {
                    // In BackChange mode the colour also becomes the stored background. Picking
                    // Transparent switches on screen-image mode.
                    Properties.Settings.Default.BackColor = clrBack = item.Code;
                    Transparency = ( Colors.Transparent == clrBack );
                    SetBackColor();
                }
            }
        }
    #endregion

    #region Animate Function
        /// <summary>
        /// Sends every piece to a random canvas spot. The end key is the last piece, and the seed
        /// comes from Environment.TickCount.
        /// </summary>
        private void Animate0( Int32 second = 2, Boolean rotate = true ) { // random
        
            App._Endkey = _EndKey;

            // Bounds keep a whole piece inside the area, and Random.Next excludes its upper bound.
            // A 1000-wide area with PieceSize 100 gives x from 0 to 899.
            Int32 sx = (Int32)App._Area.Width - App.PieceSize();
            Int32 sy = (Int32)App._Area.Height - App.PieceSize();

            var ran = new Random( Environment.TickCount );

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {

                    Int32 x = ran.Next( 0, sx );
                    Int32 y = ran.Next( 0, sy );

                    em.Animated( em.Pos, new Point(x, y), rotate, 1, second );
                }
            }
        }

        /// <summary>
        /// Sends every piece back to its own _Olympics point through App.Position.
        /// </summary>
        private void Animate1( Int32 second = 2, Boolean rotate = true ) { // olympic
        
            App._Endkey = _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {

                    em.Animated( em.Pos, App.Position( em.Data.pt ), rotate, 1, second );
                }
            }
        }

        /// <summary>
        /// Pieces whose key appears in _Paralympics go to that point. The 14 others, keys 45 among
        /// them, go back to their Olympic point, so all 45 still move.
        /// </summary>
        private void Animate2( Int32 second = 2, Boolean rotate = false ) { // paralympic
        
            App._Endkey = _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    var done = false;

                    foreach( var data in _Paralympics ) {
                        if( em.Data.key == data.key ) {

                            em.Animated( em.Pos, App.Position( data.pt ), rotate, 1, second );
                            done = true;
                            break;
                        }
                    }
                    if( !done ) {
                        em.Animated( em.Pos, App.Position( em.Data.pt ), rotate, 1, second );
                    }
                }
            }
        }

        /// <summary>
        /// Moves only the pieces of group no back to their Olympic points and leaves the rest where
        /// they are. The end key is the highest key in that group: 19, 41 or 45.
        /// </summary>
        private void Animate3( Int32 no, Int32 second = 2, Boolean rotate = true ) { // group
        
            App._Endkey = 1 == no ? 19 : 2 == no ? 41 : _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    foreach( var group in _Groups ) {
                        if( ( em.Data.key == group.key ) && ( no == group.no ) ) {
                            em.Animated( em.Pos, App.Position( em.Data.pt ), rotate, 1, second );
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fades the faces of group no's pieces from DarkBlue to color, with the same end keys as
        /// Animate3.
        /// </summary>
        private void Animate4( Int32 no, Color color, Int32 second = 2 ) { // group color
        
            App._Endkey = 1 == no ? 19 : 2 == no ? 41 : _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    foreach( var group in _Groups ) {
                        if( ( em.Data.key == group.key ) && ( no == group.no ) ) {
                            
                            em.FaceAnimated( Colors.DarkBlue, color, second );
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fades the faces of the 31 Paralympic keys from DarkBlue to color. Key 42 is the last
        /// Paralympic key in canvas order.
        /// </summary>
        private void Animate5( Color color, Int32 second = 2 ) { // paralympic color
        
            App._Endkey = 42;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    foreach( var data in _Paralympics ) {
                        if( em.Data.key == data.key ) {
                            
                            em.FaceAnimated( Colors.DarkBlue, color, second );
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the frame on every piece and animates it from White to color. Transparent
        /// marks the frame hidden for the next button6_Click.
        /// </summary>
        private void Animate6( Color color, Int32 second = 2 ) { // frame color
        
            _FrameVisible = Colors.Transparent != color;

            App._Endkey = _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    em.VisibleFrame( color );
                    em.FrameAnimated( Colors.White, color, second );
                }
            }
        }

        /// <summary>
        /// Fades every piece's face from White to color.
        /// </summary>
        private void Animate7( Color color, Int32 second = 2 ) { // face color
        
            App._Endkey = _EndKey;

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {
                    em.FaceAnimated( Colors.White, color, second );
                }
            }
        }

        /// <summary>
        /// Lines up the pieces of one type in a grid of PieceSize cells: S fills rows 0 to 2 with
        /// six per row, M fills rows 3 to 5, and L takes a single row at row 6. The end key is the
        /// last key of that type: 45, 43 or 40.
        /// </summary>
        private void Animate8( RectType type, Int32 second = 2 ) { // type order
        
            App._Endkey = RectType.S == type ? _EndKey : RectType.M == type ? 43 : 40;

            Int32 size = App.PieceSize();

            Int32 no = 0;
            
            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em && em.Data.type == type ) {

                    // no counts pieces of this type in canvas order. For the eighth M piece (no =
                    // 7) with size 50: x = (7 % 6) * 50 = 50 and y = (7 / 6 + 3) * 50 = 200.
                    Int32 x = ( RectType.L != type ? no % 6 : no ) * size;
                    Int32 y = ( RectType.S == type ? no / 6 : ( RectType.M == type ? no / 6 + 3 : 6 ) ) * size;

                    // M pieces pass 45 here; S and L pass 0, where the other animations pass 1.
                    Int32 angle = RectType.S == type ? 0 : RectType.M == type ? 45 : 0;

                    em.Animated( em.Pos, new Point(x, y), true, angle, second );

                    no++;
                }
            }

        }

        /// <summary>
        /// Gathers every piece at App.Center(). Called with rotate true as the last step of the
        /// chained sequence.
        /// </summary>
        private void Animate9( Int32 second = 2, Boolean rotate = true ) { // reset
        
            App._Endkey = _EndKey;

            var center = App.Center();

            foreach( var ui in canvas.Children ) {
                Emblem00 em = ui as Emblem00;
                if( null != em ) {

                    em.Animated( em.Pos, center, rotate, 1, second );
                }
            }
        }
        #endregion

    #region Save/Load

        /// <summary>
        /// Writes an Element root with each piece's own data, then a Window block with the check
        /// string, scale, offsets and action index. It returns false on any exception.
        /// </summary>
        public Boolean SaveToFile( String name = "" ) {
            var path = String.IsNullOrEmpty( name ) ? System.IO.Path.Combine( App.WorkPath, _EmblemFile ) : name;

            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
            };

            try {
                using( var wt = XmlWriter.Create( path, settings ) ) {
                    wt.WriteStartElement( "Element" );

                    foreach( var ui in canvas.Children ) {
                        Emblem00 em = ui as Emblem00;
                        if( null != em ) {

                            em.Save( wt );
                        }
                    }
                    wt.WriteStartElement( "Window" );
                    wt.WriteElementString( "Match", _MatchKey );

                    // "F4" keeps four decimals and uses the current culture, which LoadToFile's
                    // Double.Parse also uses, so files read back on the same machine.
                    wt.WriteElementString( "Scale", App._Scale.ToString( "F4" ) );
                    wt.WriteElementString( "OffsetX", App._Offset.X.ToString( "F4" ) );
                    wt.WriteElementString( "OffsetY", App._Offset.Y.ToString( "F4" ) );

                    wt.WriteElementString( "Action", _action.SelectedIndex.ToString() );

                    wt.WriteEndElement();
                    wt.WriteEndElement();
                }

            } catch {
                return false;
            }

            // On success App.argFile becomes name, so saving to the default file clears it and the
            // W key then does nothing.
            App.argFile = name;

            return true;
        }

        /// <summary>
        /// Reads piece data and the Window block, checks the check string, then restores the action
        /// mode and animates each piece to its saved spot and colour. It returns false on any
        /// failure.
        /// </summary>
        public Boolean LoadToFile( String name = "" ) {
            var path = String.IsNullOrEmpty( name ) ? System.IO.Path.Combine( App.WorkPath, _EmblemFile ) : name;

            // Cleared so that setting _action.SelectedIndex below does not recolour anything; it
            // is set back to true at the end, whether or not the load worked.
            _EnableChange = false;

            var face = new List<FaceData>();

            Boolean match = false, ret = false;

            Int32 action = 0;
            Double scale = 1.0, offsetX = 0.0, offsetY = 0.0;

            try {
                using( var rd = XmlReader.Create( path ) ) {
                    while( rd.Read() ) {
                        if( XmlNodeType.Element == rd.NodeType ) {
                            
                            if( "Data" == rd.Name ) {

                                if( XmlNodeType.EndElement != rd.NodeType ) {

                                    // Emblem00.Load reads one Data element into a FaceData holding
                                    // at least key, pos and face.
                                    face.Add( Emblem00.Load( rd ) );
                                }
                            } else if( "Window" == rd.Name ) {

                                if( XmlNodeType.EndElement != rd.NodeType ) {

                                    // Reads Window's children until its end tag. Unknown elements
                                    // are skipped, and missing ones keep their defaults (scale 1,
                                    // offsets 0, action 0).
                                    while( rd.Read() ) {

                                        if( XmlNodeType.EndElement == rd.NodeType && "Window" == rd.Name ) {
                                            break;
                                        }

                                        if( XmlNodeType.Element == rd.NodeType ) {
                                            if( "Match" == rd.Name ) {
                                                match = ( _MatchKey == rd.ReadString() );
                                            }
                                            else if( "Scale" == rd.Name ) {
                                                scale = Double.Parse( rd.ReadString() );
                                            }
                                            else if( "OffsetX" == rd.Name ) {
                                                offsetX = Double.Parse( rd.ReadString() );
                                            }
                                            else if( "OffsetY" == rd.Name ) {
                                                offsetY = Double.Parse( rd.ReadString() );
                                            }
                                            else if( "Action" == rd.Name ) {
                                                action = Int32.Parse( rd.ReadString() );
                                            }
                                        }
                                    }
                                }
                            }   
                        }
                    }
                }

                // A missing or different check string throws into the catch below before any piece
                // is changed, so a rejected file leaves the screen as it was.
                if( !match ) {
                    throw new InvalidOperationException( "Check-code error!" );
                }

                _action.SelectedIndex = action;

                UpdateArea();

                App.Calculation();

                // 9999 keeps the completion of this restore animation from starting a sequence
                // step.
                App._SeenNo = 9999;

                foreach( var ui in canvas.Children ) {
                    Emblem00 em = ui as Emblem00;
                    if( null != em ) {
                        foreach( var data in face ) {
                            if( data.key == em.Data.key ) {
                                
                                // Undoes the saved scale and offset to get a design-space point. A
                                // saved X of 250 with offsetX 50 and scale 2 gives (250 - 50) / 2
                                // = 100, which App.Position then maps with the current layout.
                                var pt = new Point() { X = (data.pos.X - offsetX) / scale, Y = (data.pos.Y - offsetY) / scale };

                                em.ResetAnime();
                                em.Update();
                                em.SetFaceColor( data.face );
                                em.Animated( em.Pos, App.Position( pt ), true, 1, 2 );

                                break;
                            }
                        }
                    }
                }

                // Pieces with no matching key in the file keep their place and colour. The
                // argument, empty for the default file, becomes the new App.argFile.
                ret = true;

                App.argFile = name;

            } catch {
            }

            _EnableChange = true;

            return ret;
        }
        #endregion

        /// <summary>
        /// Handling the preview event cancels the focus change, so this button never takes keyboard
        /// focus from the element that holds it.
        /// </summary>
        private void expButton_PreviewGotKeyboardFocus( object sender, KeyboardFocusChangedEventArgs e ) {
            e.Handled = true;
        }
    }
}

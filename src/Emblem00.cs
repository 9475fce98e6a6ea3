/*
 * Supplies the shared behavior of an emblem piece: a WPF control positioned, turned and sized
 * through three transforms that a subclass hands in from its XAML when it has loaded. Before that
 * hand-over, `SetData` must supply the piece's `FrameData`. The animation methods move, turn and
 * recolor the piece and set flags. `ResetAnime` later reads those flags to freeze whatever values
 * the animations reached, making them plain values. `Save` and `Load` write and read one piece as
 * a `Data` element. Mouse handlers either paint the face with the main window's color or drag the
 * piece by changing its translation, and right-click reports the face color.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Xml;

namespace Emblem
{
    /// <summary>
    /// Carries the color reported by `EventColor`; the color is fixed at construction.
    /// </summary>
    public class ColorEventArgs
    {
        // プロパティ
        private Color _color;
        // コンストラクタ
        public ColorEventArgs(Color col) 
        {
            _color = col;
        }
        public Color Col
        {
            get { return _color; }
        }
    }

    /// <summary>
    /// A subclass must call `SetTransform` from its `Loaded` handler. `SetData` must come before
    /// that, because `SetTransform` reads `_data.angle`.
    /// </summary>
    public abstract class Emblem00 : ContentControl
    {
        // 外部通知有り
        public event EventHandler EventLoaded;
        /// <summary>
        /// Raised by the move, frame and face completion handlers, but only on the piece whose key
        /// equals `App._Endkey`. That piece raises it once for each animation it ran, so a listener
        /// can get more than one call.
        /// </summary>
        public event EventHandler EventComplete;
        public delegate void EventColorHandler(object sender, ColorEventArgs e);
        public event EventColorHandler EventColor;

        /// <summary>
        /// These brushes are given to the subclass shapes by `SetBrush` and registered by name, so
        /// storyboards can recolor them.
        /// </summary>
        protected SolidColorBrush _FrameBrush = new SolidColorBrush();
        protected SolidColorBrush _FaceBrush = new SolidColorBrush();
        private bool _isDrag;
        private Point _dragOffset;        
        /// <summary>
        /// Each flag is set when its kind of animation starts and cleared only by `ResetAnime`,
        /// which uses the flags to decide which properties to freeze.
        /// </summary>
        private bool _AnimateFrame;
        private bool _AnimateFace;
        private bool _AnimatePoint;

        protected RotateTransform _rotation;
        protected ScaleTransform _scale;
        protected TranslateTransform _offset;

        protected FrameData _data;
        /// <summary>
        /// Target color of the latest face animation, reported by right-click while `_AnimateFace`
        /// is set.
        /// </summary>
        protected Color _faceTo;

        public Emblem00() : base()
        {
            MouseLeftButtonDown += new MouseButtonEventHandler(Emblem00_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(Emblem00_MouseLeftButtonUp);
            MouseMove += new MouseEventHandler(Emblem00_MouseMove);
            MouseRightButtonUp += new MouseButtonEventHandler(Emblem00_MouseRightButtonUp);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Keeps the subclass's transforms and centers the piece using the unscaled `App.Center`.
        /// It then applies the stored angle and the current `App._Scale`, and raises `EventLoaded`
        /// last, so listeners see a fully set-up piece.
        /// </summary>
        protected void SetTransform(TranslateTransform offset, RotateTransform rotation, ScaleTransform scale)
        {
            _offset = offset;
            _rotation = rotation;
            _scale = scale;

            // センター位置に移動
            _offset.X = App.Center().X;
            _offset.Y = App.Center().Y;

            // 角度
            _rotation.Angle = _data.angle;
            // 縮尺
            _scale.ScaleX = _scale.ScaleY = App._Scale;

            // 枠色
            SetBrush(_FrameBrush, _FaceBrush);

            // `FrameAnimated` and `FaceAnimated` target these names and resolve them in this
            // element's name scope, so they work only after this registration.
            RegisterName("FrameBrush", _FrameBrush);
            RegisterName("FaceBrush", _FaceBrush);
            
            // 通知
            if (EventLoaded != null) EventLoaded(this, new EventArgs());
        }
        public abstract void SetBrush(Brush frame, Brush face);

        // パラメータをセット
        public void SetData(FrameData data)
        {
            _data = data;
        }
        public abstract void VisibleFrame(Color color);

        // data 出力
        public FrameData Data
        {
            get { return _data; }
        }
        // 縮尺の再設定
        public void Update()
        {
            // Re-applies `App._Scale` after `Calculation` has changed it; the position is left as
            // it is.
            _scale.ScaleX = _scale.ScaleY = App._Scale;
        }
        // 色変更
        public void SetFaceColor(Color color)
        {
            _FaceBrush.Color = color;
        }
        // Pos
        public Point Pos
        {
            // Reads the transform's current value, so during or after a move animation this
            // returns the animated position.
            get { return new Point(_offset.X, _offset.Y); }
        }

        // シーン保存
        public void Save(XmlWriter w)
        {
            // ファイル開始
            w.WriteStartElement("Data");

            w.WriteAttributeString("Key", _data.key.ToString());

            // "F0" rounds to whole units, so 361.52 is written as "362". The angle and frame color
            // are not saved.
            w.WriteElementString("PosX", _offset.X.ToString("F0"));
            w.WriteElementString("PosY", _offset.Y.ToString("F0"));

            // A WPF `Color` writes itself as "#AARRGGBB", which `ColorConverter` reads back in
            // `Load`.
            w.WriteElementString("Face", _FaceBrush.Color.ToString());

            // ファイル終了
            w.WriteEndElement();

            return;
        }
        // シーン Load
        public static FaceData Load(XmlReader r)
        {
            FaceData fd = new FaceData();

            // The reader must be on the start of a `Data` element; a missing `Key` attribute makes
            // `int.Parse` throw.
            fd.key = int.Parse(r.GetAttribute("Key"));

            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.EndElement)
                {
                    // Stops at the closing `Data` tag so the caller's reader is left after this
                    // piece. Unknown child elements are skipped.
                    if (r.Name == "Data") break;
                }
                if (r.NodeType != XmlNodeType.Element) continue;
                switch (r.Name)
                {
                    case "PosX": fd.pos.X = double.Parse(r.ReadString()); break;
                    case "PosY": fd.pos.Y = double.Parse(r.ReadString()); break;
                    case "Face": fd.face = (Color)ColorConverter.ConvertFromString(r.ReadString()); break;
                }
            }

            return fd;
        }
        // 解除
        public void ResetAnime()
        {
            if (_AnimatePoint)  // 動きが有る場合
            {
                // Removing an animation makes each property fall back to its base value, so the
                // animated values are read first and written back afterwards as base values. This
                // freezes the piece where it stands.
                double angle = _rotation.Angle;
                double scaleX = _scale.ScaleX;
                double scaleY = _scale.ScaleY;
                double offsetX = _offset.X;
                double offsetY = _offset.Y;

                // アニメーション解除
                BeginAnimation(OpacityProperty, null);
                // Restores full opacity after the timing animation started in `Animated` is
                // removed.
                Opacity = 1;
                _offset.BeginAnimation(TranslateTransform.XProperty, null);
                _offset.BeginAnimation(TranslateTransform.YProperty, null);
                _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
                _scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                _scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                _rotation.Angle = angle;
                _scale.ScaleX = scaleX;
                _scale.ScaleY = scaleY;
                _offset.X = offsetX;
                _offset.Y = offsetY;

                _AnimatePoint = false;
            }
            if (_AnimateFrame)  // 変色が有る場合
            {
                // Same freeze as above for the frame color: capture the held color, remove the
                // animation, then store that color as the base value.
                Color color = _FrameBrush.Color;

                _FrameBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                _FrameBrush.Color = color;
                _AnimateFrame = false;
            }
            if (_AnimateFace)
            {
                Color color = _FaceBrush.Color;

                _FaceBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                _FaceBrush.Color = color;
                _AnimateFace = false;
            }
        }

        private EasingFunctionBase EasingType()
        {
            EasingFunctionBase func;

            // Values 4 to 36 come in threes. (n−4)/3 picks the curve and (n−4)%3 picks the mode:
            // In, Out or InOut. For example, 17 gives `ElasticEase` with EaseOut.
            switch (App._Easing)
            {
                case 4: case 5: case 6: func = new BackEase(); break;
                case 7: case 8: case 9: func = new CircleEase(); break;
                case 10: case 11: case 12: func = new CubicEase(); break;
                case 13: case 14: case 15: func = new BounceEase(); break;
                case 16: case 17: case 18: func = new ElasticEase(); break;
                case 19: case 20: case 21: func = new ExponentialEase(); break;
                case 22: case 23: case 24: func = new PowerEase(); break;
                case 25: case 26: case 27: func = new QuadraticEase(); break;
                case 28: case 29: case 30: func = new QuarticEase(); break;
                case 31: case 32: case 33: func = new QuinticEase(); break;
                case 34: case 35: case 36: func = new SineEase(); break;
                // Values 0 to 3, and any value outside 4 to 36, fall back to `CubicEase` with
                // EaseIn.
                default: func = new CubicEase(); break;
            }

            switch (App._Easing)
            {
                case 4: case 7: case 10: case 13: case 16: case 19: 
                case 22: case 25: case 28: case 31: case 34:
                    func.EasingMode = EasingMode.EaseIn; break;
                case 5: case 8: case 11: case 14: case 17: case 20: 
                case 23: case 26: case 29: case 32: case 35:
                    func.EasingMode = EasingMode.EaseOut; break;
                case 6: case 9: case 12:  case 15: case 18: case 21: 
                case 24: case 27: case 30: case 33: case 36:
                    func.EasingMode = EasingMode.EaseInOut; break;
               default: func.EasingMode = EasingMode.EaseIn; break;
            }
            return func;
        }

        // アニメーション
        public void Animated(Point from, Point to, Boolean rotate = false, int angle = 1, int second = 2)
        {
            // この表示が完了したら通知したい
            _AnimatePoint = true;

            // 時間の設定
            Duration duration = new Duration(TimeSpan.FromSeconds(second));
            // イージング関数
            EasingFunctionBase func = EasingType();

            // Left側の移動処理
            DoubleAnimation moveXAnimation = new DoubleAnimation();
            moveXAnimation.From = from.X;
            moveXAnimation.To = to.X;
            moveXAnimation.Duration = duration;
            moveXAnimation.EasingFunction = func;

            // Animationの対象となるオブジェクトを指定
            Storyboard.SetTarget(moveXAnimation, _offset);
            Storyboard.SetTargetProperty(moveXAnimation, new PropertyPath("X"));
            // X and Y share one easing instance and one duration so the path stays in step. Once
            // it ends, the move holds its end value until `ResetAnime`.
            _offset.BeginAnimation(TranslateTransform.XProperty, moveXAnimation);

            // Top側の移動処理
            DoubleAnimation moveYAnimation = new DoubleAnimation();
            moveYAnimation.From = from.Y;
            moveYAnimation.To = to.Y;
            moveYAnimation.Duration = duration;
            moveYAnimation.EasingFunction = func;
            Storyboard.SetTarget(moveYAnimation, _offset);
            Storyboard.SetTargetProperty(moveYAnimation, new PropertyPath("Y"));
            _offset.BeginAnimation(TranslateTransform.YProperty, moveYAnimation);

            // Rotation runs when it is asked for or when the current angle differs from the stored
            // one, and it always starts from −120.
            if (rotate || _data.angle != _rotation.Angle)
            {
                ElasticEase ease = new ElasticEase();
                ease.EasingMode = EasingMode.EaseOut;

                DoubleAnimation rotateAnimation = new DoubleAnimation();
                rotateAnimation.From = -120;
                // An angle of 1 means "use the stored angle", so 1° itself cannot be requested.
                // For example, with a stored angle of 30 the rotation runs from −120 to 30.
                rotateAnimation.To = 1 == angle ? _data.angle : angle;
                rotateAnimation.Duration = duration;
                rotateAnimation.EasingFunction = ease;
                Storyboard.SetTarget(rotateAnimation, _rotation);
                Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("Angle"));
                _rotation.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
            }
            // 停止するアニメ
            {
                // Animating opacity from 1 to 1 changes nothing visible; it serves as a timer
                // whose `Completed` event marks the end of the move.
                Storyboard storyboard = new Storyboard();

                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.From = 1;
                doubleAnimation.To = 1;
                doubleAnimation.Duration = duration;
                Storyboard.SetTarget(doubleAnimation, this);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Opacity"));

                // アニメーションをストーリーボードに追加
                storyboard.Children.Add(doubleAnimation);
                // イベントハンドラを登録
                storyboard.Completed += new EventHandler(myStoryboard_Completed);
                storyboard.Begin(this);
            }
        }

        void myStoryboard_Completed(object sender, EventArgs e)
        {
            // Only the piece whose key equals `App._Endkey` reports completion.
            if (App._Endkey == _data.key)
            {
                if (EventComplete != null) EventComplete(this, new EventArgs());
            }
        }

        public void FrameAnimated(Color from, Color to, int second = 2)
        {
            // 色の変更が有る場合
            _AnimateFrame = true;

            // No From is set, so the animation starts from the brush's current value, which this
            // assignment sets while no earlier color animation is holding it.
            _FrameBrush.Color = from;

            //---------------------
            ColorAnimation anim = new ColorAnimation();
            anim.To = to;
            anim.Duration = TimeSpan.FromSeconds(second);
            anim.FillBehavior = FillBehavior.HoldEnd;

            // Resolved through the name registered in `SetTransform`, within the scope passed to
            // `Begin(this)`.
            Storyboard.SetTargetName(anim, "FrameBrush");
            Storyboard.SetTargetProperty(anim, new PropertyPath(SolidColorBrush.ColorProperty));

            Storyboard story = new Storyboard();
            story.Children.Add(anim);
            story.Completed += new EventHandler(FrameStoryboard_Completed);
            story.Begin(this);
        }
        void FrameStoryboard_Completed(object sender, EventArgs e)
        {
            if (App._Endkey == _data.key) // 最後の場合
            {
                if (EventComplete != null) EventComplete(this, new EventArgs());
            }
        }
        public void FaceAnimated(Color from, Color to, int second = 2)
        {
            _AnimateFace = true;

            _FaceBrush.Color = from;
            // Kept so right-click can report where the face is heading rather than its color
            // mid-animation.
            _faceTo = to;

            //---------------------
            ColorAnimation anim = new ColorAnimation();
            anim.To = to;
            anim.Duration = TimeSpan.FromSeconds(second);
            anim.FillBehavior = FillBehavior.HoldEnd;

            Storyboard.SetTargetName(anim, "FaceBrush");
            Storyboard.SetTargetProperty(anim, new PropertyPath(SolidColorBrush.ColorProperty));

            Storyboard story = new Storyboard();
            story.Children.Add(anim);
            story.Completed += new EventHandler(FaceStoryboard_Completed);
            story.Begin(this);
        }

        void FaceStoryboard_Completed(object sender, EventArgs e)
        {
            if (App._Endkey == _data.key) // 最後の場合
            {
                if (EventComplete != null) EventComplete(this, new EventArgs());
            }
        }
        /// <summary>
        /// Paint mode is `App._Paint` flipped by Shift. With `_Paint` false, a Shift-click paints;
        /// with `_Paint` true, only a plain click paints. Painting sets the face color from the
        /// main window and starts no drag.
        /// </summary>
        private void Emblem00_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 塗りつぶしモードの場合（キー操作優先）
            if (((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) ? !App._Paint : App._Paint)
            {
                // 選択色を取得
                if (Application.Current.MainWindow is MainWindow main)
                    SetFaceColor(main.clrFace);
                return;
            }
            // マウスキャプチャー
            if (sender is UIElement element)
            {
                // ドラッグ中
                _isDrag = true;
                // The pointer is recorded in the parent's coordinates; `MouseMove` measures later
                // positions against it.
                _dragOffset = e.GetPosition(this.VisualParent as UIElement);

                // Capturing the mouse keeps moves and the button release arriving even when the
                // pointer leaves the piece.
                element.CaptureMouse();
            }
        }
        private void Emblem00_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ドラッグ解除
            if (_isDrag)
            {
                (sender as UIElement).ReleaseMouseCapture();
                _isDrag = false;
            }
        }
        private void Emblem00_MouseMove(object sender, MouseEventArgs e)
        {
            // ドラッグ中以外では何もしない
            if (!_isDrag) return;

            Point pos = e.GetPosition(this.VisualParent as UIElement);

            // Adds only the change since the last event, then moves the reference point on. For
            // example, a move from (10,10) to (13,8) shifts the piece by (3,−2).
            _offset.X += pos.X - _dragOffset.X;
            _offset.Y += pos.Y - _dragOffset.Y;

            _dragOffset = pos;
            return;

        }
        private void Emblem00_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 通知
            if (null != EventColor)
            {
                // While a face animation is flagged, this reports its target color, otherwise the
                // brush's present color.
                EventColor(this,
                    new ColorEventArgs(_AnimateFace ? _faceTo : _FaceBrush.Color));
            }
        }
    }
}

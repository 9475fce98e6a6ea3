/*
 * Emblem piece whose XAML supplies a frame stroke, a face fill and three transforms. These are
 * handed to the shared base when the piece loads.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Emblem
{
    /// <summary>
    /// Emblem02.xaml の相互作用ロジック
    /// </summary>
    public partial class Emblem02 : Emblem00
    {
        public Emblem02() : base()
        {
            InitializeComponent();
            Loaded += new System.Windows.RoutedEventHandler(Emblem02_Loaded);
        }

        private void Emblem02_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Handing over the transforms must wait for loading; before then the base cannot
            // center, scale or register the piece.
            SetTransform(offset, rotation, scale);
        }
        public override void SetBrush(Brush frame, Brush face)
        {
            _frame.Stroke = frame;
            _face.Fill = face;
        }
        public override void VisibleFrame(Color color)
        {
            // Transparent hides the frame but keeps its layout space. Any other color recolors it
            // and shows it.
            if (Colors.Transparent == color) _frame.Visibility = System.Windows.Visibility.Hidden;
            else
            {
                _FrameBrush.Color = color;
                _frame.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}

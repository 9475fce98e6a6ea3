// Stands in for the maker's ControlLibrary: colours that read on another colour.
using System.Windows.Media;

namespace ControlLibrary
{
    public static class ColorCheck
    {
        /// <summary>
        /// Black on a light colour, White on a dark one (by luminance).
        /// </summary>
        public static Color chooseTextColor(Color back)
        {
            return 128 < 0.299 * back.R + 0.587 * back.G + 0.114 * back.B ? Colors.Black : Colors.White;
        }

        /// <summary>
        /// The RGB inverse; alpha is kept.
        /// </summary>
        public static Color Inverted(Color color)
        {
            return Color.FromArgb(color.A, (byte)(255 - color.R), (byte)(255 - color.G), (byte)(255 - color.B));
        }
    }
}

// Stands in for the maker's ControlLibrary: message boxes owned by a window.
using System.Windows;

namespace ControlLibrary
{
    public static class MsgBox
    {
        /// <summary>
        /// A message box owned by owner. area is where to centre it; every caller passes an empty
        /// Rect, which means on the owner, where an owned message box stands anyway.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, Rect area)
        {
            return MessageBox.Show(owner, text, caption, button, image);
        }
    }
}

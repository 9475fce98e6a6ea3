/*
 * Declares the editor's action modes and three plain value structs that each pair an integer key
 * with a point and either an angle with a size type, a number, or a color.
 */
using System.Windows;
using System.Windows.Media;

namespace Emblem {
    /// <summary>
    /// ActionMode列挙体の定義
    /// </summary>
    public enum ActionMode {
        Normal,         // 通常
        PaintON,        // お絵かき
        FaceChange,     // 面色変更
        BackChange,     // 背景色変更
    }

    public struct FrameData {
        public int key;
        public Point pt;
        public double angle;
        public RectType type;
    }

    public struct FrameGroup {
        public int key;
        public int no;
    }

    public struct FaceData {
        public int key;
        public Point pos;
        public System.Windows.Media.Color face;
    }
}

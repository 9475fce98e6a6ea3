using System.Windows;
using ControlLibrary;

namespace Emblem {
    /// <summary>
    /// RectType列挙体の定義
    /// </summary>
    public enum RectType {
        /// <summary>
        /// Frame size types used by FrameData.type.
        /// </summary>
        L,          // LLサイズ
        M,          // Mサイズ
        S,          // Sサイズ
        Unknown,    // 定義なし
    }
}

// Stands in for the maker's ControlLibrary: what the about box shows.
using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary
{
    public class VersionInfo
    {
        public VersionInfo(Assembly asm)
        {
            var v = asm.GetName().Version;

            VersionStr = $"{v.Major}.{v.Minor}.{v.Build}";
            // 1.2.3 gives 1002003
            VersionNum = (v.Major * 1000 + v.Minor) * 1000 + v.Build;
        }

        public string Title { get; set; }
        public string VectorUrl { get; set; }
        public string Copyright { get; set; }
        public ImageSource IconImage { get; set; }

        public string VersionStr { get; }
        public int VersionNum { get; }
    }
}

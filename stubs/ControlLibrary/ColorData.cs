// Stands in for the maker's ControlLibrary: one entry of a colour list.
using System.Windows.Media;

namespace ControlLibrary
{
    public class ColorData
    {
        public ColorData(Color code, string name)
        {
            Code = code;
            Name = name;
        }

        public Color Code { get; }
        public string Name { get; }
    }
}

// Stands in for the maker's ControlLibrary: paths beside an assembly.
using System.IO;
using System.Reflection;

namespace ControlLibrary
{
    public static class AssemblyData
    {
        /// <summary>
        /// file in the folder of the assembly's file; "" gives the folder itself.
        /// </summary>
        public static string GetFilePath(Assembly asm, string file)
        {
            return Path.Combine(Path.GetDirectoryName(asm.Location), file);
        }
    }
}

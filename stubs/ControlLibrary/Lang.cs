// Stands in for the maker's ControlLibrary: picks the language of the program.
using System.Globalization;

namespace ControlLibrary
{
    public static class Lang
    {
        /// <summary>
        /// The culture of that name, made the current UI culture; "" gives null and changes nothing.
        /// </summary>
        public static CultureInfo SetCultureInfo(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            var culture = new CultureInfo(name);
            CultureInfo.CurrentUICulture = culture;

            return culture;
        }
    }
}

using System;
using System.Text.RegularExpressions;

namespace QuanoBex.Util
{
    public static class BrandingHelper
    {
        static string _pattern = @"#\w+#(\s?)"; // This matches macros that start and end with a '#', as many times as found within the string being tested. It will also match any space that might come after the closing '#' character.
        static Regex _regex = new Regex(_pattern, RegexOptions.Compiled);

        /// <summary>
        /// Strips every #word# macro plus one following whitespace, e.g. "Start #Brand# Agent"
        /// becomes "Start Agent".
        /// </summary>
        public static string Format(string potentialString)
        {
            return _regex.Replace(potentialString, string.Empty); 
        }
    }
}

using System;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Class contains constants used in String.Split.
    /// Prevents recreating constant split values on each call.
    /// </summary>
    public static class StringSplitUtil
    {
        #region fields
        /// <summary>
        /// Comma char.
        /// </summary>
        private static char Comma = ',';

        /// <summary>
        /// Period char.
        /// </summary>
        private static char Period = '.';

        /// <summary>
        /// Semicolon char.
        /// </summary>
        private static char Semicolon = ';';

        /// <summary>
        /// Equals char.
        /// </summary>
        private static char EqualsChar = '=';

        /// <summary>
        /// Space char.
        /// </summary>
        private static char Space = ' ';

        /// <summary>
        /// Left Paren char.
        /// </summary>
        private static char LeftParen = '(';

        /// <summary>
        /// Backslash char.
        /// </summary>
        private static char Backslash = '\\';

        /// <summary>
        /// Comma Separator.
        /// </summary>
        public static char[] CommaSeparator = new char[] { Comma };

        /// <summary>
        /// Period Separator.
        /// </summary>
        public static char[] PeriodSeparator = new char[] { Period };

        /// <summary>
        /// Semicolon Separator.
        /// </summary>
        public static char[] SemicolonSeparator = new char[] { Semicolon };

        /// <summary>
        /// Equals Separator.
        /// </summary>
        public static char[] EqualsSeparator = new char[] { EqualsChar };

        /// <summary>
        /// Space Separator.
        /// </summary>
        public static char[] SpaceSeparator = new char[] { Space };

        /// <summary>
        /// Left paren Separator.
        /// </summary>
        public static char[] LeftParenSeparator = new char[] { LeftParen };

        /// <summary>
        /// Backslash Separator.
        /// </summary>
        public static char[] BackslashSeparator = new char[] { Backslash };

        #endregion

        #region public methods
        /// <summary>
        /// Takes a string to split and some separators.
        /// </summary>
        /// <param name="toBeSplit">The string to split.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>A list of strings.</returns>
        public static string[] Split(string toBeSplit, char[] separator)
        {
            // Empty entries are always removed, so consecutive or leading and trailing separators
            // produce no empty strings; for example "a,,b," split on CommaSeparator gives "a" and
            // "b". An empty input gives an empty array, and a null input throws. The shared
            // separator arrays are public and writable, so a caller that changes their contents
            // changes every later split that uses them.
            return toBeSplit.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }
}

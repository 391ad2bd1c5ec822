/*
 * Provides shared one-character separator arrays and a Split helper that drops empty entries, so
 * splitting "a,,b" with CommaSeparator gives two elements, a and b.
 */
using System;

namespace Telrario.Common.Utilities
{
    public static class StringSplitUtil
    {
        private static char Comma = ',';
        private static char Period = '.';
        private static char Semicolon = ';';
        private static char EqualsChar = '=';
        private static char Space = ' ';
        private static char LeftParen = '(';
        private static char Backslash = '\\';

        /// <summary>
        /// Static initializers run in textual order, so the char fields must stay above these
        /// arrays to be set when the arrays are built.
        /// </summary>
        public static char[] CommaSeparator = { Comma };
        public static char[] PeriodSeparator = { Period };
        public static char[] SemicolonSeparator = { Semicolon };
        public static char[] EqualsSeparator = { EqualsChar };
        public static char[] SpaceSeparator = { Space };
        public static char[] LeftParenSeparator = { LeftParen };
        public static char[] BackslashSeparator = { Backslash };

        public static string[] Split(string toBeSplit, char[] separator)
        {
            // A null toBeSplit throws. An empty string, or one made only of separators, gives an
            // empty array.
            return toBeSplit.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

using System;

namespace Halfling.Input {
    /// <summary>
    /// A collection of useful text-box character filters.
    /// </summary>
    public static class CharFilters {
        /// <summary>
        /// Default text-box filter.
        /// Allows all characters.
        /// </summary>
        public static char Default(char typedChar) { return typedChar; }
        /// <summary>
        /// Identifier text-box filter.
        /// Allows alphanumeric characters and underscores.
        /// </summary>
        public static char Identifier(char typedChar) { if (char.IsLetterOrDigit(typedChar) || typedChar == '_') return typedChar; return '\0'; }
        /// <summary>
        /// Non white-space text-box filter.
        /// Allows all characters except white-space.
        /// </summary>
        public static char NonWhiteSpace(char typedChar) { if (!char.IsWhiteSpace(typedChar)) return typedChar; return '\0'; }
        /// <summary>
        /// Non new-line text-box filter.
        /// Allows all characters except new-line.
        /// </summary>
        public static char NonNewline(char typedChar) { if (typedChar != '\n') return typedChar; return '\0'; }
        /// <summary>
        /// Alphabetical text-box filter.
        /// Allows alphabetical characters.
        /// </summary>
        public static char Alphabetical(char typedChar) { if (char.IsLetter(typedChar)) return typedChar; return '\0'; }
        /// <summary>
        /// Numeric text-box filter.
        /// Allows numeric characters.
        /// </summary>
        public static char Numeric(char typedChar) { if (char.IsNumber(typedChar)) return typedChar; return '\0'; }
        /// <summary>
        /// Alphanumeric text-box filter.
        /// Allows alphabetical and numeric characters.
        /// </summary>
        public static char AlphaNumeric(char typedChar) { if (char.IsLetterOrDigit(typedChar)) return typedChar; return '\0'; }
        /// <summary>
        /// Decimal text-box filter.
        /// Allows numeric characters, plus-minus signs, and decimals.
        /// </summary>
        public static char Decimal(char typedChar) { if (char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.') return typedChar; return '\0'; }
        /// <summary>
        /// Filename text-box filter.
        /// Allows file name characters.
        /// </summary>
        public static char Filename(char typedChar) {
            // Letters and digits are accepted first, so nothing below can reject them.
            if (char.IsLetterOrDigit(typedChar)) return typedChar; // alphanumerics
            // Control characters include tab, newline and null, so the tab and switch cases for
            // those below never match after this line.
            if (char.IsControl(typedChar)) return '\x0000'; // control characters
            if (typedChar == '\t') return '\x0000'; // tabs
            // Everything not caught above passes through, including spaces, dots and non-Latin
            // symbols.
            switch (typedChar) {
                // Any of these returns the null character, the same rejection marker the other
                // filters use.
                case '/': case '?': case ':': case '*': // Win32 API invalid chars
                case '\"': case '<': case '>': case '|': // Win32 API invalid chars
                case '\\': case '\n': case '\0': // Win32 API partial path chars
                    return '\x0000';
                default: return typedChar;
            }
        }
    }
}

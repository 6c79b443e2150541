/*
 * Wraps a parsing token as a leaf of the script tree and classifies its text by looking only at
 * its characters. Each property inspects the text independently. Implicit conversions to and from
 * string let tokens stand in for plain text, with null mapping to null both ways.
 */
using System;
using Halfling.Parsing;

namespace Halfling.TreeData
{
    /// <summary>
    /// Represents a leaf node (terminal) in the parsed script tree.
    /// </summary>
    public class Token : Parsing.Token
    {

        public Token(){}

        public Token(string value)
            :base(value) {}

        public Token(string value, Position pos)
            : base(value, pos) { }

        /// <summary>
        /// Copies the text through the base token's string conversion and keeps its position.
        /// </summary>
        public Token(Parsing.Token token)
            :base((string)token, token.Position){ }

        /// <summary>
        /// Obtains whether the specified token is an insignificant token
        /// such as comments and whitespace
        /// </summary>
        public bool IsInsignificant
        {
            get
            {
                // The length test comes first, so value[0] is only read on non-empty text.
                return value.Length <= 0
                    || value[0] == ' '
                    || value[0] == '\n'
                    || value[0] == '\r'
                    || value[0] == '\t'
                    || value.StartsWith("/*")
                    || value.StartsWith("//");
            }
        }

        public bool IsQuotedString
        {
            get
            {
                // A single-character value " starts and ends with the quote, so it passes.
                return value.Length > 0
                    &&(value.StartsWith("\"") || value.StartsWith("@\""))
                    && value.EndsWith("\"");
            }
        }

        public bool IsIdentifier
        {
            get
            {
                // "_a1" passes, "1a" fails the digit check, "a-b" fails in the loop.
                if (value.Length > 0)
                {
                    if (char.IsDigit(value[0]))
                        return false;

                    foreach (char c in value)
                        if (!char.IsLetterOrDigit(c) && c != '_')
                            return false;

                    return true;
                }
                return false;
            }
        }

        public bool IsIndex
        {
            get
            {
                // Empty text has no characters to reject, so it counts as an index.
                foreach (char c in value)
                    if (!char.IsDigit(c))
                        return false;

                return true;
            }
        }

        public static implicit operator string(Token token)
        {
            return token != null ? token.value : null;
        }

        public static implicit operator Token(string str)
        {
            return str != null ? new Token(str) : null;
        }
    }
}

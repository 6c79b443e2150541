/*
 * Parse error for tree data that can carry the offending token and the file it came from, exposed
 * read-only through properties. Constructors that take no token or path leave both fields at their
 * default values.
 */
using System;
using Halfling.Parsing;

namespace Halfling.TreeData
{
    public class TreeParseException : ParseException
    {
        Token token;
        AbsolutePath filepath;
        internal TreeParseException() { }
        internal TreeParseException(string message) : base(message) { }
        internal TreeParseException(string message, Token token, AbsolutePath filepath) : base(message) { this.token = token; this.filepath = filepath; }
        internal TreeParseException(string message, Exception innerException) : base(message, innerException) { }
        internal TreeParseException(string message, Exception innerException, Token token, AbsolutePath filepath) : base(message, innerException) { this.token = token; this.filepath = filepath; }
        /// <summary>
        /// Builds the message from the formatted token text, the token's position and the file
        /// path, then passes it to the three-argument constructor so that both fields are stored.
        /// </summary>
        internal TreeParseException(Token token, AbsolutePath filepath) : this("Unexpected token " + StringTools.FormatString((string)token, true) + " at position " + token.Position + " in file \"" + (string)(Path)filepath + "\".", token, filepath) { }

        public Token Token { get { return token; } }
        public AbsolutePath FilePath { get { return filepath; } }
    }
}

namespace Halfling.Parsing
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// <para>An input token as actually read from the input state e.g. for parsing.</para>
    /// </summary>
    /// <remarks>
    /// <para>The Token class contains a string and the position at which that string begins in the input stream.</para>
    /// </remarks>
    [DebuggerDisplay("{value} {pos}")]
    public class Token
    {
        /// <summary>
        /// <para>The actual input value read from the stream of an InputState.</para>
        /// </summary>
        protected readonly string value;

        /// <summary>
        /// <para>The position of the beginning of this input in the input stream.</para>
        /// </summary>
        protected readonly Position pos;

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// </summary>
        public Token()
        {
            // An empty value means end of file, so this constructor makes an end-of-file token at
            // position (0, 0).
            this.value = "";
            this.pos = default(Position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// </summary>
        /// <remarks>This constructor builds a Token out of the string provided.  It always sets the
        /// position to the default position.</remarks>
        /// <param name="value">The value of this Token.</param>
        public Token(string value)
        {
            // value must not be null, because Length and IsEndOfFile read value.Length.
            this.value = value;
            this.pos = default(Position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// </summary>
        /// <param name="value">The value of this Token.</param>
        /// <param name="pos">The position of this Token.</param>
        public Token(string value, Position pos)
        {
            this.value = value;
            this.pos = pos;
        }

        /// <summary>
        /// Gets a value indicating if this token is the last token in a given stream.
        /// </summary>
        public bool IsEndOfFile
        {
            get
            {
                // Any zero-length value counts as end of file, including a token made from an
                // empty string.
                return this.value.Length == 0;
            }
        }

        /// <summary>
        /// Gets the length of this token.
        /// </summary>
        public int Length
        {
            get
            {
                return this.value.Length;
            }
        }

        /// <summary>
        /// Gets the position of this Token in the input stream.
        /// </summary>
        public Position Position
        {
            get
            {
                return this.pos;
            }
        }

        /// <summary>
        /// <para>Will return the null string if token is null, avoiding a null reference exception.</para>
        /// </summary>
        /// <param name="token">The Token to convert into a string.</param>
        /// <returns>The value of the Token, or null for a null Token object.</returns>
        public static implicit operator string(Token token)
        {
            // Null maps to null in both conversions, so a null passes through without creating a
            // Token.
            if (token == null)
            {
                return null;
            }
            else
            {
                return token.value;
            }
        }

        /// <summary>
        /// <para>Creates a new Token using the default position and the string provided.</para>
        /// </summary>
        /// <remarks>This is the same as calling the constructor with one parameter so as to easily
        /// convert to string instances where needed.</remarks>
        /// <param name="str">The value of this Token.</param>
        /// <returns>A token created using the default position and str supplied.</returns>
        public static implicit operator Token(string str)
        {
            if (str == null)
            {
                return null;
            }
            else
            {
                // Conversion from a string keeps no position. The token gets default(Position),
                // which is (0, 0) and not Position.Initial.
                return new Token(str);
            }
        }

        /// <summary>
        /// <para>The String representation of the Token instance, used as a shortcut where
        /// a Token is used instead of a string. It cannot be overridden.</para>
        /// </summary>
        /// <returns>Returns the string representation of the token.</returns>
        public sealed override string ToString()
        {
            // Returns the raw value unchanged. Sealing keeps string conversion and ToString in
            // agreement for all subclasses.
            return this.value;
        }
    }
}

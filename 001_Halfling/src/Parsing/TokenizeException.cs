namespace Halfling.Parsing
{
    /// <summary>
    /// Represents an error in the parsing of a single Token, possibly due to the input data.
    /// </summary>
    public class TokenizeException : ParseException
    {
        private int input;

        private Position pos;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenizeException"/> class.
        /// </summary>
        /// <param name="input">The value of the input that caused the error.</param>
        /// <param name="pos">The position of said input.</param>
        public TokenizeException(int input, Position pos) : base("An unexpected character (" + input + ") was found at position " + pos + " while parsing the stream.")
        {
            // The message built above shows input as its integer value rather than as a character,
            // and shows pos in Position.ToString form.
            this.input = input;
            this.pos = pos;
        }

        /// <summary>
        /// The input that caused the error.
        /// </summary>
        public int Input
        {
            get
            {
                return this.input;
            }
        }

        /// <summary>
        /// The position in the input stream that caused the error.
        /// </summary>
        public Position Position
        {
            get
            {
                return this.pos;
            }
        }
    }
}

namespace Halfling.Parsing
{
    using System;
    using System.Linq;

    /// <summary>
    /// Represents a position of a character the input stream.
    /// </summary>
    public struct Position
    {
        /// <summary>
        /// The position of initial character of the input stream.
        /// </summary>
        public static readonly Position Initial = new Position(1, 1);

        /// <summary>
        /// <para>The line index of the input stream, counted from 1.</para>
        /// </summary>
        public readonly int Line;

        /// <summary>
        /// <para>The column index relative to the row this character belongs to, counted from 1.</para>
        /// </summary>
        public readonly int Char;

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> struct.
        /// </summary>
        /// <param name="line">The value of Line.</param>
        /// <param name="cha">The value of Char.</param>
        public Position(int line, int cha)
        {
            // Values are not validated. Initial is (1, 1), while default(Position) is (0, 0),
            // which Token uses when no position is given.
            this.Line = line;
            this.Char = cha;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "{Line=" + Line + ",Char=" + Char + "}";
        }

        /// <summary>
        /// Gets the next position after this.
        /// </summary>
        /// <param name="input">The value to preceed.</param>
        /// <returns>The value of the next position in the input stream.</returns>
        public Position Advance(char input)
        {
            // Only '\n' starts a new line. For example, (3, 7) advanced by '\n' gives (4, 1), and
            // a '\r' before it just moves Char on by one.
            if (input == '\n')
            {
                return new Position(this.Line + 1, 1);
            }

            return new Position(this.Line, this.Char + 1);
        }
    }
}

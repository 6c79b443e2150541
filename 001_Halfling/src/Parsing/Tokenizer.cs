namespace Halfling.Parsing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Splits a character stream into tokens by running a <see cref="TokenizerFSM"/> once per token.
    /// </summary>
    /// <remarks>
    /// Each character read moves the machine from its current state to the target its state gives.
    /// The target's task then adds the character to the token or gives it back. A target of
    /// <see cref="Transition.Return"/> ends the token and leaves the character unread;
    /// <see cref="Transition.Error"/> throws a <see cref="TokenizeException"/>.
    /// </remarks>
    public class Tokenizer
    {
        private readonly StreamReader stream;

        private readonly TokenizerFSM fsm;

        /// <summary>
        /// Characters given back, with their positions; the top is read next.
        /// </summary>
        private readonly Stack<KeyValuePair<int, Position>> pushedBack = new Stack<KeyValuePair<int, Position>>();

        /// <summary>
        /// The position of the next character of the stream.
        /// </summary>
        private Position pos;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tokenizer"/> class, starting at line 1, column 1.
        /// </summary>
        /// <param name="stream">The input.</param>
        /// <param name="fsm">The state machine.</param>
        public Tokenizer(StreamReader stream, TokenizerFSM fsm)
            : this(stream, Position.Initial, fsm)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tokenizer"/> class.
        /// </summary>
        /// <param name="stream">The input.</param>
        /// <param name="pos">The position of the first character of the input.</param>
        /// <param name="fsm">The state machine.</param>
        public Tokenizer(StreamReader stream, Position pos, TokenizerFSM fsm)
        {
            this.stream = stream;
            this.pos = pos;
            this.fsm = fsm;
        }

        /// <summary>
        /// Gets the input stream.
        /// </summary>
        public StreamReader Stream
        {
            get
            {
                return this.stream;
            }
        }

        /// <summary>
        /// Reads the next token.
        /// </summary>
        /// <returns>The token, with the position of its first character; an empty token at the end of the input.</returns>
        /// <exception cref="TokenizeException">The machine reached <see cref="Transition.Error"/>.</exception>
        public Token Read()
        {
            StringBuilder value = new StringBuilder();
            List<Position> positions = new List<Position>();
            Position start = this.peekPosition();
            int state = 0;

            while (true)
            {
                Position charPos;
                int input = this.readChar(out charPos);
                int target = this.fsm[state].Next(input);

                if (target == Transition.Return)
                {
                    this.unreadChar(input, charPos);
                    return new Token(value.ToString(), start);
                }

                if (target == Transition.Error)
                {
                    throw new TokenizeException(input, charPos);
                }

                if (this.fsm[target].Task == Task.Add)
                {
                    if (input >= 0)
                    {
                        value.Append((char)input);
                        positions.Add(charPos);
                    }
                }
                else
                {
                    this.unreadChar(input, charPos);
                    if (value.Length > 0)
                    {
                        int last = value.Length - 1;
                        this.unreadChar(value[last], positions[last]);
                        value.Length = last;
                        positions.RemoveAt(last);
                    }
                }

                state = target;
            }
        }

        private Position peekPosition()
        {
            return this.pushedBack.Count > 0 ? this.pushedBack.Peek().Value : this.pos;
        }

        private int readChar(out Position charPos)
        {
            if (this.pushedBack.Count > 0)
            {
                KeyValuePair<int, Position> pair = this.pushedBack.Pop();
                charPos = pair.Value;
                return pair.Key;
            }

            charPos = this.pos;
            int input = this.stream.Read();
            if (input >= 0)
            {
                this.pos = this.pos.Advance((char)input);
            }

            return input;
        }

        private void unreadChar(int input, Position charPos)
        {
            // The end of the input is not stored; the stream gives it again.
            if (input >= 0)
            {
                this.pushedBack.Push(new KeyValuePair<int, Position>(input, charPos));
            }
        }
    }
}

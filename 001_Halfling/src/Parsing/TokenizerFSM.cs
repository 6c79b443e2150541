namespace Halfling.Parsing
{
    /// <summary>
    /// The state machine that a <see cref="Tokenizer"/> runs for each token. State 0 is the start.
    /// </summary>
    public class TokenizerFSM
    {
        private readonly State[] states;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenizerFSM"/> class.
        /// </summary>
        /// <param name="states">The states; transition targets are indices into this array.</param>
        public TokenizerFSM(State[] states)
        {
            this.states = states;
        }

        /// <summary>
        /// Gets the state with the given index.
        /// </summary>
        /// <param name="index">The index of the state.</param>
        /// <returns>The state.</returns>
        public State this[int index]
        {
            get
            {
                return this.states[index];
            }
        }
    }
}

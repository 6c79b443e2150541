namespace Halfling.Parsing
{
    /// <summary>
    /// A state of a <see cref="TokenizerFSM"/>: its task and where each input leads from it.
    /// </summary>
    public class State
    {
        private readonly Task task;

        private readonly int defaultTarget;

        private readonly int eofTarget;

        private readonly Transition[] transitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="State"/> class.
        /// </summary>
        /// <param name="task">What to do with the character that leads into this state.</param>
        /// <param name="defaultTarget">The target for a character that no transition accepts.</param>
        /// <param name="eofTarget">The target at the end of the input.</param>
        /// <param name="transitions">The transitions, tried in order; the first that accepts wins.</param>
        public State(Task task, int defaultTarget, int eofTarget, params Transition[] transitions)
        {
            this.task = task;
            this.defaultTarget = defaultTarget;
            this.eofTarget = eofTarget;
            this.transitions = transitions ?? new Transition[0];
        }

        /// <summary>
        /// Gets what this state does with the character that leads into it.
        /// </summary>
        public Task Task
        {
            get
            {
                return this.task;
            }
        }

        /// <summary>
        /// Gets the target state of the given input from this state.
        /// </summary>
        /// <param name="input">The character read, or -1 at the end of the input.</param>
        /// <returns>A state index, <see cref="Transition.Return"/> or <see cref="Transition.Error"/>.</returns>
        public int Next(int input)
        {
            if (input < 0)
            {
                return this.eofTarget;
            }

            foreach (Transition transition in this.transitions)
            {
                if (transition.Rule(input))
                {
                    return transition.Target;
                }
            }

            return this.defaultTarget;
        }
    }
}

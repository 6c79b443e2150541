namespace Halfling.Parsing
{
    using System.Linq;

    /// <summary>
    /// Represents a movement from one state to another, with the requirement to pass the given TransitionRule.
    /// </summary>
    public struct Transition
    {
        /// <summary>
        /// Represents the error transition.
        /// </summary>
        public const int Error = -2;

        /// <summary>
        /// Represents the return transition.
        /// </summary>
        public const int Return = -1;

        /// <summary>
        /// Targets -1 and -2 carry the special meanings of Return and Error. A default(Transition)
        /// targets state 0.
        /// </summary>
        private TransitionRule rule;

        /// <summary>
        /// Read-only through Target; a Transition cannot change after it is constructed.
        /// </summary>
        private int target;

        /// <summary>
        /// Initializes a new instance of the <see cref="Transition"/> struct.
        /// </summary>
        /// <param name="rule">The requirements to meet before performing the transition.</param>
        /// <param name="target">The target state after performing the transition.</param>
        public Transition(TransitionRule rule, int target)
        {
            this.rule = rule;
            this.target = target;
        }

        /// <summary>
        /// Gets the requirements to meet before performing the transition.
        /// </summary>
        public TransitionRule Rule
        {
            get
            {
                return this.rule;
            }
        }

        /// <summary>
        /// Gets the target state after performing the transition.
        /// </summary>
        public int Target
        {
            get
            {
                return this.target;
            }
        }
    }
}

namespace Halfling.Parsing
{
    /// <summary>
    /// What a state of a <see cref="TokenizerFSM"/> does with the character that leads into it.
    /// </summary>
    public enum Task
    {
        /// <summary>
        /// The character is appended to the current token.
        /// </summary>
        Add,

        /// <summary>
        /// The character is not used, and the last character added to the token is taken off
        /// again. Both go back to the input, to be read again.
        /// </summary>
        Back
    }
}

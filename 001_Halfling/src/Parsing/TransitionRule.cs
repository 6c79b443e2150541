namespace Halfling.Parsing
{
    /// <summary>
    /// Decides whether a transition applies to the given input character.
    /// </summary>
    /// <param name="input">The character read, as an int.</param>
    /// <returns><c>true</c> if the transition is taken.</returns>
    public delegate bool TransitionRule(int input);
}

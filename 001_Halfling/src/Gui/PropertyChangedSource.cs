namespace Halfling.Gui
{
    /// <summary>
    /// Who caused a property to change: code calling the public API, the control's own layout or
    /// bookkeeping, or the user through input.
    /// </summary>
    public enum PropertyChangedSource
    {
        API,
        Auto,
        User
    }
}

namespace Halfling.Gui
{
    /// <summary>
    /// The side of a check button on which its check box is drawn.
    /// </summary>
    public enum CheckPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }
}

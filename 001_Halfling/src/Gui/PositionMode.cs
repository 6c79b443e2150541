namespace Halfling.Gui
{
    /// <summary>
    /// Where a control places itself within the bounds its parent gives it. None leaves it where
    /// it is, Fill takes the whole bounds.
    /// </summary>
    public enum PositionMode
    {
        None,
        Fill,
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}

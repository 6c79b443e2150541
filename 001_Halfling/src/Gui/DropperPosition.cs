namespace Halfling.Gui
{
    /// <summary>
    /// The side of a drop button on which its dropper is drawn.
    /// </summary>
    public enum DropperPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// How a drop button places its target: not at all, moved next to the button above or below
    /// (or left or right), or moved there and sized to the space on that side.
    /// </summary>
    public enum DropTargetPositionMode
    {
        None,
        AutoLocateTopBottom,
        AutoLocateLeftRight,
        AutoPositionTopBottom,
        AutoPositionLeftRight
    }
}

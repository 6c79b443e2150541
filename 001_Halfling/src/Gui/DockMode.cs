namespace Halfling.Gui
{
    /// <summary>
    /// The edge of a docking box's remaining area that a child takes, or Fill for all of it.
    /// </summary>
    public enum DockMode
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        Fill
    }
}

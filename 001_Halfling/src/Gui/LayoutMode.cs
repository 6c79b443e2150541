namespace Halfling.Gui
{
    /// <summary>
    /// How a box arranges its children.
    /// </summary>
    public enum LayoutMode
    {
        None,
        Docking,
        Positioned,
        Stretched,
        Tiled
    }

    /// <summary>
    /// The direction in which a stretched layout stacks its children.
    /// </summary>
    public enum LayoutStretchedMode
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }

    /// <summary>
    /// The corner a tiled layout starts from and the direction in which it fills a row or column.
    /// </summary>
    public enum LayoutTiledMode
    {
        TopLeftHorizontal,
        TopLeftVertical,
        TopRightHorizontal,
        TopRightVertical,
        BottomLeftHorizontal,
        BottomLeftVertical,
        BottomRightHorizontal,
        BottomRightVertical
    }
}

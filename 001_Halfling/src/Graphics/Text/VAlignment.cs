namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Where a block of text lines sits up and down its box.
    /// </summary>
    public enum VAlignment
    {
        Top,
        Center,
        Bottom,
    }
}

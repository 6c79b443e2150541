namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Where lines of text sit across their box.
    /// </summary>
    public enum HAlignment
    {
        Left,
        Center,
        Right,
    }
}

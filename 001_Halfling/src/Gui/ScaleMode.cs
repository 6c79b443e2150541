namespace Halfling.Gui
{
    /// <summary>
    /// How a gui master maps its design size to the screen: not at all, stretched to fit, or only
    /// shrunk when the screen is smaller.
    /// </summary>
    public enum ScaleMode
    {
        None,
        Scale,
        Downscale
    }
}

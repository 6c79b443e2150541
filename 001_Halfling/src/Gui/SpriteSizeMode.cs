namespace Halfling.Gui
{
    /// <summary>
    /// How a control's state sprite is fitted to its inner area: at its own size, enlarged keeping
    /// its aspect ratio, or stretched.
    /// </summary>
    public enum SpriteSizeMode
    {
        None,
        Enlarge,
        Stretch
    }
}

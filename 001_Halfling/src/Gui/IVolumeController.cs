namespace Halfling.Gui
{
    /// <summary>
    /// Supplies the volume factor for gui sounds.
    /// </summary>
    public interface IVolumeController
    {
        double Volume { get; }
    }
}

namespace Halfling.Gui
{
    /// <summary>
    /// Contains a constant loudness.
    /// </summary>
    public class ConstantVolumeController : IVolumeController
    {
        /// <summary>
        /// The volume constant.
        /// </summary>
        public double Volume { get; private set; }

        /// <summary>
        /// Make a constant <see cref="IVolumeController"/>.
        /// </summary>
        /// <param name="volume">The constant volume.</param>
        public ConstantVolumeController(double volume)
        {
            // Stored as given, with no range check.
            Volume = volume;
        }
    }
}

namespace Halfling.Audio
{
    /// <summary>
    /// Creates sounds from files.
    /// </summary>
    public interface ISoundFactory
    {
        /// <summary>
        /// Creates the sound for a file; null for a null or empty name.
        /// </summary>
        Sound Create(string filename);
    }
}

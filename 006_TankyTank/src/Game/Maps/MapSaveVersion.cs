namespace TankyTank.Game.Maps
{
    /// <summary>
    /// Different versions of map files. If/when you add to this, be sure to verify the map editor works correctly with it!
    /// </summary>
    /// <remarks>
    /// Be sure to keep <seealso cref="Current"/> up-to-date!
    /// </remarks>
    internal enum MapSaveVersion
    {
        /// <summary>
        /// Values are stored in map files, so existing entries must keep their numbers.
        /// </summary>
        v0_4_0 = 0,
        v0_4_2 = 1,
        v0_6_0 = 2,
        v0_8_2 = 3,
        v0_9_3 = 4,
        v0_10_0 = 5,
        v0_10_2 = 6,

        /// <summary>
        /// Update when adding a newer version.
        /// </summary>
        Current = v0_10_2, // The latest version
    }
}

namespace Halfling.Application
{
    /// <summary>
    /// How the Controller shows debug information.
    /// </summary>
    public enum DebugMode
    {
        /// <summary>
        /// No debug text.
        /// </summary>
        None = 0,

        /// <summary>
        /// The frame rate in the top left corner.
        /// </summary>
        FpsInCorner,

        /// <summary>
        /// The frame rate next to the cursor.
        /// </summary>
        FpsFollowsCursor,

        /// <summary>
        /// The debug text of the controller, its devices and its states.
        /// </summary>
        Full,
    }
}

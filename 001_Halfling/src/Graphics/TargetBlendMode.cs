namespace Halfling.Graphics
{
    /// <summary>
    /// How a drawn colour (the source) is merged with the colour already in the render target
    /// (the destination).
    /// </summary>
    public enum TargetBlendMode
    {
        /// <summary>
        /// Source over destination, weighted by the source alpha.
        /// </summary>
        BlendAlpha,

        /// <summary>
        /// The source replaces the destination.
        /// </summary>
        ReplaceNoBlend,

        /// <summary>
        /// Source plus destination.
        /// </summary>
        Add,

        /// <summary>
        /// Destination minus source.
        /// </summary>
        SubtractSourceFromDest,

        /// <summary>
        /// Source minus destination.
        /// </summary>
        SubtractDestFromSource,

        /// <summary>
        /// Source times destination.
        /// </summary>
        Multiply,

        /// <summary>
        /// The smaller of source and destination, per channel.
        /// </summary>
        Minimum,

        /// <summary>
        /// The larger of source and destination, per channel.
        /// </summary>
        Maximum,
    }
}

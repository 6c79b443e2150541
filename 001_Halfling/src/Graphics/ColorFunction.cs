namespace Halfling.Graphics
{
    /// <summary>
    /// How the result of the texture stage is combined with the interpolated vertex colour.
    /// </summary>
    public enum ColorFunction
    {
        /// <summary>
        /// The texture stage result alone.
        /// </summary>
        TextureFunction,

        /// <summary>
        /// The vertex colour alone.
        /// </summary>
        InterpolatedColor,

        /// <summary>
        /// The sum of both.
        /// </summary>
        Add,

        /// <summary>
        /// The texture stage result minus the vertex colour, clamped at 0.
        /// </summary>
        SubtractFromTextureFunction,

        /// <summary>
        /// The vertex colour minus the texture stage result, clamped at 0.
        /// </summary>
        SubtractFromInterpolatedColor,

        /// <summary>
        /// The product of both (the usual tinting).
        /// </summary>
        Multiply,
    }
}

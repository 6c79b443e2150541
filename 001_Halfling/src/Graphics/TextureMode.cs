namespace Halfling.Graphics
{
    /// <summary>
    /// How a texture is sampled when it is drawn larger or smaller than its source.
    /// </summary>
    public enum TextureMode
    {
        /// <summary>
        /// The nearest texel is taken, so pixels stay sharp.
        /// </summary>
        Point,

        /// <summary>
        /// Neighbouring texels are blended (bilinear filtering).
        /// </summary>
        Filtered,
    }
}

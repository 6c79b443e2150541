namespace Halfling.Graphics
{
    /// <summary>
    /// How the texture stage combines the first and second textures.
    /// </summary>
    public enum TextureFunction
    {
        /// <summary>
        /// The first texture alone.
        /// </summary>
        Texture,

        /// <summary>
        /// The second texture alone.
        /// </summary>
        Texture2,

        /// <summary>
        /// The two textures mixed by the blend factor: 0 gives the first, 255 the second.
        /// </summary>
        BlendByFactor,

        /// <summary>
        /// The sum of both textures.
        /// </summary>
        Add,

        /// <summary>
        /// The first texture minus the second, clamped at 0.
        /// </summary>
        SubtractTexture2FromTexture,

        /// <summary>
        /// The second texture minus the first, clamped at 0.
        /// </summary>
        SubtractTextureFromTexture2,

        /// <summary>
        /// The product of both textures.
        /// </summary>
        Multiply,
    }
}

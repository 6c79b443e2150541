using Halfling.Graphics;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Holds a tile's draw info.
    /// </summary>
    public struct TileDrawInfo
    {
        /// <summary>
        /// The tile's position and UV coordinates.
        /// </summary>
        public Quad Quad;

        /// <summary>
        /// The texture used to draw the tile.
        /// </summary>
        public Texture Texture;

        /// <summary>
        /// Indicates the texture mode used to draw the tile.
        /// </summary>
        public TextureMode TextureMode;

        /// <summary>
        /// Creates a new TileDrawInfo.
        /// </summary>
        /// <param name="quad">The tile's position and UV coordinates.</param>
        /// <param name="texture">The texture used to draw the tile.</param>
        /// <param name="textureMode">Indicates the texture mode used to draw the tile.</param>
        public TileDrawInfo(Quad quad, Texture texture, TextureMode textureMode)
            : this()
        {
            // Every tile is later filed into a draw batch keyed by Texture and TextureMode, so
            // this pair must match a type in the map's tile set or the batch lookup throws.
            Quad = quad;
            Texture = texture;
            TextureMode = textureMode;
        }
    }
}

using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// A kind of tile a tile map can hold. Tiles with the same texture and texture mode are drawn
    /// in one batch.
    /// </summary>
    public interface ITileType
    {
        Texture Texture { get; }

        TextureMode TextureMode { get; }

        /// <summary>
        /// Makes the quad that draws this type over the given rect, or null if it draws nothing.
        /// </summary>
        TileDrawInfo? MakeDrawInfo(Rect tilePos);
    }
}

using Halfling.Graphics;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Adds a tile's quad to its batch and returns its index there.
    /// </summary>
    public delegate int PrepareTileCallback(TileDrawInfo drawInfo);

    /// <summary>
    /// Removes the quad at the index from the batch of the texture and mode.
    /// </summary>
    public delegate void RemoveTileCallback(Texture texture, TextureMode textureMode, int index);

    /// <summary>
    /// Inserts a tile's quad at the index of its batch.
    /// </summary>
    public delegate void InsertTileCallback(int index, TileDrawInfo drawInfo);

    /// <summary>
    /// Replaces the quad at the index of its batch.
    /// </summary>
    public delegate void ReplaceTileCallback(int index, TileDrawInfo drawInfo);

    /// <summary>
    /// Draws the quads of one batch from index low to high, both included.
    /// </summary>
    public delegate void DrawRangeCallback(Display dis, Texture texture, TextureMode textureMode, int low, int high);
}

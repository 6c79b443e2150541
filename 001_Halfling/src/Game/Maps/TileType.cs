/*
 * Tile type that draws one sprite. The sprite's texture and mode decide which batch a tile falls
 * in, and it yields a quad for the map only when the sprite's color has nonzero alpha. Equality
 * and hashing go by exact runtime type and sprite.
 */
using Halfling.Auto;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Game.Maps
{
    [AutoSerializable]
    [DeserializeOnce]
    [AutoPortableHashable]
    public class TileType : ITileType, System.IEquatable<ITileType>, System.IEquatable<TileType>
    {
        public ISprite Sprite { get; private set; }

        Texture ITileType.Texture
        {
            get { return Sprite.Texture; }
        }
        TextureMode ITileType.TextureMode
        {
            get { return Sprite.TextureMode; }
        }

        /// <summary>
        /// Creates a new instance of the TileType class.
        /// </summary>
        public TileType(ISprite sprite)
        {
            if (sprite == null)
                throw new System.ArgumentNullException("sprite");

            this.Sprite = sprite;
        }

        public override bool Equals(object obj)
        {
            return (obj is TileType) && Equals((TileType)obj);
        }
        /// <summary>
        /// Goes through Equals(object), so any ITileType that is not a TileType compares unequal.
        /// </summary>
        bool System.IEquatable<ITileType>.Equals(ITileType tileType)
        {
            return this.Equals((object)tileType);
        }
        public virtual bool Equals(TileType tileType)
        {
            // The GetType check stops a subclass instance from equalling a base instance that has
            // the same sprite.
            return tileType != null && GetType() == tileType.GetType()
                && Sprite.Equals(tileType.Sprite);
        }

        public override int GetHashCode()
        {
            return Sprite.GetHashCode();
        }

        /// <summary>
        /// Null for a fully transparent sprite is what TileMapNode treats as an invisible tile, one
        /// that gets no draw index.
        /// </summary>
        virtual public TileDrawInfo? MakeDrawInfo(Rect tilePos)
        {
            TileDrawInfo? tInfo;
            if (Sprite.Color.A > 0)
            {
                Quad tQuad = new Quad(tilePos, Sprite.Color, Sprite.Source);
                tInfo = new TileDrawInfo(tQuad, Sprite.Texture, Sprite.TextureMode);
            }
            else
                tInfo = null;
            return tInfo;
        }

        /// <summary>
        /// Draws a single tile straight to the display, setting the display state from the sprite
        /// first, outside the batched map path.
        /// </summary>
        virtual public void Draw(Display dis, Rect pos)
        {
            if (dis == null)
                throw new System.ArgumentNullException("dis");

            dis.State.SetTo(Sprite);
            Quad q = new Quad(pos, Sprite.Color, Sprite.Source);
            dis.Draw(ref q);
        }
    }
}

using System;
using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using System.Linq;
using DrawingPoint = System.Drawing.Point;

namespace Halfling.Cursors
{
    /// <summary>
    /// Represents a mouse cursor or pointer.
    /// </summary>
    [AutoSerializable]
    [DeserializeOnce]
    public class Cursor : ICursor, IEquatable<Cursor>
    {
        /// <summary>
        /// Gets or sets the sprite used to render the cursor.
        /// </summary>
        [Serial]
        public ISprite Sprite { get; set; }

        /// <summary>
        /// Gets or sets the direction of the cursor.
        /// </summary>
        [Serial]
        [Optional]
        public Direction Direction { get; set; }

        /// <summary>
        /// Gets or sets the offset from the cursor position to the top-left corner of the sprite.
        /// </summary>
        [Serial]
        [Optional]
        public Vector Offset { get; set; }

        /// <summary>
        /// Gets the dimensions of the cursor.
        /// </summary>
        public Vector Size
        {
            get { return (Sprite == null) ? Vector.Zero : Sprite.Size; }
        }

        /// <summary>
        /// Initializes a new instance of the Cursor class.
        /// </summary>
        public Cursor()
        {
            // The default cursor has a 32 by 32 white sprite with no texture and an empty source
            // rect.
            Sprite = new Sprite(null, TextureMode.Point, new IntColor(255, 255, 255), new Vector(32d, 32d), Rect.Zero);
            Direction = (Direction)0d;
            Offset = Vector.Zero;
        }

        /// <summary>
        /// Initializes a new instance of the Cursor class.
        /// </summary>
        /// <param name="sprite">The sprite used to render the cursor.</param>
        /// <param name="direction">The direction of the cursor.</param>
        /// <param name="offset">The offset from the cursor position to the top-left corner of the sprite.</param>
        public Cursor(ISprite sprite, Direction direction = new Direction(), Vector offset = new Vector())
        {
            Sprite = sprite;
            Direction = direction;
            Offset = offset;
        }

        /// <summary>
        /// Gets whether this object is equal to the specified object.
        /// </summary>
        /// <param name="obj">Another object to check for equality with this object.</param>
        public override bool Equals(object obj)
        {
            return (obj is Cursor) && Equals((Cursor)obj);
        }

        /// <summary>
        /// Gets whether this cursor is equal to the specified cursor.
        /// </summary>
        /// <param name="cursor">Another cursor to check for equality with this object.</param>
        public bool Equals(Cursor cursor)
        {
            return (
                (cursor != null) && object.Equals(Sprite, cursor.Sprite)
                && ((double)Direction == (double)cursor.Direction) && (Offset == cursor.Offset)
            );
        }

        /// <summary>
        /// Gets the hashcode for this cursor.
        /// </summary>
        public override int GetHashCode()
        {
            // A null sprite hashes to 0 so a cursor without a sprite can still be hashed, matching
            // the null check in Equals.
            return ((Sprite == null) ? 0 : Sprite.GetHashCode()) ^ Direction.GetHashCode() ^ Offset.GetHashCode();
        }

        /// <summary>
        /// Draws the cursor to the specified display at the specified location.
        /// </summary>
        /// <param name="loc">The location at which to draw the cursor.</param>
        /// <param name="dis">The destination display.</param>
        public void Draw(DrawingPoint loc, Display dis)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");

            if (Sprite != null)
            {
                // The display state must take the sprite before the quad is drawn, so the sprite's
                // texture settings apply to it.
                dis.State.SetTo(Sprite);
                
                // The pivot is the offset expressed as a fraction of the sprite size, so an offset
                // of (16, 16) on a 32 by 32 sprite gives (0.5, 0.5). A sprite of zero width or
                // height makes this a division by zero.
                Quad xiv = new Quad(GetDrawRect(loc), 0f, 0d, 0d, Direction,
                    new Vector(Offset.X / Sprite.Size.X, Offset.Y / Sprite.Size.Y),
                    Sprite.Color, Sprite.Source, Sprite.Source2);

                dis.Draw(ref xiv);
            }
        }

        /// <summary>
        /// Gets the draw rect for the cursor, using the specified top-left location.
        /// </summary>
        /// <param name="loc">The location to use.</param>
        public Rect GetDrawRect(DrawingPoint loc)
        {
            if (Sprite != null)
                return new Rect(loc.X - Offset.X, loc.Y - Offset.Y, Sprite.Size.X, Sprite.Size.Y);

            // With no sprite the rect keeps the offset position but has zero size, matching Size.
            return new Rect(loc.X - Offset.X, loc.Y - Offset.Y, 0, 0);
        }
    }
}

/*
 * Wraps a TextureMode enum value as an immutable scene property with value equality, ordering,
 * hashing and implicit conversions to and from TextureMode. Equality, hash and order all use the
 * enum value alone, which keeps them consistent with one another.
 */
using Halfling.Graphics;
using System;

namespace Halfling.Scene.Dim2
{
    public class TextureModeP : Property, IEquatable<TextureModeP>, IComparable, IComparable<TextureModeP>
    {
        public TextureMode Value
        {
            get;
            private set;
        }

        public TextureModeP(TextureMode value)
        {
            Value = value;
        }

        /// <summary>
        /// The default texture mode is Point.
        /// </summary>
        public static readonly TextureModeP Default = new TextureModeP(TextureMode.Point);

        public override bool Equals(object obj)
        {
            return (obj is TextureModeP) && Equals((TextureModeP)obj);
        }

        public bool Equals(TextureModeP textureModeP)
        {
            if (textureModeP == null)
            {
                return false;
            }
            return Value == textureModeP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // The cast fails with InvalidCastException for other types; null reaches CompareTo and
            // throws ArgumentNullException.
            return CompareTo((TextureModeP)obj);
        }

        public int CompareTo(TextureModeP textureModeP)
        {
            if (textureModeP == null)
            {
                throw new ArgumentNullException("textureModeP");
            }
            // Returns negative, zero or positive as this mode's underlying number is below, equal
            // to or above the other's.
            return Value.CompareTo(textureModeP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(TextureModeP textureModeP1, TextureModeP textureModeP2)
        {
            if ((object)textureModeP1 != null)
            {
                // With a non-null left side, the result comes from Equals, which returns false
                // when the right side is null.
                return textureModeP1.Equals(textureModeP2);
            }
            else
            {
                return (object)textureModeP2 == null;
            }
        }

        public static bool operator !=(TextureModeP textureModeP1, TextureModeP textureModeP2)
        {
            return !(textureModeP1 == textureModeP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator TextureModeP(TextureMode value)
        {
            return new TextureModeP(value);
        }

        public static implicit operator TextureMode(TextureModeP textureModeP)
        {
            // Throws NullReferenceException for a null wrapper.
            return textureModeP.Value;
        }
    }
}

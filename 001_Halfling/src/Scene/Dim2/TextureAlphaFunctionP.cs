/*
 * Wraps a TextureFunction value as an immutable scene property with value equality, ordering,
 * hashing and implicit conversions. It holds the same enum type and default as TextureFunctionP,
 * but Equals(object) tests for this type. A TextureAlphaFunctionP therefore never equals a
 * TextureFunctionP holding the same value.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class TextureAlphaFunctionP : Property, IEquatable<TextureAlphaFunctionP>, IComparable, IComparable<TextureAlphaFunctionP>
    {
        public TextureFunction Value
        {
            get;
            private set;
        }

        public TextureAlphaFunctionP(TextureFunction value)
        {
            Value = value;
        }

        /// <summary>
        /// The default function is TextureFunction.Texture.
        /// </summary>
        public static readonly TextureAlphaFunctionP Default = new TextureAlphaFunctionP(TextureFunction.Texture);

        public override bool Equals(object obj)
        {
            return (obj is TextureAlphaFunctionP) && Equals((TextureAlphaFunctionP)obj);
        }

        public bool Equals(TextureAlphaFunctionP textureAlphaFunctionP)
        {
            if (textureAlphaFunctionP == null)
            {
                return false;
            }
            // Enum equality: wrappers match when they hold the same member.
            return Value == textureAlphaFunctionP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((TextureAlphaFunctionP)obj);
        }

        public int CompareTo(TextureAlphaFunctionP textureAlphaFunctionP)
        {
            if (textureAlphaFunctionP == null)
            {
                // Null cannot be ordered and raises ArgumentNullException.
                throw new ArgumentNullException("textureAlphaFunctionP");
            }
            // Orders by the enum's underlying numeric value, not by member name.
            return Value.CompareTo(textureAlphaFunctionP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(TextureAlphaFunctionP textureAlphaFunctionP1, TextureAlphaFunctionP textureAlphaFunctionP2)
        {
            if ((object)textureAlphaFunctionP1 != null)
            {
                return textureAlphaFunctionP1.Equals(textureAlphaFunctionP2);
            }
            else
            {
                // When the left side is null, the result is true only when the right side is also
                // null.
                return (object)textureAlphaFunctionP2 == null;
            }
        }

        public static bool operator !=(TextureAlphaFunctionP textureAlphaFunctionP1, TextureAlphaFunctionP textureAlphaFunctionP2)
        {
            return !(textureAlphaFunctionP1 == textureAlphaFunctionP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator TextureAlphaFunctionP(TextureFunction value)
        {
            return new TextureAlphaFunctionP(value);
        }

        public static implicit operator TextureFunction(TextureAlphaFunctionP textureAlphaFunctionP)
        {
            // Converting a null wrapper throws NullReferenceException.
            return textureAlphaFunctionP.Value;
        }
    }
}

/*
 * Wraps a possibly null Texture array as a scene property with reference-based equality, hashing
 * and implicit conversions. It behaves like Textures2P but is a distinct type, so the two never
 * compare equal through Equals(object).
 */
using Halfling.Graphics;
using System;

namespace Halfling.Scene.Dim2
{
    public class TexturesP : Property, IEquatable<TexturesP>
    {
        public Texture[] Value
        {
            get;
            private set;
        }

        public TexturesP(Texture[] value)
        {
            Value = value;
        }

        /// <summary>
        /// Default holds a null array, which hashes to 0.
        /// </summary>
        public static readonly TexturesP Default = new TexturesP(null);

        public override bool Equals(object obj)
        {
            return (obj is TexturesP) && Equals((TexturesP)obj);
        }

        public bool Equals(TexturesP texturesP)
        {
            if (texturesP == null)
            {
                return false;
            }
            // Equal only for the same array instance or when both are null; separate arrays with
            // identical contents are not equal.
            return Value == texturesP.Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public static bool operator ==(TexturesP texturesP1, TexturesP texturesP2)
        {
            if ((object)texturesP1 != null)
            {
                return texturesP1.Equals(texturesP2);
            }
            else
            {
                return (object)texturesP2 == null;
            }
        }

        public static bool operator !=(TexturesP texturesP1, TexturesP texturesP2)
        {
            return !(texturesP1 == texturesP2);
        }

        public override string ToString()
        {
            // Prints null for a missing array; otherwise it prints the array's type name.
            return Value == null ? "null" : Value.ToString();
        }

        public static implicit operator TexturesP(Texture[] value)
        {
            return new TexturesP(value);
        }

        public static implicit operator Texture[](TexturesP texturesP)
        {
            return texturesP.Value;
        }
    }
}

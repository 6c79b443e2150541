/*
 * Wraps a TextureFunction enum value as an immutable scene property with value equality, ordering,
 * hashing and implicit conversions both ways. Value is assigned only in the constructor, so a
 * wrapper never changes after creation, and the shared Default can be reused freely.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class TextureFunctionP : Property, IEquatable<TextureFunctionP>, IComparable, IComparable<TextureFunctionP>
    {
        public TextureFunction Value
        {
            get;
            private set;
        }

        public TextureFunctionP(TextureFunction value)
        {
            Value = value;
        }

        /// <summary>
        /// The default function is TextureFunction.Texture.
        /// </summary>
        public static readonly TextureFunctionP Default = new TextureFunctionP(TextureFunction.Texture);

        public override bool Equals(object obj)
        {
            return (obj is TextureFunctionP) && Equals((TextureFunctionP)obj);
        }

        public bool Equals(TextureFunctionP textureFunctionP)
        {
            // This goes through the overloaded ==, whose object casts stop recursion, and yields
            // false for a null argument.
            if (textureFunctionP == null)
            {
                return false;
            }
            return Value == textureFunctionP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // Other types throw InvalidCastException; null passes the cast and then fails the
            // check below.
            return CompareTo((TextureFunctionP)obj);
        }

        public int CompareTo(TextureFunctionP textureFunctionP)
        {
            if (textureFunctionP == null)
            {
                throw new ArgumentNullException("textureFunctionP");
            }
            // Enum CompareTo compares underlying numbers, so members declared with larger values
            // sort later.
            return Value.CompareTo(textureFunctionP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(TextureFunctionP textureFunctionP1, TextureFunctionP textureFunctionP2)
        {
            if ((object)textureFunctionP1 != null)
            {
                return textureFunctionP1.Equals(textureFunctionP2);
            }
            else
            {
                return (object)textureFunctionP2 == null;
            }
        }

        public static bool operator !=(TextureFunctionP textureFunctionP1, TextureFunctionP textureFunctionP2)
        {
            return !(textureFunctionP1 == textureFunctionP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator TextureFunctionP(TextureFunction value)
        {
            // Each implicit conversion allocates a new wrapper, which still equals others holding
            // the same function.
            return new TextureFunctionP(value);
        }

        public static implicit operator TextureFunction(TextureFunctionP textureFunctionP)
        {
            return textureFunctionP.Value;
        }
    }
}

/*
 * Wraps a possibly null Texture array as a scene property. Arrays have no == overload, so equality
 * and hash follow the array reference, and two arrays with the same textures in the same order are
 * still unequal. The array is stored as given, not copied, so changes made through other
 * references show up in Value.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class Textures2P : Property, IEquatable<Textures2P>
    {
        public Texture[] Value
        {
            get;
            private set;
        }

        public Textures2P(Texture[] value)
        {
            Value = value;
        }

        /// <summary>
        /// Default holds no array, so new Textures2P(null) equals it.
        /// </summary>
        public static readonly Textures2P Default = new Textures2P(null);

        public override bool Equals(object obj)
        {
            return (obj is Textures2P) && Equals((Textures2P)obj);
        }

        public bool Equals(Textures2P textures2P)
        {
            if (textures2P == null)
            {
                return false;
            }
            return Value == textures2P.Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public static bool operator ==(Textures2P textures2P1, Textures2P textures2P2)
        {
            if ((object)textures2P1 != null)
            {
                return textures2P1.Equals(textures2P2);
            }
            else
            {
                return (object)textures2P2 == null;
            }
        }

        public static bool operator !=(Textures2P textures2P1, Textures2P textures2P2)
        {
            return !(textures2P1 == textures2P2);
        }

        public override string ToString()
        {
            // A non-null array prints its type name, not its elements.
            return Value == null ? "null" : Value.ToString();
        }

        public static implicit operator Textures2P(Texture[] value)
        {
            return new Textures2P(value);
        }

        public static implicit operator Texture[](Textures2P textures2P)
        {
            // Converting a null wrapper throws NullReferenceException.
            return textures2P.Value;
        }
    }
}

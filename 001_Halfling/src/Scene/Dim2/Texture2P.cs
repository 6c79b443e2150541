/*
 * Wraps a possibly null Texture as a scene property whose equality is reference identity of the
 * texture. Both the equality check and the null test in GetHashCode cast to object, so any ==
 * defined for Texture is bypassed. Two wrappers match only when they hold the same texture
 * instance or both hold null.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class Texture2P : Property, IEquatable<Texture2P>
    {
        public Texture Value
        {
            get;
            private set;
        }

        public Texture2P(Texture value)
        {
            Value = value;
        }

        /// <summary>
        /// Default holds no texture, so new Texture2P(null) == Default is true.
        /// </summary>
        public static readonly Texture2P Default = new Texture2P(null);

        public override bool Equals(object obj)
        {
            return (obj is Texture2P) && Equals((Texture2P)obj);
        }

        public bool Equals(Texture2P texture2P)
        {
            if (texture2P == null)
            {
                return false;
            }
            return (object)Value == (object)texture2P.Value;
        }

        public override int GetHashCode()
        {
            return (object)Value == null ? 0 : Value.GetHashCode();
        }

        public static bool operator ==(Texture2P texture2P1, Texture2P texture2P2)
        {
            if ((object)texture2P1 != null)
            {
                return texture2P1.Equals(texture2P2);
            }
            else
            {
                return (object)texture2P2 == null;
            }
        }

        public static bool operator !=(Texture2P texture2P1, Texture2P texture2P2)
        {
            return !(texture2P1 == texture2P2);
        }

        public override string ToString()
        {
            // Prints null when no texture is set; otherwise it prints the texture's own text.
            return Value == null ? "null" : Value.ToString();
        }

        public static implicit operator Texture2P(Texture value)
        {
            return new Texture2P(value);
        }

        public static implicit operator Texture(Texture2P texture2P)
        {
            return texture2P.Value;
        }
    }
}

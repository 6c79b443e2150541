/*
 * Wraps a possibly null Texture as a scene property compared by texture identity, in the same way
 * as Texture2P. Equals and GetHashCode cast the texture to object, so any == overload on Texture
 * is skipped. The hash follows the same rule as equality: null hashes to 0, and otherwise the
 * texture's own hash is used.
 */
using Halfling.Graphics;
using System;

namespace Halfling.Scene.Dim2
{
    public class TextureP : Property, IEquatable<TextureP>
    {
        public Texture Value
        {
            get;
            private set;
        }

        public TextureP(Texture value)
        {
            Value = value;
        }

        /// <summary>
        /// Default has no texture and prints as null.
        /// </summary>
        public static readonly TextureP Default = new TextureP(null);

        public override bool Equals(object obj)
        {
            return (obj is TextureP) && Equals((TextureP)obj);
        }

        public bool Equals(TextureP textureP)
        {
            if (textureP == null)
            {
                return false;
            }
            // Reference comparison: two distinct Texture objects never match, even if they
            // describe the same image.
            return (object)Value == (object)textureP.Value;
        }

        public override int GetHashCode()
        {
            return (object)Value == null ? 0 : Value.GetHashCode();
        }

        public static bool operator ==(TextureP textureP1, TextureP textureP2)
        {
            if ((object)textureP1 != null)
            {
                return textureP1.Equals(textureP2);
            }
            else
            {
                return (object)textureP2 == null;
            }
        }

        public static bool operator !=(TextureP textureP1, TextureP textureP2)
        {
            return !(textureP1 == textureP2);
        }

        public override string ToString()
        {
            return Value == null ? "null" : Value.ToString();
        }

        public static implicit operator TextureP(Texture value)
        {
            return new TextureP(value);
        }

        public static implicit operator Texture(TextureP textureP)
        {
            return textureP.Value;
        }
    }
}

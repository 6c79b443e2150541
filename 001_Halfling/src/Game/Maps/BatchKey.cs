/*
 * Value-type key pairing a texture with a texture mode; equality compares the texture by reference
 * and the mode by value, and the matching hash lets it serve as a key in hash-based collections
 * such as Dictionary.
 */
namespace Halfling.Game.Maps
{
    internal struct BatchKey
        : System.IEquatable<BatchKey>
    {
        #region Variables
        public Graphics.Texture Texture;
        public Graphics.TextureMode TextureMode;
        #endregion

        #region Constructors
        public BatchKey(
            Graphics.Texture texture,
            Graphics.TextureMode textureMode)
        {
            this.Texture = texture;
            this.TextureMode = textureMode;
        }
        #endregion

        #region Methods
        #region Equals
        public override bool Equals(object obj)
        {
            // A null or non-BatchKey argument returns false before the unboxing cast runs.
            return obj is BatchKey && this.Equals((BatchKey)obj);
        }

        public bool Equals(BatchKey bk)
        {
            // Two keys whose textures are both null count as equal here.
            return object.ReferenceEquals(this.Texture, bk.Texture) && this.TextureMode == bk.TextureMode;
        }
        #endregion

        #region GetHashCode
        public override int GetHashCode()
        {
            // A null texture contributes 0, so hashing never throws.
            return
                (this.Texture != null ? this.Texture.GetHashCode() : 0) ^
                this.TextureMode.GetHashCode();
        }
        #endregion
        #endregion
    }
}

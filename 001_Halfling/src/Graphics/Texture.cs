using System;

namespace Halfling.Graphics
{
    /// <summary>
    /// Defines a hardware texture.
    /// </summary>
    [Serialization.DeserializeOnce]
    public abstract class Texture : ISprite, IRenderStateProperties, IEquatable<IRenderStateProperties>, IEquatable<ISprite>, IDisposable, ICloneable<Texture>, ICloneable
    {
        /// <summary>
        /// Gets or sets the pixel at the specified x- and y-coordinates. 
        /// </summary>
        /// <param name="x">The x-axis pixel coordinate.</param>
        /// <param name="y">The y-axis pixel coordinate.</param>
        /// <returns>The color of the pixel.</returns>
        public abstract IntColor this[int x, int y]
        {
            get; set;
        }

        /// <summary>
        /// Gets the actual size in pixels.
        /// </summary>
        /// <value>The actual size of the texture.</value>
        public abstract System.Drawing.Size ActualSize
        {
            get;
        }

        /// <summary>
        /// Gets the source size in pixels.
        /// </summary>
        /// <value>The source size of the texture.</value>
        public abstract System.Drawing.Size SourceSize
        {
            get;
        }

        /// <summary>
        /// Gets the source portion of the texture.
        /// </summary>
        /// <value>The source portion of the texture.</value>
        /// <returns>The source portion of the texture.</returns>
        public Geometry.Dim2.Rect SourceRect
        {
            // The rectangle always starts at the origin, e.g. a SourceSize of 100x60 gives Rect(0,
            // 0, 100, 60).
            get { return new Geometry.Dim2.Rect(0, 0, SourceSize.Width, SourceSize.Height); }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>The file path.</value>
        /// <returns>The file path.</returns>
        public AbsolutePath FilePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the color key. Pixels of this color will be transparent when rendered.
        /// </summary>
        /// <value>The color key.</value>
        public IntColor ColorKey
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the alpha transparency of the texture has been blended with the color key.
        /// </summary>
        /// <value>
        /// <c>true</c> if alpha has been processed; otherwise, <c>false</c>.
        /// </value>
        public bool AlphaProcessed
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates an instance of a texture.
        /// </summary>
        /// <param name="filepath">The original path of the texture.</param>
        /// <param name="colorKey">The color key of the texture.</param>
        /// <param name="alphaProcessed">Whether the texture alpha has been premultiplied with the color key, or if there is no alpha.</param>
        protected Texture(AbsolutePath filepath, IntColor colorKey, bool alphaProcessed)
        {
            // The setters are private, so path, color key and alpha flag stay fixed for the
            // lifetime of the texture.
            this.FilePath = filepath;
            this.ColorKey = colorKey;
            this.AlphaProcessed = alphaProcessed;
        }

        /// <summary>
        /// The default color key to use for textures.
        /// </summary>
        public static readonly IntColor DefaultColorKey = new IntColor(255, 0, 255);

        #region IDisposable Members

        /// <summary>
        /// Releases all unmanaged resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release managed and unmanaged resources;
        /// false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        /// <summary>
        /// Performs a value comparison.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns>
        /// True if the specified <paramref name="obj"/> is equal to this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Texture declares no == operator, so the render-state comparison checks the Texture
            // property by reference. Another Texture is therefore equal only when it is this same
            // instance.
            if (obj is IRenderStateProperties)
                return ((IEquatable<IRenderStateProperties>)this).Equals((IRenderStateProperties)obj);
            // Objects that are not render-state properties fall back to reference equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // The reference hash matches texture-to-texture equality, which holds only for the
            // same instance.
            return base.GetHashCode();
        }
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>A copy of the instance.</returns>
        object ICloneable.Clone()
        {
            // This forwards to the abstract Clone, so the derived class decides how deep the copy
            // goes.
            return this.Clone();
        }

        /// <summary>
        /// Converts the raw pixel array of the texture to a Bitmap.
        /// </summary>
        /// <param name="useSourceSize">if set to <c>true</c>, the source size is used; otherwise, the actual size.</param>
        /// <returns>A bitmap holding the pixels of the texture.</returns>
        public System.Drawing.Bitmap ToBitmap(bool useSourceSize)
        {
            // The indexer is read at every (x, y) below the chosen size, so it must accept
            // coordinates up to ActualSize when useSourceSize is false.
            System.Drawing.Size sz = useSourceSize ? this.SourceSize : this.ActualSize;
            // The caller owns the returned Bitmap and must dispose it. The ARGB format keeps each
            // pixel's alpha.
            var map = new System.Drawing.Bitmap(sz.Width, sz.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < sz.Height; y++)
            {
                for (int x = 0; x < sz.Width; x++)
                {
                    map.SetPixel(x, y, (System.Drawing.Color)this[x, y]);
                }
            }
            return map;
        }

        /// <summary>
        /// Used directly as render state, a texture means one texture, no second texture, plain
        /// texture sampling, multiply color, a default blend factor and point filtering. These are
        /// the values the render-state Equals compares.
        /// </summary>
        Texture IRenderStateProperties.Texture { get { return this; } }
        Texture IRenderStateProperties.Texture2 { get { return null; } }
        TextureFunction IRenderStateProperties.TextureFunction { get { return TextureFunction.Texture; } }
        TextureFunction IRenderStateProperties.TextureAlphaFunction { get { return TextureFunction.Texture; } }

        ColorFunction IRenderStateProperties.ColorFunction { get { return ColorFunction.Multiply; } }
        ColorFunction IRenderStateProperties.ColorAlphaFunction { get { return ColorFunction.Multiply; } }

        IntColor IRenderStateProperties.BlendFactor { get { return default(IntColor); } }

        TextureMode IRenderStateProperties.TextureMode { get { return TextureMode.Point; } }

        /// <summary>
        /// A null argument returns false before any property is read.
        /// </summary>
        bool IEquatable<IRenderStateProperties>.Equals(IRenderStateProperties props)
        {
            var me = (IRenderStateProperties)this;
            return props != null &&
                me.Texture == props.Texture &&
                me.Texture2 == props.Texture2 &&
                me.TextureFunction == props.TextureFunction &&
                me.TextureAlphaFunction == props.TextureAlphaFunction &&
                me.ColorFunction == props.ColorFunction &&
                me.ColorAlphaFunction == props.ColorAlphaFunction &&
                me.BlendFactor == props.BlendFactor &&
                me.TextureMode == props.TextureMode;
        }

        /// <summary>
        /// A null sprite fails the null check in the render-state comparison, so the sprite
        /// properties are never read.
        /// </summary>
        bool IEquatable<ISprite>.Equals(ISprite sprite)
        {
            var me = (ISprite)this;
            return ((IEquatable<IRenderStateProperties>)this).Equals((IRenderStateProperties)sprite) && 
                me.Color == sprite.Color &&
                me.Size == sprite.Size &&
                me.Source == sprite.Source &&
                me.Source2 == sprite.Source2;
        }

        IntColor ISprite.Color
        {
            // The sprite color is always white, so multiplying by it leaves texels unchanged.
            get { return new IntColor(255, 255, 255); }
        }

        Geometry.Dim2.Vector ISprite.Size
        {
            // The sprite size follows SourceSize, not ActualSize.
            get { return (Geometry.Dim2.Vector)this.SourceSize; }
        }

        Geometry.Dim2.Rect ISprite.Source
        {
            get { return this.SourceRect; }
        }

        /// <summary>
        /// Both sources return the same rectangle, because a texture supplies no second texture.
        /// </summary>
        Geometry.Dim2.Rect ISprite.Source2
        {
            get { return this.SourceRect; }
        }

        #region ICloneable<Texture> Members

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>
        /// A deep copy of this instance.
        /// </returns>
        public abstract Texture Clone();

        #endregion
    }
}

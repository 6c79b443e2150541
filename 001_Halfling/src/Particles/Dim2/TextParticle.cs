/*
 * Draws text that moves and fades under the physics fields it inherits. Update in the base class
 * advances Location and Alpha. At each Draw, this class reads those values at the given time and
 * pushes them into the TextRenderer it owns. The text's size is kept in a separate field, since
 * text has no sprite to supply one. Once the particle is disposed, its accessors and Draw throw
 * ObjectDisposedException.
 */
namespace Halfling.Particles.Dim2
{
    using System;
    using Halfling.Geometry.Dim2;
    using Halfling.Graphics;
    using Halfling.Graphics.Text;
    using Halfling.Interpolation;
    using Halfling.Timing;

    /// <summary>
    /// Represents a text overlay for particle effects.
    /// </summary>
    public class TextParticle : PhysicsParticle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextParticle"/> class.
        /// </summary>
        /// <param name="dis">The display this text is for.</param>
        /// <param name="font">The font to use for rendering the text.</param>
        public TextParticle(Display dis, FontRenderer font)
        {
            // This particle owns the renderer and disposes it in Dispose(bool).
            this.Text = new TextRenderer(dis, font);
        }

        /// <summary>
        /// Gets the text object.
        /// </summary>
        public TextRenderer Text
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }

                return this.p_text;
            }

            private set
            {
                this.p_text = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the sprite.
        /// </summary>
        public new Rect Position
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }

                // Uses Location.EndValue, the latest target set by Update, not the value Draw
                // interpolates for a given time.
                return new Rect(this.Location.EndValue, this.p_size);
            }

            set
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }

                // Unlike SpriteParticle, no DrawCenter offset is applied, so the rectangle's
                // location is stored exactly as given.
                this.Location.Reset(value.Location);
                this.p_size = value.Size;
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // This has to run before _disposed is set to true, because the Text getter
                    // throws once that flag is set.
                    this.Text.Dispose();
                }

                // Setting the flag here means a repeated Dispose call disposes the renderer only
                // once, though the base Dispose is still called every time.
                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        public override void Draw(Display dis, Time time)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // The interpolated location is cast to an integer point, and the size comes from
            // p_size through the Position getter.
            this.Text.Position = new Halfling.Geometry.Dim2.IntRect((System.Drawing.Point)this.Location.Interpolate(time), (System.Drawing.Size)this.Position.Size);
            // The interpolated alpha is truncated to an int and passed with the renderer's current
            // color, so only the alpha comes from the particle.
            this.Text.Color = new IntColor((float)(int)this.Alpha.Interpolate(time), this.Text.Color);
            this.Text.Draw(dis);
        }

        private bool _disposed;
        private TextRenderer p_text;
        private Vector p_size;
    }
}

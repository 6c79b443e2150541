namespace Halfling.Particles.Dim2
{
    using System;
    using Halfling.Graphics;
    using Halfling.Graphics.Text;
    using Halfling.Timing;

    /// <summary>
    /// Represents a fading text particle which fades between three states.
    /// </summary>
    public class FadingTextParticle : FadingParticle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FadingTextParticle"/> class.
        /// </summary>
        /// <param name="dis">The display this text is for.</param>
        /// <param name="font">The font to use for rendering the text.</param>
        public FadingTextParticle(Display dis, FontRenderer font)
        {
            // This particle owns the renderer and disposes it in Dispose(true).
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

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Text is read before _disposed is set, because afterwards its getter throws
                    // ObjectDisposedException.
                    this.Text.Dispose();
                }

                // Set on the finalizer path too, so later calls never try to dispose Text again.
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

            // Recomputed on every draw, overwriting any color assigned to Text directly.
            this.Text.Color = this.GetColor(time);
            this.Text.Draw(dis);
        }

        private bool _disposed;
        private TextRenderer p_text;
    }
}

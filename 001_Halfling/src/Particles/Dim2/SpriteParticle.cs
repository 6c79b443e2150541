namespace Halfling.Particles.Dim2
{
    using System;
    using Halfling.Geometry.Dim2;
    using Halfling.Graphics;
    using Halfling.Interpolation;
    using Halfling.Timing;

    /// <summary>
    /// Represents the most basic particle - a single sprite.
    /// </summary>
    public class SpriteParticle : PhysicsParticle
    {
        /// <summary>
        /// Gets or sets the sprite this particle is rendering.
        /// </summary>
        /// <remarks>
        /// The particle does not currently account for changes in the source animation.
        /// It defaults to whichever frame was last seen.
        /// </remarks>
        public Sprite Sprite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position of the particle.
        /// </summary>
        public new Rect Position
        {
            get
            {
                // Location holds the DrawCenter point, and this converts back to a top-left rect.
                // For example, location (100, 100), size 20x10 and center (0.5, 0.5) give a rect
                // at (90, 95).
                Rect rect = new Rect(this.Location.EndValue, this.Sprite.Size);
                rect.Location -= Vector.ComponentMultiply(rect.Size, this.DrawCenter);
                return rect;
            }

            set
            {
                // This is the inverse of the getter: the top-left corner plus the center offset
                // becomes the stored location.
                value.Location += Vector.ComponentMultiply(value.Size, this.DrawCenter);
                this.Location.Reset(value.Location);
                // The size is stored on Sprite, so setting Position changes that Sprite object for
                // everything that holds it.
                this.Sprite.Size = value.Size;
            }
        }

        /// <inheritdoc />
        public override void Draw(Display dis, Time time)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            Vector location = this.Location.Interpolate(time);
            Rect src = new Rect(location, this.Sprite.Size);
            src.Location -= Vector.ComponentMultiply(src.Size, this.DrawCenter);

            dis.State.SetTo(this.Sprite);
            // The particle's Alpha replaces the alpha of Color, and the result is multiplied by
            // the sprite's tint.
            Quad quad = new Quad(src, this.Depth, 0, 0, this.Rot.Interpolate(time), this.RotCenter, new IntColor((byte)this.Alpha.Interpolate(time), this.Color.R, this.Color.G, this.Color.B) * this.Sprite.Color, this.Sprite.Source, this.Sprite.Source2);
            dis.Draw(ref quad);
        }
    }
}

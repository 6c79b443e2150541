namespace Halfling.Particles.Dim2
{
    using System;
    using Halfling.Geometry.Dim2;
    using Halfling.Graphics;
    using Halfling.Timing;

    /// <summary>
    /// Represents a single graphical particle effect which is animated.
    /// </summary>
    public class AnimatedParticle : PhysicsParticle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedParticle"/> class.
        /// </summary>
        public AnimatedParticle()
        {
            // One blank frame with zero length, so Animation is never null before a caller assigns
            // a real animation.
            Sprite[] frames = new Sprite[] { new Sprite() { Texture = null, Source = (Rect)Halfling.Geometry.Dim2.IntRect.Zero, Color = new IntColor(255, 255, 255), Size = new Vector(0, 0) } };
            this.Animation = new AnimatedSprite(frames, Time.Zero);
        }

        /// <summary>
        /// Gets or sets the animation.
        /// </summary>
        public AnimatedSprite Animation;

        /// <summary>
        /// Gets or sets the offset into the animation.
        /// </summary>
        public Time AnimationOffset;

        /// <summary>
        /// Gets or sets the size of the particle on-screen.
        /// </summary>
        public Vector Size = Vector.Zero;

        /// <summary>
        /// Gets or sets a value indicating whether the animation plays once and the particle dies, or if it loops.
        /// </summary>
        public bool SingleLoop = true;

        /// <inheritdoc />
        public override void Draw(Display dis, Time time)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            if (!this.IsDead(time))
            {
                // Animation time is relative to AnimationOffset, so the first frame shows at
                // AnimationOffset rather than at time zero.
                var sprite = this.Animation.GetSprite(time - this.AnimationOffset);

                Vector location = this.Location.Interpolate(time);
                // A zero Size means the frame's own size is used.
                Vector size = this.Size == Vector.Zero ? sprite.Size : this.Size;
                Rect rect = new Rect(location, size);
                // Moves the rect so DrawCenter lands on the location. For example, a 32x16 rect
                // with DrawCenter (0.5, 0.5) moves back by (16, 8).
                rect.Location -= Vector.ComponentMultiply(rect.Size, this.DrawCenter);

                dis.State.SetTo(sprite);
                // The particle's Alpha replaces the alpha of Color. The result is then multiplied
                // by the frame's own tint.
                Quad quad = new Quad(rect, this.Depth, 0, 0, this.Rot.Interpolate(time), this.RotCenter, new IntColor((byte)this.Alpha.Interpolate(time), this.Color.R, this.Color.G, this.Color.B) * sprite.Color, sprite.Source, sprite.Source2);
                dis.Draw(ref quad);
            }
        }

        /// <inheritdoc />
        public override bool IsDead(Time time)
        {
            // With SingleLoop the particle dies after one full pass of the animation, counted from
            // AnimationOffset. Otherwise only the physics rules apply.
            return base.IsDead(time) || (this.SingleLoop && time >= this.AnimationOffset + this.Animation.TimeLength);
        }
    }
}

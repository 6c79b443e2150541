namespace Halfling.Particles.Dim2
{
    using System;
    using Halfling.Geometry.Dim2;
    using Halfling.Graphics;
    using Halfling.Timing;

    /// <summary>
    /// Represents a standard sprite particle which fades between three different states.
    /// </summary>
    public class FadingSpriteParticle : FadingParticle
    {
        /// <summary>
        /// Gets or sets the sprite being drawn.
        /// </summary>
        public Sprite Sprite;

        /// <summary>
        /// Gets or sets the position of the sprite.
        /// </summary>
        public Rect Position;

        /// <summary>
        /// Gets or sets the depth of the particle.
        /// </summary>
        public float Depth;

        /// <summary>
        /// Gets or sets the rotation of the particle.
        /// </summary>
        public Direction Rot;

        /// <summary>
        /// Gets or sets the center of origin around which the particle is rotated.
        /// </summary>
        public Vector RotCenter;

        /// <inheritdoc />
        public override void Draw(Display dis, Time time)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            // Display state is taken from the sprite before the quad is drawn.
            dis.State.SetTo(this.Sprite);
            // Position, rotation and depth are fixed, and only the color follows the fade
            // schedule. No IsDead check is made here, so drawing past the end uses Color3.
            Quad quad = new Quad(this.Position, this.Depth, 0, 0, this.Rot, this.RotCenter, this.GetColor(time), this.Sprite.Source, this.Sprite.Source2);
            dis.Draw(ref quad);
        }
    }
}

namespace Halfling.Particles.Dim2
{
    using Halfling.Geometry.Dim2;
    using Halfling.Graphics;
    using Halfling.Interpolation;
    using Halfling.Timing;

    /// <summary>
    /// Represents a particle with physics (e.g., velocity, acceleration).
    /// </summary>
    public abstract class PhysicsParticle : Particle
    {
        /// <summary>
        /// Gets or sets the time at which the particle dies.
        /// </summary>
        public Time DeadAt = Time.MaxValue;

        /// <summary>
        /// Gets or sets the absolute location of the particle on-screen, top-left.
        /// </summary>
        public TerpVector2D Location = new TerpVector2D(Vector.Zero);

        /// <summary>
        /// Gets or sets the center with which to draw the particle, top-left is Vector.Zero, bottom-right is Vector.One.
        /// </summary>
        public Vector DrawCenter = new Vector(0.5, 0.5);

        /// <summary>
        /// Gets or sets the rotation of the particle on-screen.
        /// </summary>
        public TerpDirection Rot = new TerpDirection((Direction)0.0);

        /// <summary>
        /// Gets or sets the point around which the particle is rotated, relative to the center of the particle.
        /// </summary>
        public Vector RotCenter = new Vector(0.5, 0.5);

        /// <summary>
        /// Gets or sets the transparency of the particle.
        /// </summary>
        public TerpDouble Alpha = new TerpDouble(255.0);

        /// <summary>
        /// Gets or sets the color of the particle.
        /// </summary>
        public IntColor Color = new IntColor(255, 255, 255);

        /// <summary>
        /// Gets or sets the depth at which to draw this particle.
        /// </summary>
        public float Depth;

        /// <summary>
        /// Gets or sets the X component of velocity.
        /// </summary>
        public double VX;

        /// <summary>
        /// Gets or sets the Y component of velocity.
        /// </summary>
        public double VY;

        /// <summary>
        /// Gets or sets the rotation component of velocity.
        /// </summary>
        public double VR;

        /// <summary>
        /// Gets or sets the alpha/transparency component of velocity.
        /// </summary>
        public double VA;

        /// <summary>
        /// Gets or sets the X component of acceleration.
        /// </summary>
        public double AX;

        /// <summary>
        /// Gets or sets the Y component of acceleration.
        /// </summary>
        public double AY;

        /// <summary>
        /// Gets or sets the rotation component of acceleration.
        /// </summary>
        public double AR;

        /// <summary>
        /// Gets or sets the alpha/transparency component of acceleration.
        /// </summary>
        public double AA;

        /// <summary>
        /// Gets or sets the X component of displacement.
        /// </summary>
        public double DX = 1.0;

        /// <summary>
        /// Gets or sets the Y component of displacement.
        /// </summary>
        public double DY = 1.0;

        /// <summary>
        /// Gets or sets the rotation component of displacement.
        /// </summary>
        public double DR = 1.0;

        /// <summary>
        /// Gets or sets the alpha/transparency component of displacement.
        /// </summary>
        public double DA = 1.0;

        /// <inheritdoc />
        public override void Update(Time time, Time nextTime)
        {
            // No motion is recorded at or after DeadAt, and the interpolators keep their last
            // targets.
            if (time >= this.DeadAt)
            {
                return;
            }

            // Each step builds on the previous end value rather than the interpolated current
            // value, so the velocity is applied exactly once per update. The new end value is
            // reached at nextTime.
            var endLoc = this.Location.EndValue;
            endLoc.X += this.VX;
            endLoc.Y += this.VY;
            this.Location.SetValue(time, endLoc, nextTime);
            // Rotation and alpha follow the same per-update rule as location.
            this.Rot.SetValue(time, this.Rot.EndValue + this.VR, nextTime);
            this.Alpha.SetValue(time, this.Alpha.EndValue + this.VA, nextTime);

            // Velocity changes only after the position step, so acceleration first shows in motion
            // on the next update. For example, with VX 2, AX 1 and DX 0.5, X moves by 2 now and VX
            // becomes (2 + 1) * 0.5 = 1.5.
            this.VX += this.AX;
            this.VY += this.AY;
            this.VR += this.AR;
            this.VA += this.AA;

            // The D values scale velocity once per update. The default 1.0 leaves it unchanged,
            // and values below 1 slow the particle.
            this.VX *= this.DX;
            this.VY *= this.DY;
            this.VR *= this.DR;
            this.VA *= this.DA;
        }

        /// <inheritdoc />
        public override bool IsDead(Time time)
        {
            // This uses the end value, so a particle counts as dead once the update that takes
            // alpha to zero has run, even while the drawn alpha is still falling toward zero.
            return this.Alpha.EndValue <= 0 || time >= this.DeadAt;
        }
    }
}

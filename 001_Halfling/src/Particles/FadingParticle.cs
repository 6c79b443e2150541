namespace Halfling.Particles
{
    using System.Linq;
    using Halfling.Graphics;
    using Halfling.Timing;

    /// <summary>
    /// Maintains variables used for fading between three different distinct states/colors.
    /// </summary>
    public abstract class FadingParticle : Particle
    {
        /// <summary>
        /// Gets or sets the time at which the fade operation begins.
        /// </summary>
        public Time StartTime;

        /// <summary>
        /// Gets or sets the time spent fading from state/color 1 to state/color 2.
        /// </summary>
        public Time FadeInDuration;

        /// <summary>
        /// Gets or sets the time spent out fading into state/color 3.
        /// </summary>
        public Time InDuration;

        /// <summary>
        /// Gets or sets the time spent fading from state/color 2 to state/color 3.
        /// </summary>
        public Time FadeOutDuration;

        /// <summary>
        /// Gets or sets the first color fades into and out of.
        /// </summary>
        public IntColor Color1;

        /// <summary>
        /// Gets or sets the second color fades into and out of.
        /// </summary>
        public IntColor Color2;

        /// <summary>
        /// Gets or sets the third color fades into and out of.
        /// </summary>
        public IntColor Color3;

        /// <inheritdoc />
        public override bool IsDead(Time time)
        {
            // Still alive at the exact end of the fade-out; dead only strictly after StartTime
            // plus all three durations.
            return time > this.StartTime + this.FadeInDuration + this.InDuration + this.FadeOutDuration;
        }

        /// <summary>
        /// Gets the calculated color at the given time.
        /// </summary>
        /// <param name="time">The time to evaluate at.</param>
        /// <returns>The color at the given time.</returns>
        protected IntColor GetColor(Time time)
        {
            // Later steps measure time from StartTime. At or before StartTime the first color
            // holds.
            time -= this.StartTime;
            if (time <= Time.Zero)
            {
                return this.Color1;
            }

            // Here time is above zero, so this branch runs only when FadeInDuration is positive,
            // and the division below never divides by a zero duration.
            if (time < this.FadeInDuration)
            {
                // The factor runs from 0 at the start of the fade-in toward 1 at its end. For
                // example, with FadeInDuration 2s and 0.5s elapsed the factor is 0.25, giving 75%
                // Color1 and 25% Color2.
                return CalcColor(this.Color1, this.Color2, time / this.FadeInDuration);
            }

            if (time < this.FadeInDuration + this.InDuration)
            {
                return this.Color2;
            }

            // Reached only with time at or past the hold, so this branch needs a positive
            // FadeOutDuration and its division is never by zero.
            if (time < this.FadeInDuration + this.InDuration + this.FadeOutDuration)
            {
                return CalcColor(this.Color2, this.Color3, (time - this.FadeInDuration - this.InDuration) / this.FadeOutDuration);
            }

            return this.Color3;
        }

        /// <summary>
        /// Blends each channel linearly, and the int cast truncates. For example, factor 0.5
        /// between alpha 255 and 0 gives 127.5, stored as 127.
        /// </summary>
        private static IntColor CalcColor(IntColor c1, IntColor c2, double factor)
        {
            double invFactor = 1.0 - factor;
            int a, r, g, b;

            a = (int)((invFactor * c1.A) + (factor * c2.A));
            r = (int)((invFactor * c1.R) + (factor * c2.R));
            g = (int)((invFactor * c1.G) + (factor * c2.G));
            b = (int)((invFactor * c1.B) + (factor * c2.B));

            return new IntColor(a, r, g, b);
        }
    }
}

/*
 * Abstract base for particles: subclasses must draw themselves and report when they are dead, and
 * may override Update and Dispose(bool), whose base versions do nothing.
 */
using System;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Particles
{

    public abstract class Particle : IDisposable
    {
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        public abstract void Draw(Display dis, Time time);

        /// <summary>
        /// ParticleSystem checks this right after Update each call and disposes and removes the
        /// particle when it returns true.
        /// </summary>
        public abstract bool IsDead(Time time);

        public virtual void Update(Time time, Time nextTime)
        { }
    }
}

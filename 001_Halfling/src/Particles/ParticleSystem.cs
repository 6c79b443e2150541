/*
 * Keeps a list of live particles and a queue of delayed ones. Update advances each live particle,
 * disposes and removes those that report dead, then moves the delayed particles into the live
 * list. Draw renders live particles in the order they were added. Dispose disposes the particles
 * in both lists, after which adding, updating, drawing and enumerating throw
 * ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Particles
{
    public class ParticleSystem : IDisposable, IEnumerable<Particle>
    {
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing, so no particle is disposed twice.
            if (!_disposed)
            {
                // With disposing false only the flag is set and the particles are left alone.
                if (disposing)
                {
                    foreach (Particle particle in particles)
                    {
                        particle.Dispose();
                    }
                    foreach (Particle particle in delayedParticles)
                    {
                        particle.Dispose();
                    }
                }
                _disposed = true;
            }
        }
        #endregion
        readonly LinkedList<Particle> particles = new LinkedList<Particle>();
        readonly LinkedList<Particle> delayedParticles = new LinkedList<Particle>();
        public void Add(Particle particle)
        {
            if (particle == null)
                throw new ArgumentNullException("particle");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            particles.AddLast(particle);
        }
        /// <summary>
        /// A queued particle joins the live list at the end of the next Update. This lets a
        /// particle's Update add particles, where Add would change the list inside Update's foreach
        /// and make its enumerator throw.
        /// </summary>
        public void AddDelayed(Particle particle)
        {
            if (particle == null)
                throw new ArgumentNullException("particle");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            delayedParticles.AddLast(particle);
        }
        public virtual void Update(Time time, Time nextTime)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            // Dead particles are gathered first and removed afterwards, because removing from
            // particles inside the foreach would make its enumerator throw.
            LinkedList<Particle> deads = new LinkedList<Particle>();
            foreach (Particle particle in particles)
            {
                particle.Update(time, nextTime);
                if (particle.IsDead(time))
                    deads.AddLast(particle);
            }
            foreach (Particle particle in deads)
            {
                particle.Dispose();
                particles.Remove(particle);
            }
            // Delayed particles are appended only after the update pass, so they are first updated
            // on the next call.
            foreach (Particle particle in delayedParticles)
            {
                particles.AddLast(particle);
            }
            delayedParticles.Clear();
        }
        public virtual void Draw(Display dis, Time time)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            foreach (Particle particle in particles)
            {
                particle.Draw(dis, time);
            }
        }
        #region IEnumerable<Particle> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<Particle> GetEnumerator()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            return particles.GetEnumerator();
        }

        #endregion
    }
}

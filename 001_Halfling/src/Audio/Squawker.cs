using System;
using System.Collections.Generic;

namespace Halfling.Audio
{
    /// <summary>
    /// The sound mixer: creates sounds and plays them.
    /// </summary>
    public abstract class Squawker : IDisposable
    {
        /// <summary>
        /// Gets all playing instances.
        /// </summary>
        public abstract IEnumerable<SoundInstance> Instances { get; }

        /// <summary>
        /// Raises the Finished events of instances that have ended; called once per frame.
        /// </summary>
        public abstract void HandleEvents();

        public abstract Sound CreateSound(string filename);
        public abstract Sound CreateSound(SoundStream stream);

        /// <summary>
        /// Plays a sound; a null sound plays nothing and returns null.
        /// </summary>
        public abstract SoundInstance Play(Sound sound, double volume, double speed, bool loop);

        public abstract string GetDebugText();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base holds nothing to release; subclasses free their devices here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

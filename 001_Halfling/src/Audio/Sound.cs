using System;
using System.Collections.Generic;
using Halfling.Timing;

namespace Halfling.Audio
{
    /// <summary>
    /// A sound that a Squawker can play any number of times at once.
    /// </summary>
    public abstract class Sound : IDisposable
    {
        /// <summary>
        /// Gets the file the sound was loaded from, or null for a sound made from a stream.
        /// </summary>
        public AbsolutePath FilePath { get; private set; }

        /// <summary>
        /// Gets a count of how many instances of the sound are active.
        /// </summary>
        public abstract int InstanceCount { get; }

        /// <summary>
        /// Gets all active instances of the sound.
        /// </summary>
        public abstract IEnumerable<SoundInstance> Instances { get; }

        /// <summary>
        /// Gets the sound duration.
        /// </summary>
        public abstract Time Duration { get; }

        protected Sound(AbsolutePath filepath)
        {
            FilePath = filepath;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base holds nothing to release; subclasses free their buffers here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

using System;
using Halfling.Timing;

namespace Halfling.Audio
{
    /// <summary>
    /// One playback of a Sound.
    /// </summary>
    public abstract class SoundInstance
    {
        /// <summary>
        /// Raised once when playback has ended, on the thread that runs Squawker.HandleEvents.
        /// </summary>
        public event EventHandler<EventArgs> Finished;

        public abstract Sound Sound { get; }
        public abstract bool IsStopped { get; }
        public abstract bool IsPaused { get; set; }
        public abstract bool Loop { get; set; }
        public abstract double Volume { get; set; }
        public abstract double Speed { get; set; }
        /// <summary>
        /// Gets or sets the playback position from the start of the sound.
        /// </summary>
        public abstract Time Position { get; set; }

        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();

        protected void InvokeFinished()
        {
            if (Finished != null)
                Finished(this, EventArgs.Empty);
        }
    }
}

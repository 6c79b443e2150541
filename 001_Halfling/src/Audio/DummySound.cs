using System.IO;
using System.Collections.Generic;
using Halfling.Timing;

namespace Halfling.Audio
{
    /// <summary>
    /// Represents preset sounds.
    /// </summary>
    internal class DummySound : Sound
    {
        readonly Time _duration;

        /// <summary>
        /// Gets a count of how many instances of the Sound are active.
        /// </summary>
        public override int InstanceCount
        {
            // This sound never plays, so it always reports no instances.
            get { return 0; }
        }

        /// <summary>
        /// Gets all active instances of the sound.
        /// </summary>
        public override IEnumerable<SoundInstance> Instances
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Gets the sound duration.
        /// </summary>
        public override Time Duration
        {
            get { return _duration; }
        }

        internal DummySound(SoundStream stream, AbsolutePath filepath, bool ownsStream)
            : base(filepath)
        {
            // A sound from a file needs the file to exist even though only the stream's duration
            // is read; a missing file throws before the stream is touched.
            if (filepath != null && !File.Exists(filepath))
                throw new FileNotFoundException("Sound file '" + filepath + "' not found.");

            _duration = stream.Duration;

            // The stream is closed here only when this sound owns it; otherwise the caller stays
            // responsible for it.
            if (ownsStream)
                stream.Close();
        }
    }
}

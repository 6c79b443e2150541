using System.Collections.Generic;

namespace Halfling.Audio
{
    /// <summary>
    /// A squawker for when there is no sound device: sounds are loaded, so their durations are
    /// known, but nothing plays.
    /// </summary>
    public class DummySquawker : Squawker
    {
        public override IEnumerable<SoundInstance> Instances
        {
            get { yield break; }
        }

        public override void HandleEvents()
        {
            // No instance ever plays, so none can finish.
        }

        public override Sound CreateSound(string filename)
        {
            return new DummySound(SoundStream.FromFile(filename), new AbsolutePath(filename), true);
        }

        public override Sound CreateSound(SoundStream stream)
        {
            return new DummySound(stream, null, false);
        }

        /// <summary>
        /// Plays nothing and returns null, as for a null sound.
        /// </summary>
        public override SoundInstance Play(Sound sound, double volume, double speed, bool loop)
        {
            return null;
        }

        public override string GetDebugText()
        {
            return GetType().Name + "\n";
        }
    }
}

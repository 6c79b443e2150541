/*
 * Creates sounds through a Squawker and keeps weak references to them, so a later request for the
 * same file path returns the already loaded sound. Create looks the path up with Find and calls
 * the Squawker only on a miss, then records the result with Store. Find and Remove also prune
 * entries whose target reads null. Serialization writes only the sound's file path, and
 * deserialization passes that path back through Create, so reading shares the same cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Audio;
using Halfling.Weak;
using Halfling.Serialization;

namespace Halfling.Factories
{
    public class SoundFactory : ISoundFactory, IGenericSerializer, IGenericDeserializer
    {
        #region Fields

        private readonly Squawker _squawker;

        /// <summary>
        /// Store never checks for duplicates, and dead entries stay here until a Find or Remove
        /// prunes them.
        /// </summary>
        private readonly List<WeakReference<Sound>> _sounds = new List<WeakReference<Sound>>();

        #endregion

        #region Constructors

        public SoundFactory(Squawker squawker)
        {
            if (squawker == null)
                throw new ArgumentNullException("squawker");

            _squawker = squawker;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null or empty filename returns null without touching the cache. Example: calling
        /// Create("a.wav") twice while the first result is still alive loads once and returns the
        /// same instance both times.
        /// </summary>
        public Sound Create(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Sound result = Find(filename);
            if (result != null)
                return result;

            result = _squawker.CreateSound(filename);
            Store(result);
            return result;
        }

        /// <summary>
        /// Null is ignored; storing a sound that is already listed adds a second entry for it.
        /// </summary>
        public void Store(Sound sound)
        {
            if (sound != null)
            {
                WeakReference<Sound> weakSound = new WeakReference<Sound>(sound);
                _sounds.Add(weakSound);
            }
        }

        public void Remove(Sound sound)
        {
            if (sound == null)
                return;

            // Removes every entry pointing at this sound, not just the first, and drops dead
            // entries at the same time. ToList copies the matches first because the list cannot
            // change while Where enumerates it.
            foreach (var wr in _sounds.Where((wr) => !wr.IsAlive || (ReferenceEquals(wr.Target, sound))).ToList())
                _sounds.Remove(wr);
        }

        public Sound Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Sound result = null;
            List<WeakReference<Sound>> defunctReferences = new List<WeakReference<Sound>>();
            AbsolutePath apath = new AbsolutePath(filename);

            foreach (WeakReference<Sound> soundRef in _sounds)
            {
                Sound sound = soundRef.Target;
                if (sound != null)
                {
                    Sound soundCast = (Sound)sound;
                    // Keeps the first match but continues the loop, so every dead entry is
                    // collected.
                    if (result == null && apath == soundCast.FilePath)
                        result = soundCast;
                }
                else
                    defunctReferences.Add(soundRef);
            }

            // Dead entries are removed after the loop because foreach forbids changing the list it
            // walks.
            foreach (WeakReference<Sound> defunct in defunctReferences)
                _sounds.Remove(defunct);

            return result;
        }

        #endregion

        #region Interface Methods

        bool IGenericSerializer.CanSerialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Subclasses of Sound can be written, but CanDeserialize accepts only Sound itself.
            return type == typeof(Sound) || type.IsSubclassOf(typeof(Sound));
        }

        void IGenericSerializer.Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (stream == null) throw new ArgumentNullException("stream");

            Sound sound = (Sound)obj;
            // A null sound is written as an empty path, which Deserialize turns back into null
            // through Create("").
            var path = (sound != null) ? sound.FilePath : "";
            // A sound without a FilePath could not be recreated from a path, so it is refused
            // rather than written.
            if (path == null)
                throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");

            s.GenericSerialize(stream, path, false, false, progressTracker);
        }

        bool IGenericDeserializer.CanDeserialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return type == typeof(Sound);
        }

        object IGenericDeserializer.Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (stream == null) throw new ArgumentNullException("stream");

            // The path is the one string Serialize writes; an empty one stands for no sound.
            string soundString = (string)s.GenericDeserialize(stream, typeof(string));
            if (soundString != "")
            {
                AbsolutePath soundPath = new AbsolutePath(soundString);
                // Going through Create means a path that is still cached returns the existing
                // instance instead of loading again.
                return Create(soundPath);
            }
            else
                return Create("");
        }

        #endregion
    }
}

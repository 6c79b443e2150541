using System;
using Halfling.Random;

namespace Halfling.Audio
{
    /// <summary>
    /// Plays a list of effects one after another, starting over after the last one, until
    /// stopped.
    /// </summary>
    public class PlayList
    {
        private readonly Squawker _squawker;
        private readonly IEffect[] _effects;
        /// <summary>
        /// The play order, as indices into _effects; _current indexes this array.
        /// </summary>
        private readonly int[] _order;
        private int _current;
        private SoundInstance _instance;
        private double _volume = 1.0;

        /// <summary>
        /// Gets the number of effects.
        /// </summary>
        public int Count
        {
            get { return _effects.Length; }
        }

        /// <summary>
        /// Gets whether the list is playing, from Play until Stop.
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Gets or sets the factor applied to every effect's own volume; a change reaches the
        /// effect now playing.
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (_instance != null && !_instance.IsStopped)
                    _instance.Volume = _effects[_order[_current]].Volume * value;
            }
        }

        public PlayList(Squawker squawker, IEffect[] effects)
        {
            if (squawker == null) throw new ArgumentNullException("squawker");
            if (effects == null) throw new ArgumentNullException("effects");

            _squawker = squawker;
            _effects = (IEffect[])effects.Clone();
            _order = new int[_effects.Length];
            for (int i = 0; i < _order.Length; i++)
                _order[i] = i;
        }

        /// <summary>
        /// Shuffles the play order. The effect now playing goes on and the shuffled list follows
        /// it.
        /// </summary>
        public void Randomize(IRand rand)
        {
            if (rand == null) throw new ArgumentNullException("rand");

            int playing = _order.Length > 0 ? _order[_current] : 0;
            for (int i = _order.Length - 1; i > 0; i--)
            {
                int j = rand.Int32(0, i);
                int t = _order[i];
                _order[i] = _order[j];
                _order[j] = t;
            }
            if (IsPlaying)
                _current = Array.IndexOf(_order, playing);
            else
                _current = 0;
        }

        /// <summary>
        /// Starts playing at the current effect.
        /// </summary>
        public void Play()
        {
            if (IsPlaying) throw new InvalidOperationException("The play list is already playing.");
            if (_effects.Length == 0) throw new InvalidOperationException("The play list is empty.");

            IsPlaying = true;
            PlayCurrent();
        }

        /// <summary>
        /// Stops the effect now playing; a later Play starts it again.
        /// </summary>
        public void Stop()
        {
            if (!IsPlaying) throw new InvalidOperationException("The play list is not playing.");

            IsPlaying = false;
            SoundInstance instance = _instance;
            _instance = null;
            if (instance != null)
            {
                instance.Finished -= OnFinished;
                if (!instance.IsStopped)
                    instance.Stop();
            }
        }

        /// <summary>
        /// Effects that give no instance (a null sound, or a squawker that plays nothing) are
        /// skipped, trying each effect at most once.
        /// </summary>
        private void PlayCurrent()
        {
            for (int tries = 0; tries < _order.Length; tries++)
            {
                IEffect effect = _effects[_order[_current]];
                _instance = effect == null ? null
                    : _squawker.Play(effect.Sound, effect.Volume * _volume, effect.Speed, false);
                if (_instance != null)
                {
                    _instance.Finished += OnFinished;
                    return;
                }
                Advance();
            }
        }

        private void Advance()
        {
            _current = (_current + 1) % _order.Length;
        }

        private void OnFinished(object sender, EventArgs e)
        {
            if (sender != _instance)
                return;
            _instance.Finished -= OnFinished;
            _instance = null;
            if (IsPlaying)
            {
                Advance();
                PlayCurrent();
            }
        }
    }
}

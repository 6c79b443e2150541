/*
 * Plays a sound by cutting its stream into fixed-size byte segments, each uploaded to an OpenAL
 * buffer. The first segments, up to four, are filled at construction and kept for the sound's
 * lifetime. Later segments are filled on demand when an instance calls GetSegmentBuffer. Their
 * buffers come from the squawker's shared pool, are reference-counted across instances, and go
 * back to the pool through ReleaseSegmentBuffer when the count drops to zero. Stream reads are
 * serialized by locking the stream, and OpenAL calls run under the squawker's global lock.
 */
using System;
using System.Collections.Generic;
using Halfling.Timing;
using Tao.OpenAl;

namespace Halfling.Audio
{
    internal class ALStreamingSound : ALSound
    {
        /// <summary>
        /// Segment length in bytes, not sample frames; GetSegmentDuration converts it to time
        /// through the stream's block size and frequency.
        /// </summary>
        private const int SEGLEN = 44100;
        private const int INITSEGS = 4;

        private readonly ALSquawker _squawker;
        private readonly SoundStream _stream;
        private readonly bool _ownsStream;
        private readonly int _alFormat;
        private readonly int _segCount;
        private readonly int[] _initSegments; // OpenAL buffer names

        private readonly List<ALStreamingSoundInstance> _instances =
            new List<ALStreamingSoundInstance>();

        /// <summary>
        /// Maps a segment index to its pooled buffer, only for segments past the preloaded ones;
        /// the dictionary itself is the lock guarding it.
        /// </summary>
        private readonly Dictionary<int, AllocatedSegment> _allocatedSegments =
            new Dictionary<int, AllocatedSegment>();

        private bool _disposed;

        internal ALStreamingSound(ALSquawker squawker, SoundStream stream,
            Halfling.AbsolutePath filepath, bool ownsStream)
            : base(filepath)
        {
            _squawker = squawker;
            _stream = stream;
            _ownsStream = ownsStream;

            _alFormat = GetAlFormat(stream);

            // calculate the segment count
            int segCount = (int)(stream.Length / SEGLEN);
            // Rounds the division up so a partial tail gets its own segment: a 100000-byte stream
            // gives 2 full segments (88200 bytes) and a third holding the remaining 11800.
            if (segCount * SEGLEN < stream.Length)
                _segCount = segCount + 1;
            else
                _segCount = segCount;

            // A stream of four or fewer segments is preloaded entirely, so its instances never
            // draw from the shared pool.
            int initCount = Math.Min(_segCount, INITSEGS);
            _initSegments = new int[initCount];
            for (int i = 0; i < initCount; i++)
            {
                int bufName;
                lock (squawker.GlobalLock)
                {
                    Al.alGenBuffers(1, out bufName);
                    ALException.ThrowIfError(
                        "alGenBuffers(1, out bufName)");
                }
                _initSegments[i] = bufName;

                FillSegmentBuffer(i, bufName);
            }
        }

        ~ALStreamingSound()
        {
            Dispose(false);
        }

        public override int InstanceCount
        {
            get { return _instances.Count; }
        }

        public override IEnumerable<SoundInstance> Instances
        {
            get
            {
                foreach (var inst in _instances)
                    yield return inst;
            }
        }

        public override Time Duration
        {
            get { return _stream.Duration; }
        }

        /// <summary>
        /// Counts how many outstanding GetSegmentBuffer calls share this pooled buffer.
        /// </summary>
        private class AllocatedSegment
        {
            public int RefCount;
            public readonly int BufName;

            public AllocatedSegment(int refCount, int bufName)
            {
                RefCount = refCount;
                BufName = bufName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose frees the buffers and closes the stream; the finalizer path
            // makes no OpenAL calls and goes straight to the base class.
            if (disposing && !_disposed)
            {
                foreach (int segment in _initSegments)
                {
                    int name = segment;
                    lock (_squawker.GlobalLock)
                    {
                        Al.alDeleteBuffers(1, ref name);
                        ALException.ThrowIfError(
                            "alDeleteBuffers(1, ref name)");
                    }
                }
                lock (_allocatedSegments)
                {
                    foreach (var item in _allocatedSegments.Values)
                    {
                        int name = item.BufName;
                        lock (_squawker.GlobalLock)
                        {
                            Al.alDeleteBuffers(1, ref name);
                            ALException.ThrowIfError(
                                "alDeleteBuffers(1, ref name)");
                        }
                    }
                }
                if (_ownsStream)
                    _stream.Close();

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        internal override ALSoundInstance Play(double volume,
            double speed, bool loop)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var inst = new ALStreamingSoundInstance(_squawker,
                this, volume, speed, loop);
            // The instance stays listed here until RemoveInstance is called for it.
            _instances.Add(inst);
            return inst;
        }

        internal override void RemoveInstance(ALSoundInstance instance)
        {
            _instances.Remove((ALStreamingSoundInstance)instance);
        }

        internal int GetSegmentCount()
        {
            return _segCount;
        }

        internal Time GetSegmentDuration()
        {
            // With 4 bytes per block at 44100 Hz, this gives 11025 blocks, so each segment lasts
            // 0.25 seconds.
            double blocks = SEGLEN / _stream.BytesPerBlock;
            double secs = blocks / (double)_stream.Frequency;
            return Time.FromSeconds(secs);
        }

        /// <summary>
        /// Each call for a pooled segment adds one reference, so it must be matched by one
        /// ReleaseSegmentBuffer call for the same index.
        /// </summary>
        internal int GetSegmentBuffer(int segment)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Preloaded buffers are returned without counting, because they live until Dispose.
            if (segment < _initSegments.Length)
                return _initSegments[segment];

            lock (_allocatedSegments)
            {
                if (_allocatedSegments.ContainsKey(segment))
                {
                    AllocatedSegment seg = _allocatedSegments[segment];
                    seg.RefCount++;
                    return seg.BufName;
                }
                AllocatedSegment newSeg =
                    new AllocatedSegment(1, _squawker.GetStreamingBuffer());
                _allocatedSegments.Add(segment, newSeg);
                // The buffer is filled while the dictionary lock is held, so a concurrent request
                // for the same segment waits until the data is uploaded.
                FillSegmentBuffer(segment, newSeg.BufName);
                return newSeg.BufName;
            }
        }

        internal void ReleaseSegmentBuffer(int segment)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Preloaded segments are not counted, so releasing one does nothing.
            if (segment < _initSegments.Length)
                return;

            lock (_allocatedSegments)
            {
                // Requires an earlier GetSegmentBuffer for this index; the dictionary indexer
                // throws KeyNotFoundException otherwise.
                AllocatedSegment seg = _allocatedSegments[segment];
                seg.RefCount--;
                if (seg.RefCount == 0)
                {
                    _allocatedSegments.Remove(segment);
                    _squawker.ReleaseStreamingBuffer(seg.BufName);
                }
            }
        }

        private unsafe void FillSegmentBuffer(int segment, int bufName)
        {
            byte[] samples;
            lock (_stream)
            {
                int seekPos = segment * SEGLEN;
                // Seeks only when the stream is not already at the segment start.
                if (seekPos != _stream.Position)
                    _stream.Position = seekPos;

                // The final segment is shorter whenever the stream length is not a multiple of
                // SEGLEN.
                int count = (int)Math.Min(SEGLEN,
                    _stream.Length - _stream.Position);
                samples = new byte[count];
                int reads = 0;
                // Read may return fewer bytes than requested, so it repeats until the segment is
                // full.
                while (reads < count)
                    reads +=
                        _stream.Read(samples, reads, count - reads);
            }
            lock (_squawker.GlobalLock)
            {
                // Pins the array so the pointer stays valid while OpenAL copies the data.
                fixed (byte* samplesPtr = samples)
                {
                    Al.alBufferData(bufName, _alFormat, samplesPtr,
                        samples.Length, _stream.Frequency);
                }
                ALException.ThrowIfError(
                    "alBufferData(bufName, _alFormat, " +
                    "samplesPtr, samples.Length, _stream.Frequency)");
            }
        }
    }
}

/*
 * Reads a whole sound stream into one OpenAL buffer when constructed, then hands that buffer name
 * to every instance Play creates. Calls into OpenAL run under the squawker's GlobalLock, while the
 * instance list has its own lock, so Play and RemoveInstance never wait on audio calls.
 */
using System;
using System.Collections.Generic;
using Halfling.Timing;
using Tao.OpenAl;

namespace Halfling.Audio
{
	/// <summary>
	/// A sound held whole in one OpenAL buffer, which all its instances share.
	/// </summary>
	internal class ALSimpleSound : ALSound
	{
		private readonly ALSquawker _squawker;
		private readonly Time _duration;
		private readonly List<ALSimpleSoundInstance> _instances = new List<ALSimpleSoundInstance>();
		private int _bufName;
		private bool _disposed;

		internal ALSimpleSound(ALSquawker squawker, SoundStream stream, AbsolutePath filepath, bool ownsStream)
			: base(filepath)
		{
			_squawker = squawker;
			_duration = stream.Duration;
			int format = GetAlFormat(stream);

			// Read may return fewer bytes than asked, so this loop keeps filling from offset
			// reads; a Length of 1000 might arrive as 600 then 400, and a zero read before that
			// throws.
			var samples = new byte[stream.Length];
			stream.Position = 0;
			int reads = 0;
			while (reads < samples.Length)
			{
				int read = stream.Read(samples, reads, samples.Length - reads);
				if (read == 0)
					throw new System.IO.EndOfStreamException("The sound stream ended early.");
				reads += read;
			}
			if (ownsStream)
				stream.Close();

			lock (_squawker.GlobalLock)
			{
				// Each ThrowIfError runs straight after its call, so an error is pinned to the
				// call that raised it.
				Al.alGenBuffers(1, out _bufName);
				ALException.ThrowIfError("alGenBuffers(1, out _bufName)");
				Al.alBufferData(_bufName, format, samples, samples.Length, stream.Frequency);
				ALException.ThrowIfError("alBufferData(_bufName, format, samples, samples.Length, stream.Frequency)");
			}
		}

		~ALSimpleSound()
		{
			Dispose(false);
		}

		public override int InstanceCount
		{
			get { lock (_instances) return _instances.Count; }
		}

		public override IEnumerable<SoundInstance> Instances
		{
			get
			{
				// A copy is returned, so callers can enumerate while instances are added or
				// removed.
				lock (_instances)
					return _instances.ToArray();
			}
		}

		public override Time Duration
		{
			get { return _duration; }
		}

		/// <summary>
		/// The buffer is deleted here; instances still playing it must have finished first. From
		/// the finalizer an error is only cleared, since throwing there would end the process.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				lock (_squawker.GlobalLock)
				{
					Al.alDeleteBuffers(1, ref _bufName);
					if (disposing)
						ALException.ThrowIfError("alDeleteBuffers(1, ref _bufName)");
					else
						Al.alGetError();
				}
				_disposed = true;
			}

			base.Dispose(disposing);
		}

		internal override ALSoundInstance Play(double volume, double speed, bool loop)
		{
			// Stops an instance from being handed a deleted buffer name.
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			var inst = new ALSimpleSoundInstance(_squawker, this, _bufName, volume, speed, loop);
			lock (_instances)
				_instances.Add(inst);
			return inst;
		}

		internal override void RemoveInstance(ALSoundInstance instance)
		{
			lock (_instances)
				_instances.Remove((ALSimpleSoundInstance)instance);
		}
	}
}

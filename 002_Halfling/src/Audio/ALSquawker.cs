/*
 * Plays sound through OpenAL, with at most one live instance at a time. The constructor opens the
 * default device, creates and activates a context, subscribes to window focus events and starts a
 * background thread. Every 25 ms that thread updates each playing instance and moves stopped ones
 * into a finished set. HandleEvents, called from outside, then removes them and raises their
 * finished notification. Streams up to a size limit become simple sounds; larger ones become
 * streaming sounds that borrow OpenAL buffers from a reuse queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Halfling.Collections;
using Halfling.Timing;
using Halfling.Weak;
using Tao.OpenAl;
using Halfling.Threading;
using System.Linq;

namespace Halfling.Audio
{
	public sealed class ALSquawker : Squawker
	{
		/// <summary>
		/// Set only after the device opens and cleared in Dispose; while it is non-null, further
		/// constructors throw.
		/// </summary>
		private static ALSquawker _cur;
		private readonly Time UPDATE_INTERVAL = new Time(0.025);

		/// <summary>
		/// 44100 * 4 * 1 = 176,400 bytes; streams of at most this length become ALSimpleSound.
		/// </summary>
		internal const int MAX_SIMPLE_SOUND_SIZE = 44100 * 4 * 1;
		internal const int STREAMING_SEGMENT_SIZE = 44100;
		internal const int STREAMING_SEGMENT_COUNT = 4;

		private readonly Windows.Window _window;
		/// <summary>
		/// Starts true, so instances played before any focus event still receive
		/// OnWindowGainedFocus.
		/// </summary>
		private bool _windowHasFocus = true;
		/// <summary>
		/// The handlers are kept in fields so Dispose can unsubscribe the same delegate objects.
		/// </summary>
		private readonly WeakEventHandler<EventArgs> _windowActivatedHandler;
		private readonly WeakEventHandler<EventArgs> _windowRestoredHandler;
		private readonly WeakEventHandler<EventArgs> _windowDeactivatedHandler;
		private readonly WeakEventHandler<EventArgs> _windowMinimizedHandler;
		private readonly List<ALSoundInstance> _instances = new List<ALSoundInstance>();
		/// <summary>
		/// Filled by the updater thread and drained by HandleEvents, so InvokeFinished runs on the
		/// thread calling HandleEvents rather than the updater.
		/// </summary>
		private readonly Set<ALSoundInstance> _finishedInstances = new Set<ALSoundInstance>();
		private readonly IntPtr _device;
		private readonly IntPtr _context;
		/// <summary>
		/// Holds released OpenAL buffer names for reuse; they are not deleted when released.
		/// </summary>
		private readonly Queue<int> _streamingBuffers = new Queue<int>();
		internal LockObject GlobalLock = new LockObject();
		private Thread _updaterThread;
		private bool _disposed;

		public override IEnumerable<SoundInstance> Instances
		{
			get
			{
				foreach (var inst in _instances)
					yield return inst;
			}
		}

		public ALSquawker(Windows.Window window)
		{
			if (_cur != null)
			{
				GC.SuppressFinalize(this);
				throw new InvalidOperationException("Only one ALSquawker may be created at a time.");
			}

			// The device is opened before anything else is set up, so a machine without a sound
			// device fails here with nothing to undo, and the finalizer is skipped.
			_device = Alc.alcOpenDevice(null);
			if (_device == IntPtr.Zero)
			{
				GC.SuppressFinalize(this);
				throw new ALCException("alcOpenDevice(null)", Alc.alcGetError(IntPtr.Zero));
			}

			_cur = this;

			_window = window;
			window.Activated += _windowActivatedHandler = new WeakEventHandler<EventArgs>(OnWindowGainedFocus);
			window.Restored += _windowRestoredHandler = new WeakEventHandler<EventArgs>(OnWindowGainedFocus);
			window.Deactivated += _windowDeactivatedHandler = new WeakEventHandler<EventArgs>(OnWindowLostFocus);
			window.Minimized += _windowMinimizedHandler = new WeakEventHandler<EventArgs>(OnWindowLostFocus);

			_context = Alc.alcCreateContext(_device, IntPtr.Zero);
			ALCException.ThrowIfError("alcCreateContext(_device)", _device);

			Alc.alcMakeContextCurrent(_context);
			ALCException.ThrowIfError("alcMakeContextCurrent(_context)", _device);

			// As a background thread it does not keep the process alive.
			_updaterThread = new Thread(Updater)
			{
				IsBackground = true,
			};
			_updaterThread.Start();
		}

		~ALSquawker()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The loop never exits on its own, so it is aborted and joined before the
					// context it works with is torn down.
					_updaterThread.Abort();
					_updaterThread.Join();
					_updaterThread = null;

					_window.Activated -= _windowActivatedHandler;
					_window.Restored -= _windowRestoredHandler;
					_window.Deactivated -= _windowDeactivatedHandler;
					_window.Minimized -= _windowMinimizedHandler;
				}

				// The context is detached before it is destroyed, and the device is closed last.
				Alc.alcMakeContextCurrent(IntPtr.Zero);
				ALCException.ThrowIfError("alcMakeContextCurrent(IntPtr.Zero)", _device);
				Alc.alcDestroyContext(_context);
				ALCException.ThrowIfError("alcDestroyContext(_context)", _device);
				Alc.alcCloseDevice(_device);

				_cur = null;

				_disposed = true;
			}

			base.Dispose(disposing);
		}

		public override void HandleEvents()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			// Locks are taken in the same order as in Updater, _instances then _finishedInstances,
			// so the two threads cannot deadlock.
			lock (_instances)
			{
				lock (_finishedInstances)
				{
					if (_finishedInstances.Count > 0)
					{
						foreach (var inst in _finishedInstances)
						{
							((ALSound)inst.Sound).RemoveInstance(inst);
							_instances.Remove(inst);
							inst.InvokeFinished();
						}
						// Clearing the set ensures each finished instance is removed and announced
						// only once.
						_finishedInstances.Clear();
					}
				}
			}
		}

		public override Sound CreateSound(string filename)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			var stream = SoundStream.FromFile(filename);
			// For example, a 100,000-byte stream is loaded as a simple sound and a 200,000-byte
			// one is streamed. The last argument is true here and false when the caller supplies
			// the stream.
			if (stream.Length <= MAX_SIMPLE_SOUND_SIZE)
				return new ALSimpleSound(this, stream, new AbsolutePath(filename), true);
			else
				return new ALStreamingSound(this, stream, new AbsolutePath(filename), true);
		}

		public override Sound CreateSound(SoundStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (stream.Length <= MAX_SIMPLE_SOUND_SIZE)
				return new ALSimpleSound(this, stream, null, false);
			else
				return new ALStreamingSound(this, stream, null, false);
		}

		public override SoundInstance Play(Sound sound, double volume, double speed, bool loop)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			// A null sound yields a null instance rather than an exception.
			if (sound == null)
				return null;

			var instance = ((ALSound)sound).Play(volume, speed, loop);

			// A new instance is told about focus only when the window has it; in that case it gets
			// the same call the focus handlers make.
			if (_windowHasFocus)
				instance.OnWindowGainedFocus();

			lock (_instances)
			{
				_instances.Add(instance);
			}
			return instance;
		}
		
		public override string GetDebugText()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			var ret = new StringBuilder("");
			ret.Append(GetType().Name + "\n");
			ret.Append("  Sound Instances: " + _instances.Count + "\n");
			return ret.ToString();
		}

		internal int GetStreamingBuffer()
		{
			lock (_streamingBuffers)
			{
				// A released buffer is reused first. A new one is generated only when the queue is
				// empty, under GlobalLock.
				if (_streamingBuffers.Count > 0)
				{
					return _streamingBuffers.Dequeue();
				}
				else
				{
					int ret;
					lock (GlobalLock)
					{
						Al.alGenBuffers(1, out ret);
						ALException.ThrowIfError("alGenBuffers(1, out bufName)");
					}
					return ret;
				}
			}
		}

		internal void ReleaseStreamingBuffer(int bufName)
		{
			lock (_streamingBuffers)
			{
				_streamingBuffers.Enqueue(bufName);
			}
		}

		private void OnWindowGainedFocus(object sender, EventArgs e)
		{
			_windowHasFocus = true;
			lock (_instances)
			{
				foreach (var inst in _instances)
				{
					inst.OnWindowGainedFocus();
				}
			}
		}

		private void OnWindowLostFocus(object sender, EventArgs e)
		{
			_windowHasFocus = false;
			lock (_instances)
			{
				foreach (var inst in _instances)
				{
					inst.OnWindowLostFocus();
				}
			}
		}

		private void Updater()
		{
			while (true)
			{
				lock (_instances)
				{
					lock (_finishedInstances)
					{
						foreach (var inst in _instances)
						{
							// Instances already stopped but not yet removed by HandleEvents are
							// skipped, so they are neither updated nor checked again.
							if (_finishedInstances.Contains(inst))
								continue;
							inst.Update();
							if (inst.CheckStopped())
							{
								_finishedInstances.Add(inst);
							}
						}
					}
				}
				// The interval is 0.025 s, which is 25 ms. Both locks are released while sleeping,
				// so HandleEvents, Play and the focus handlers can proceed.
				Thread.Sleep((TimeSpan)UPDATE_INTERVAL);
			}
		}
	}
}

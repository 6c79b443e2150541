/*
 * Plays one OpenAL source bound to a preloaded buffer and exposes its volume, speed, looping,
 * position and pause/stop state. The constructor creates the source, binds the buffer, applies the
 * settings through the property setters and starts playback. Wherever both locks are held, the
 * instance's _syncRoot is taken before the squawker's GlobalLock, and every OpenAL call runs under
 * GlobalLock. CheckStopped polls the source state and deletes the source once playback has ended,
 * after which the property setters only record values.
 */
using System;
using Tao.OpenAl;
using Halfling.Threading;
using Halfling.Timing;

namespace Halfling.Audio
{
	internal class ALSimpleSoundInstance : ALSoundInstance
	{
		readonly ALSquawker _squawker;
		readonly ALSimpleSound _sound;
		/// <summary>
		/// Zero means there is no source, either because creation failed or because CheckStopped
		/// deleted it; the property setters and focus handlers skip OpenAL calls while it is zero.
		/// </summary>
		int _sourceName;
		/// <summary>
		/// Starts false, so a Volume set before OnWindowGainedFocus reaches the source as a gain of
		/// 0 while p_volume keeps the requested value.
		/// </summary>
		bool _windowHasFocus;
		bool _stopped;
		bool _paused;

		public override Sound Sound { get { return _sound; } }
		public override bool IsStopped { get { return _stopped; } }
		/// <summary>
		/// Pause or Resume runs only when the state actually changes, so assigning the current
		/// value does nothing and never hits the exceptions those methods throw.
		/// </summary>
		public override bool IsPaused { get { return _paused; } set { lock (_syncRoot) { if (IsPaused && !value) Resume(); else if (!IsPaused & value) Pause(); } } }
		bool p_loop;		public override bool Loop     { get { return p_loop;     } set { lock (_syncRoot) { p_loop = value;     if (_sourceName != 0) lock (_squawker.GlobalLock) { Al.alSourcei(_sourceName, Al.AL_LOOPING, value ? Al.AL_TRUE : Al.AL_FALSE); ALException.ThrowIfError("alSourcei(_sourceName, Al.AL_LOOPING, value ? Al.AL_TRUE : Al.AL_FALSE)"); } } } }
		/// <summary>
		/// p_volume always keeps the requested value, but the source gets it only while the window
		/// has focus and gets 0 otherwise, so OnWindowGainedFocus can restore it later.
		/// </summary>
		double p_volume;	public override double Volume { get { return p_volume; } set { lock (_syncRoot) { p_volume = value; if (_sourceName != 0) if (_windowHasFocus) lock (_squawker.GlobalLock) { Al.alSourcef(_sourceName, Al.AL_GAIN, (float) value); ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, (float)value)"); } else lock (_squawker.GlobalLock) { Al.alSourcef(_sourceName, Al.AL_GAIN, 0);              ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, 0)"); } } } }
		double p_speed;		public override double Speed  { get { return p_speed;  } set { lock (_syncRoot) { p_speed  = value; if (_sourceName != 0) lock (_squawker.GlobalLock) { Al.alSourcef(_sourceName, Al.AL_PITCH, (float) value); ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_PITCH, (float)value)"); } } } }
		
		/// <summary>
		/// Reads and writes the source's playback offset in seconds; once the source is gone the
		/// getter returns Time.Zero and the setter does nothing.
		/// </summary>
		public override Time Position
		{
			get
			{ lock (_syncRoot)
			  { if (_sourceName == 0) return Time.Zero;
				float secOffset;
				lock (_squawker.GlobalLock)
				{ Al.alGetSourcef(_sourceName, Al.AL_SEC_OFFSET, out secOffset);
				  ALException.ThrowIfError("alGetSourcef(_sourceName, Al.AL_SEC_OFFSET, out secOffset)");
				}
				return Time.FromSeconds(secOffset);
			  }
			}
			set
			{ lock (_syncRoot)
			  { if (_sourceName != 0) lock (_squawker.GlobalLock)
			  { Al.alSourcef(_sourceName, Al.AL_SEC_OFFSET, (float) value); ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_SEC_OFFSET, value / 1000f)"); }
			  }
			}
		}
		
		readonly LockObject _syncRoot = new LockObject();
		
		/// <summary>
		/// If alGenSources fails, the instance is still constructed without a source, and the first
		/// CheckStopped then reports it as stopped.
		/// </summary>
		internal ALSimpleSoundInstance(ALSquawker squawker, ALSimpleSound sound, int bufName, double volume, double speed, bool loop)
		{	_squawker = squawker;
			_sound    = sound; 
			
			// Create a source instance for this sound.
			lock (_squawker.GlobalLock)
			{	Al.alGenSources(1, out _sourceName);
				// A failed source generation is cleared from the OpenAL error state here rather
				// than thrown.
				if (Al.alGetError() != Al.AL_NO_ERROR)
					_sourceName = 0;
				
				// Bind the backing buffer for playback.
				if (_sourceName != 0)
				{	Al.alSourcei(_sourceName, Al.AL_BUFFER, bufName);
					ALException.ThrowIfError("alSourcei(_sourceName, Al.AL_BUFFER, bufName)");
				}
			}
			
			// Initialize the sound properties via the respective instance properties.
			Volume = volume;
			Speed  = speed;
			Loop   = loop;
			
			// Start playback of the bound buffer.
			if (_sourceName != 0) lock (_squawker.GlobalLock)
			{	Al.alSourcePlay(_sourceName);
				Al.alGetError(); // Don't error check, because this is just a hint call.
			}
		}
		
		/// <summary>
		/// A second Stop throws; stopping also clears _paused, so the instance reports stopped but
		/// not paused.
		/// </summary>
		public override void Stop()
		{ lock (_syncRoot)
		  { if (IsStopped) throw new InvalidOperationException("This sound instance has been stopped and thus may not be stopped again.");
			lock (_squawker.GlobalLock)
			{ Al.alSourceStop(_sourceName); ALException.ThrowIfError("alSourceStop(_sourceName)"); }
			_stopped = true;
			_paused  = false;
		  }
		}
		
		public override void Pause()
		{ lock (_syncRoot)
		  { if (IsStopped) throw new InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
			if (IsPaused)  throw new InvalidOperationException("This sound instance has already been paused.");
			lock (_squawker.GlobalLock)
			{ Al.alSourcePause(_sourceName); ALException.ThrowIfError("alSourcePause(_sourceName)"); }
			_paused = true;
		  }
		}
		
		/// <summary>
		/// If restarting playback fails, the source is stopped instead, and _paused is cleared
		/// either way.
		/// </summary>
		public override void Resume()
		{ lock (_syncRoot)
		  { if (IsStopped) throw new InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
			if (!IsPaused) throw new InvalidOperationException("This sound instance has not been paused.");
			lock (_squawker.GlobalLock)
			{ Al.alSourcePlay(_sourceName);
			  if (Al.alGetError() != Al.AL_NO_ERROR) { Al.alSourceStop(_sourceName); ALException.ThrowIfError("alSourceStop(_sourceName)"); }
			}
			_paused = false;
		  }
		}
		
		new internal void InvokeFinished()
		{ base.InvokeFinished(); }
		
		/// <summary>
		/// A missing source counts as stopped, and so does AL_INITIAL. On a stop, the buffer is
		/// unbound before the source is deleted and _sourceName is reset to 0, so later calls take
		/// the first branch and return true without touching OpenAL.
		/// </summary>
		internal override bool CheckStopped()
		{ lock (_syncRoot)
			if (_sourceName == 0) { _stopped = true; _paused = false; return true; }
			else lock (_squawker.GlobalLock)
		  { int sourceState;
			Al.alGetSourcei(_sourceName, Al.AL_SOURCE_STATE, out sourceState);
			ALException.ThrowIfError("alGetSourcei(_sourceName, Al.AL_SOURCE_STATE, out sourceState)");
			_stopped = (sourceState == Al.AL_STOPPED || sourceState == Al.AL_INITIAL);
			_paused  = (sourceState == Al.AL_PAUSED);
			if (_stopped)
			{ Al.alSourcei(_sourceName, Al.AL_BUFFER, 0); ALException.ThrowIfError("alSourcei(_sourceName, Al.AL_BUFFER, 0)");
			  Al.alDeleteSources(1, ref _sourceName); ALException.ThrowIfError("alDeleteSources(1, ref _sourceName)");
			  _sourceName = 0;
			}
			return _stopped;
		  }
		}
		
		/// <summary>
		/// Mutes by setting the gain to 0 without changing Volume, so OnWindowGainedFocus can
		/// restore the stored level.
		/// </summary>
		internal override void OnWindowLostFocus()
		{ _windowHasFocus = false;
		  if (_sourceName != 0) lock (_syncRoot) lock (_squawker.GlobalLock)
		  { Al.alSourcef(_sourceName, Al.AL_GAIN, 0);              ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, 0)"); }
		}
		internal override void OnWindowGainedFocus()
		{ _windowHasFocus = true;
		  if (_sourceName != 0) lock (_syncRoot) lock (_squawker.GlobalLock)
		  { Al.alSourcef(_sourceName, Al.AL_GAIN, (float) Volume); ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, (float)Volume)"); }
		}
	}
}

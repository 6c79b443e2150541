/*
 * Plays a streamed sound on one OpenAL source by keeping a short queue of segment buffers fed from
 * an ALStreamingSound. _queuedSegments mirrors the source's buffer queue in the same order, so its
 * front is the segment the source's offset is measured from. Update swaps each finished buffer for
 * the next segment, wrapping to segment 0 when looping. Seeking and changing Loop stop the source,
 * release and unqueue everything, and requeue from the target segment. Code that takes both locks
 * takes _syncRoot before squawker.GlobalLock, and CheckStopped deletes the source once it stops,
 * leaving _sourceName at 0.
 */
using System;
using System.Collections.Generic;
using Halfling.Timing;
using Halfling.Threading;
using Tao.OpenAl;

namespace Halfling.Audio
{
	internal class ALStreamingSoundInstance : ALSoundInstance
	{
		#region Constructor

		/// <summary>
		/// If alGenSources fails, _sourceName stays 0 and nothing is queued or played; Position
		/// then reports zero and CheckStopped reports the instance stopped.
		/// </summary>
		internal ALStreamingSoundInstance(ALSquawker squawker, ALStreamingSound sound, double volume, double speed, Boolean loop)
		{
			_squawker = squawker;
			_sound = sound;

			lock (squawker.GlobalLock) {
				Al.alGenSources(1, out _sourceName);
				if (Al.alGetError() != Al.AL_NO_ERROR) {
					_sourceName = 0;
				}
			}

			this.Volume = volume;
			this.Speed = speed;
			// Sets the field rather than the Loop property, whose setter would stop and requeue a
			// source that has nothing queued yet.
			this.p_loop = loop;

			if (_sourceName != 0) {
				QueueInitSegments(0);

				lock (squawker.GlobalLock) {
					Al.alSourcePlay(_sourceName);
					// Reads alGetError to clear any error from starting playback instead of
					// throwing from the constructor.
					Al.alGetError();
				}
			}
		}

		#endregion

		#region Fields

		private readonly LockObject _syncRoot = new LockObject();

		private readonly ALSquawker _squawker;
		private readonly ALStreamingSound _sound;
		private Int32 _sourceName;
		/// <summary>
		/// Starts false, so the gain set during construction is 0 until OnWindowGainedFocus runs.
		/// </summary>
		private Boolean _windowHasFocus;
		private Boolean _stopped;
		private Boolean _paused;
		/// <summary>
		/// Segment indices of the buffers currently queued on the source, oldest first.
		/// </summary>
		private readonly Queue<Int32> _queuedSegments = new Queue<Int32>();

		#endregion

		#region Properties

		public override Sound Sound  {
			get { return _sound; }
		}

		public override Boolean IsStopped {
			get { return _stopped; }
		}

		public override Boolean IsPaused {
			get { return _paused; }
			// Goes through Pause and Resume so their stopped checks apply; setting the current
			// value does nothing.
			set {
				lock (_syncRoot) {
					if (IsPaused && !value) {
						Resume();
					} else if (!IsPaused && value) {
						Pause();
					}
				}
			}
		}

		private Boolean p_loop;

		public override Boolean Loop {
			get { return p_loop; }
			set {
				lock (_syncRoot) {
					p_loop = value;

					// Rebuilds the queue at the current position so it matches the new setting: a
					// non-looping queue ends at the last segment, a looping one wraps to segment
					// 0.
					if (_sourceName != 0) {
						lock (_squawker.GlobalLock) {
							Boolean playing = !this.IsPaused;
							// Position is read before the queue is torn down, since it depends on
							// the front of _queuedSegments.
							Time pos = this.Position;

							Al.alSourceStop(_sourceName);
							ALException.ThrowIfError("alSourceStop(_sourceName)");

							UnqueueAllSegments();

							Time segDur = _sound.GetSegmentDuration();
							Int32 startSeg = (Int32)(pos / segDur);
							Time remaining = pos - segDur * startSeg;

							QueueInitSegments(startSeg);
							Al.alSourcef(_sourceName, Al.AL_SEC_OFFSET, (Single)(Double)remaining);
							ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_SEC_OFFSET, remaining / 1000f)");

							if (playing) {
								Al.alSourcePlay(_sourceName);
								// If playback cannot start, the source is stopped so the next
								// CheckStopped ends the instance; an error from that stop is
								// thrown.
								if (Al.alGetError() != Al.AL_NO_ERROR) {
									Al.alSourceStop(_sourceName);
									ALException.ThrowIfError("alSourceStop(_sourceName)");
								}
							} else {
								// Playing then pausing leaves the source paused at the new offset
								// instead of in the initial state, which CheckStopped would treat
								// as stopped.
								Al.alSourcePlay(_sourceName);
								Al.alSourcePause(_sourceName);
								ALException.ThrowIfError("alSourcePause(_sourceName)");
							}
						}
					}
				}
			}
		}

		private Double p_volume;

		public override Double Volume {
			get { return p_volume; }
			set {
				lock (_syncRoot) {
					p_volume = value;

					// The value is always stored; the source gain gets it only while the window
					// has focus, otherwise 0, and OnWindowGainedFocus applies it later.
					if (_sourceName != 0) 
						if (_windowHasFocus)
							lock (_squawker.GlobalLock) {
								Al.alSourcef(_sourceName, Al.AL_GAIN, (Single)value);
								ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, (float)value)");
							}
						else
							lock (_squawker.GlobalLock) {
								Al.alSourcef(_sourceName, Al.AL_GAIN, (Single)0);
								ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, 0)");
							}
				}
			}
		}

		private Double p_speed;

		public override Double Speed {
			get { return p_speed; }
			set {
				lock (_syncRoot) {
					p_speed = value;

					if (_sourceName != 0) {
						lock (_squawker.GlobalLock) {
							Al.alSourcef(_sourceName, Al.AL_PITCH, (Single)value);
							ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_PITCH, (float)value)");
						}
					}
				}
			}
		}

		public override Time Position {
			get {
				lock (_syncRoot) {
					if (_sourceName != 0) {
						Int32 segment;

						// The queue can be empty once a non-looping sound has played its last
						// segments; the position is then the end of the last segment.
						segment = _queuedSegments.Count > 0 ? _queuedSegments.Peek() : _sound.GetSegmentCount();
						if (segment >= 0) {
							Time basePos;
							Single secOffset;

							// The source offset counts from the start of the oldest buffer still
							// queued, which is the front of _queuedSegments. Example: with
							// 2-second segments, front segment 3 and an offset of 0.5 s, the
							// position is 6 + 0.5 = 6.5 s.
							basePos = (Double)segment * _sound.GetSegmentDuration();

							lock (_squawker.GlobalLock) {
								Al.alGetSourcef(_sourceName, Al.AL_SEC_OFFSET, out secOffset);
								ALException.ThrowIfError("alGetSourcef(_sourceName, Al.AL_SEC_OFFSET, out secOffset)");
							}
							
							return basePos + Time.FromSeconds(secOffset);
						} else {
							throw new Exception("Internal error: Could not match buffer with segment.");
						}
					} else {
						return Time.Zero;
					}
				}
			}
			set {
				lock (_syncRoot) {
					if (_sourceName != 0) {
						lock (_squawker.GlobalLock) {
							Boolean playing = !this.IsPaused;

							// Stopping first marks every queued buffer processed, which OpenAL
							// requires before buffers can be unqueued.
							Al.alSourceStop(_sourceName);
							ALException.ThrowIfError("alSourceStop(_sourceName)");

							UnqueueAllSegments();

							Time segDur = _sound.GetSegmentDuration();
							// Example: seeking to 7.5 s with 2-second segments gives startSeg 3
							// and a remaining offset of 1.5 s.
							Int32 startSeg = (Int32)(value / segDur);
							Time remaining = value - segDur * startSeg;

							QueueInitSegments(startSeg);
							Al.alSourcef(_sourceName, Al.AL_SEC_OFFSET, (Single)(Double)remaining);
							ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_SEC_OFFSET, remaining / 1000f)");

							if (playing) {
								Al.alSourcePlay(_sourceName);
								if (Al.alGetError() != Al.AL_NO_ERROR) {
									Al.alSourceStop(_sourceName);
									ALException.ThrowIfError("alSourceStop(_sourceName)");
								}
							} else {
								// Same play-then-pause as in the Loop setter, so the instance
								// stays paused rather than initial.
								Al.alSourcePlay(_sourceName);
								Al.alSourcePause(_sourceName);
								ALException.ThrowIfError("alSourcePause(_sourceName)");
							}
						}
					}
				}
			}
		}

		#endregion

		#region Methods

		public override void Stop()
		{
			lock (_syncRoot) {
				if (this.IsStopped)
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be stopped again.");

				lock (_squawker.GlobalLock) {
					Al.alSourceStop(_sourceName);
					ALException.ThrowIfError("alSourceStop(_sourceName)");
				}

				_stopped = true;
				_paused = false;
			}
		}

		public override void Pause()
		{
			lock (_syncRoot) {
				if (this.IsStopped)
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
				if (this.IsPaused)
					throw new InvalidOperationException("This sound instance has already been paused.");

				lock (_squawker.GlobalLock) {
					Al.alSourcePause(_sourceName);
					ALException.ThrowIfError("alSourcePause(_sourceName)");
				}

				_paused = true;
			}
		}

		public override void Resume()
		{
			lock (_syncRoot) {
				if (this.IsStopped)
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
				if (!this.IsPaused)
					throw new InvalidOperationException("This sound instance has not been paused.");

				lock (_squawker.GlobalLock) {
					Al.alSourcePlay(_sourceName);
					if (Al.alGetError() != Al.AL_NO_ERROR) {
						Al.alSourceStop(_sourceName);
						ALException.ThrowIfError("alSourceStop(_sourceName)");
					}
				}

				_paused = false;
			}
		}

		internal void InvokeFinished()
		{
			base.InvokeFinished();
		}

		/// <summary>
		/// Runs only while not stopped and a source exists; each buffer OpenAL reports processed is
		/// unqueued, its segment released, and the segment after the last queued one is queued in
		/// its place.
		/// </summary>
		internal override void Update()
		{
			lock (_syncRoot) {
				if (!this.IsStopped) {
					if (_sourceName != 0) {
						lock (_squawker.GlobalLock) {
							Int32 processed;

							Al.alGetSourcei(_sourceName, Al.AL_BUFFERS_PROCESSED, out processed);
							ALException.ThrowIfError("alGetSourcei(_sourceName, Al.AL_BUFFERS_PROCESSED, out processed)");

							while (processed > 0) {
								Int32 dequeuedBuf = 0;
								Al.alSourceUnqueueBuffers(_sourceName, 1, ref dequeuedBuf);
								ALException.ThrowIfError("alSourceUnqueueBuffers(_sourceName, 1, ref dequeuedBuf)");

								Int32 dequedSeg = _queuedSegments.Dequeue();
								_sound.ReleaseSegmentBuffer(dequedSeg);
								// The queue holds consecutive segments, so the next one is the
								// dequeued index plus the remaining count plus 1: with [5,6,7,8]
								// and 5 done, 5 + 3 + 1 = 9. With 10 segments and looping,
								// dequeuing 6 from [6,7,8,9] gives 10, which wraps to 0.
								Int32 enqueuedSeg = dequedSeg + _queuedSegments.Count + 1;
								Int32 segCount = _sound.GetSegmentCount();
								// Without looping nothing is queued past the last segment, so the
								// queue drains and the source stops by itself.
								if (this.Loop || enqueuedSeg < segCount) {
									if (enqueuedSeg >= segCount) {
										enqueuedSeg = enqueuedSeg % segCount;
									}

									Int32 bufToEnqueue = _sound.GetSegmentBuffer(enqueuedSeg);
									Al.alSourceQueueBuffers(_sourceName, 1, ref bufToEnqueue);
									ALException.ThrowIfError("alSourceQueueBuffers(_sourceName, 1, ref bufToEnqueue)");

									_queuedSegments.Enqueue(enqueuedSeg);
								}

								processed--;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Syncs _stopped and _paused with the source state and returns whether the instance has
		/// stopped.
		/// </summary>
		internal override Boolean CheckStopped()
		{
			lock (_syncRoot) {
				if (_sourceName != 0) {
					lock (_squawker.GlobalLock) {
						Int32 sourceState;

						Al.alGetSourcei(_sourceName, Al.AL_SOURCE_STATE, out sourceState);
						ALException.ThrowIfError("alGetSourcei(_sourceName, Al.AL_SOURCE_STATE, out sourceState)");
						// AL_INITIAL counts as stopped, so a source that was never started ends
						// the instance.
						_stopped = sourceState == Al.AL_STOPPED || sourceState == Al.AL_INITIAL;
						_paused = sourceState == Al.AL_PAUSED;
						if (_stopped) {
							UnqueueAllSegments();
							// Once stopped, the segments are released and the source deleted;
							// _sourceName 0 makes later calls take the else branch.
							Al.alDeleteSources(1, ref _sourceName);
							ALException.ThrowIfError("alDeleteSources(1, ref _sourceName)");
							_sourceName = 0;
						}
					}
				} else {
					_stopped = true;
					_paused = false;
				}
				return _stopped;
			}
		}

		internal override void OnWindowLostFocus()
		{
			_windowHasFocus = false;
			if (_sourceName != 0) {
				lock (_syncRoot) {
					lock (_squawker.GlobalLock) {
						Al.alSourcef(_sourceName, Al.AL_GAIN, 0);
						ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, 0)");
					}
				}
			}
		}

		internal override void OnWindowGainedFocus()
		{
			_windowHasFocus = true;
			if (_sourceName != 0) {
				lock (_syncRoot) {
					lock (_squawker.GlobalLock) {
						Al.alSourcef(_sourceName, Al.AL_GAIN, (Single)Volume);
						ALException.ThrowIfError("alSourcef(_sourceName, Al.AL_GAIN, (float)Volume)");
					}
				}
			}
		}

		/// <remarks>Assumes that the buffers have been unqueued and FIFO queue is empty.</remarks>
		private void QueueInitSegments(Int32 startSeg)
		{
			// Queues up to maxQueued buffers starting at startSeg and records each segment in
			// _queuedSegments in the same order.
			const int maxQueued = 4;
			Int32 segmentCount;

			Int32 qCount = maxQueued;
			segmentCount = _sound.GetSegmentCount();
			// Without looping the count is cut to the segments left: 10 segments from 8 queues 8
			// and 9, while looping queues 8, 9, 0, 1.
			if (!this.Loop && qCount + startSeg > segmentCount) {
				qCount = segmentCount - startSeg;
			}

			for (Int32 i = 0; i < qCount; i++) {
				Int32 segToPlay = startSeg + i;
				if (segToPlay >= segmentCount) {
					segToPlay = segToPlay % segmentCount;
				}

				Int32 bufName = _sound.GetSegmentBuffer(segToPlay);
				lock (_squawker.GlobalLock) {
					Al.alSourceQueueBuffers(_sourceName, 1, ref bufName);
					ALException.ThrowIfError("alSourceQueueBuffers(_sourceName, 1, ref bufName)");
				}

				_queuedSegments.Enqueue(segToPlay);
			}
		}

		private void UnqueueAllSegments()
		{
			// Releases every tracked segment, then unqueues only the buffers the source reports
			// processed, which is why callers stop the source before calling this.
			while (_queuedSegments.Count > 0) {
				Int32 seg = _queuedSegments.Dequeue();
				_sound.ReleaseSegmentBuffer(seg);
			}

			lock (_squawker.GlobalLock) {
				Int32 processedCount;
				Al.alGetSourcei(_sourceName, Al.AL_BUFFERS_PROCESSED, out processedCount);
				ALException.ThrowIfError("alGetSourcei(_sourceName, Al.AL_BUFFERS_PROCESSED, out processed)");

				while (processedCount > 0) {
					Int32 unqueuedBuffer = 0;
					Al.alSourceUnqueueBuffers(_sourceName, 1, ref unqueuedBuffer);
					ALException.ThrowIfError("alSourceUnqueueBuffers(_sourceName, 1, ref dequeuedBuf)");
					processedCount--;
				}
			}
		}

		#endregion
	}
}

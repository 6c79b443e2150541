/*
 * Base for OpenAL-backed sounds: subclasses start playing instances, remove finished ones, and use
 * GetAlFormat to choose a buffer format.
 */
using System;

namespace Halfling.Audio
{
	internal abstract class ALSound : Sound
	{
		internal abstract ALSoundInstance Play(double volume, double speed, bool loop);
		internal abstract void RemoveInstance(ALSoundInstance instance);
		
		internal ALSound(AbsolutePath filepath) : base(filepath)
		{  }
		
		/// <summary>
		/// Maps sample width and channel count to an OpenAL format; for example, 2 bytes per sample
		/// with 2 channels gives AL_FORMAT_STEREO16. Only 1 or 2 bytes and 1 or 2 channels are
		/// supported, and any other value throws NotSupportedException.
		/// </summary>
		protected static int GetAlFormat(SoundStream stream)
		{
			switch (stream.BytesPerSample)
			{
				case 1: switch (stream.ChannelCount)
				{
					case 1:  return Tao.OpenAl.Al.AL_FORMAT_MONO8;
					case 2:  return Tao.OpenAl.Al.AL_FORMAT_STEREO8;
					default: throw new NotSupportedException("Cannot create OpenAL format for " + stream.ChannelCount + " channels.");
				}
				case 2: switch (stream.ChannelCount)
				{
					case 1:  return Tao.OpenAl.Al.AL_FORMAT_MONO16;
					case 2:  return Tao.OpenAl.Al.AL_FORMAT_STEREO16;
					default: throw new NotSupportedException("Cannot create OpenAL format for " + stream.ChannelCount + " channels.");
				}
				default: throw new NotSupportedException("Cannot create OpenAL format for " + stream.BytesPerSample + " byte sample sizes.");
			}
		}
	}
}

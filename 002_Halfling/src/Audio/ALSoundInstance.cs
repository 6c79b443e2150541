/*
 * Base for OpenAL sound instances, adding a stop check plus update and window-focus hooks that
 * default to doing nothing.
 */
using Halfling.Timing;

namespace Halfling.Audio
{
	internal abstract class ALSoundInstance : SoundInstance
	{
		internal abstract bool CheckStopped();
		
		new internal void InvokeFinished()
		{ base.InvokeFinished(); }
		
		internal virtual void Update()
		{ }
		
		internal virtual void OnWindowLostFocus()
		{ }
		
		internal virtual void OnWindowGainedFocus()
		{ }
	}
}

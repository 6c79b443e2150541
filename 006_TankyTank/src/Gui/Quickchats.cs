/*
 * Holds the optional text for each of the twelve function keys, loaded by the serializer; a slot
 * left out stays null. GetQuickchat checks F1 through F12 in order and returns the text of the
 * first key pressed.
 */
using Halfling.Input;
using Halfling.Serialization;

namespace TankyTank.Gui
{
	[AutoSerializable]
	internal class Quickchats
	{
		[Serial, Optional(null)]
		public string F1;

		[Serial, Optional(null)]
		public string F2;

		[Serial, Optional(null)]
		public string F3;

		[Serial, Optional(null)]
		public string F4;

		[Serial, Optional(null)]
		public string F5;

		[Serial, Optional(null)]
		public string F6;

		[Serial, Optional(null)]
		public string F7;

		[Serial, Optional(null)]
		public string F8;

		[Serial, Optional(null)]
		public string F9;

		[Serial, Optional(null)]
		public string F10;

		[Serial, Optional(null)]
		public string F11;

		[Serial, Optional(null)]
		public string F12;

		/// <summary>
		/// If several keys are pressed at once, the lowest-numbered one wins. Null comes back both
		/// when no key was pressed and when the pressed key's slot is unset, so callers cannot tell
		/// these cases apart.
		/// </summary>
		public string GetQuickchat(Keyboard kb)
		{
			if(kb.KeyWasPressed(Key.F1))
			{
				return F1;
			}
			else if(kb.KeyWasPressed(Key.F2))
			{
				return F2;
			}
			else if(kb.KeyWasPressed(Key.F3))
			{
				return F3;
			}
			else if(kb.KeyWasPressed(Key.F4))
			{
				return F4;
			}
			else if(kb.KeyWasPressed(Key.F5))
			{
				return F5;
			}
			else if(kb.KeyWasPressed(Key.F6))
			{
				return F6;
			}
			else if(kb.KeyWasPressed(Key.F7))
			{
				return F7;
			}
			else if(kb.KeyWasPressed(Key.F8))
			{
				return F8;
			}
			else if(kb.KeyWasPressed(Key.F9))
			{
				return F9;
			}
			else if(kb.KeyWasPressed(Key.F10))
			{
				return F10;
			}
			else if(kb.KeyWasPressed(Key.F11))
			{
				return F11;
			}
			else if(kb.KeyWasPressed(Key.F12))
			{
				return F12;
			}
			else
			{
				return null;
			}
		}
	}
}

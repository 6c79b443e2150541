/*
 * Tracks keyboard state from frame to frame. Poll reads SDL's key state array, maps codes through
 * _keyMap into a fresh set of keys, and keeps the last set as the previous one; the combination
 * queries compare these two sets. Characters from the window's CharTyped event collect in a
 * pending queue, and Poll moves them into the queue callers read. Dispose unsubscribes from the
 * window event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Halfling.Windows;
using Tao.Sdl;

namespace Halfling.Input
{
	/// <summary>
	/// The SDL keyboard: keys from SDL_GetKeyState, typed characters from the window's CharTyped
	/// event. Poll once per frame, after the window has handled its events; the characters typed
	/// before a poll can be dequeued until the next poll.
	/// </summary>
	public sealed class StandardKeyboard : Keyboard
	{
		/// <summary>
		/// Only these keys are checked when a query asks for exclusive modifiers.
		/// </summary>
		private static readonly Key[] _modifiers =
		{
			Key.LShift, Key.RShift, Key.LControl, Key.RControl, Key.LAlt, Key.RAlt, Key.LMeta, Key.RMeta,
		};

		/// <summary>
		/// SDL key codes and the keys they stand for; the Super keys count as Meta.
		/// </summary>
		private static readonly KeyValuePair<int, Key>[] _keyMap = CreateKeyMap();

		private readonly SDLWindow _window;
		/// <summary>
		/// Characters wait here between polls; callers only see _typedChars, which Poll refills.
		/// </summary>
		private readonly Queue<char> _pendingChars = new Queue<char>();
		private readonly Queue<char> _typedChars = new Queue<char>();
		/// <summary>
		/// Both sets are swapped for new ones at each Poll, never cleared, so a set already handed
		/// out by KeysDown keeps the keys it had.
		/// </summary>
		private HashSet<Key> _keysDown = new HashSet<Key>();
		private HashSet<Key> _prevKeysDown = new HashSet<Key>();
		private bool _disposed;

		public StandardKeyboard(SDLWindow window)
		{
			if (window == null) throw new ArgumentNullException("window");
			_window = window;
			_window.CharTyped += OnCharTyped;
		}

		public override int TypedCharacterCount { get { return _typedChars.Count; } }
		public override IEnumerable<Key> KeysDown { get { return _keysDown; } }
		public override IEnumerable<Key> PrevKeysDown { get { return _prevKeysDown; } }

		public override void Poll()
		{
			int count;
			// The array is indexed by SDL key code and count is its length; codes at or past count
			// are skipped below.
			byte[] state = Sdl.SDL_GetKeyState(out count);
			var keysDown = new HashSet<Key>();
			foreach (var pair in _keyMap)
			{
				if (pair.Key < count && state[pair.Key] != 0)
					keysDown.Add(pair.Value);
			}
			// The new set is built apart from the old one, so the previous set is never changed by
			// this poll.
			_prevKeysDown = _keysDown;
			_keysDown = keysDown;

			// Characters nobody dequeued during the last frame are dropped.
			_typedChars.Clear();
			while (_pendingChars.Count > 0)
				_typedChars.Enqueue(_pendingChars.Dequeue());

			UpdateGenericDevices();
		}

		public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys)
		{
			return Match(_keysDown.Contains, exclusiveModifiers, keys);
		}

		public override bool KeysWereDown(bool exclusiveModifiers, params Key[] keys)
		{
			return Match(_prevKeysDown.Contains, exclusiveModifiers, keys);
		}

		/// <summary>
		/// True when the combination is complete now but was not at the previous poll.
		/// </summary>
		public override bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys)
		{
			// For LControl and S with LControl held since the last frame and S pressed now, this
			// is true; with exclusive modifiers and LShift also down, both sides fail and it is
			// false.
			return KeysAreDown(exclusiveModifiers, keys) && !KeysWereDown(exclusiveModifiers, keys);
		}

		public override bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys)
		{
			return !KeysAreDown(exclusiveModifiers, keys) && KeysWereDown(exclusiveModifiers, keys);
		}

		/// <summary>
		/// Both throw on an empty queue, so check TypedCharacterCount first.
		/// </summary>
		public override char DequeueTypedChar() { return _typedChars.Dequeue(); }
		public override char PeekTypedChar() { return _typedChars.Peek(); }

		public override string GetDebugText()
		{
			var sb = new StringBuilder("");
			sb.Append(GetType().Name + "\n");
			sb.Append("  keys down: " + string.Join(" ", _keysDown) + "\n");
			sb.Append("  typed characters: " + _typedChars.Count + "\n");
			return sb.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_window.CharTyped -= OnCharTyped;
				_disposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// All keys must be down; with exclusiveModifiers, no modifier key outside the list may be
		/// down.
		/// </summary>
		private static bool Match(KeyStateCallback isDown, bool exclusiveModifiers, Key[] keys)
		{
			// An empty keys array passes the first loop, so it matches unless exclusive modifiers
			// finds a stray modifier down.
			if (keys == null) throw new ArgumentNullException("keys");
			foreach (Key key in keys)
			{
				if (!isDown(key))
					return false;
			}
			if (exclusiveModifiers)
			{
				foreach (Key modifier in _modifiers)
				{
					// A modifier named in keys is allowed; for LControl and C with LShift also
					// down, this returns false.
					if (isDown(modifier) && Array.IndexOf(keys, modifier) < 0)
						return false;
				}
			}
			return true;
		}

		private void OnCharTyped(object sender, CharTypedEventArgs e)
		{
			// The character becomes readable only after the next Poll.
			_pendingChars.Enqueue(e.Character);
		}

		private static KeyValuePair<int, Key>[] CreateKeyMap()
		{
			var map = new List<KeyValuePair<int, Key>>();
			// These loops need consecutive SDL codes and consecutive Key values for letters,
			// digits, keypad digits and F1 to F15.
			for (int i = 0; i < 26; i++)
				map.Add(new KeyValuePair<int, Key>(Sdl.SDLK_a + i, Key.A + i));
			for (int i = 0; i < 10; i++)
			{
				map.Add(new KeyValuePair<int, Key>(Sdl.SDLK_0 + i, Key.Num0 + i));
				map.Add(new KeyValuePair<int, Key>(Sdl.SDLK_KP0 + i, Key.NumberPad0 + i));
			}
			for (int i = 0; i < 15; i++)
				map.Add(new KeyValuePair<int, Key>(Sdl.SDLK_F1 + i, Key.F1 + i));

			// Paired with keys by index, so both arrays must keep the same length and order; the
			// Super codes map to LMeta and RMeta again, and the set in Poll holds each key once.
			int[] codes =
			{
				Sdl.SDLK_ESCAPE, Sdl.SDLK_TAB, Sdl.SDLK_RETURN, Sdl.SDLK_SPACE, Sdl.SDLK_BACKSPACE,
				Sdl.SDLK_INSERT, Sdl.SDLK_DELETE, Sdl.SDLK_HOME, Sdl.SDLK_END, Sdl.SDLK_PAGEUP, Sdl.SDLK_PAGEDOWN,
				Sdl.SDLK_LEFT, Sdl.SDLK_RIGHT, Sdl.SDLK_UP, Sdl.SDLK_DOWN,
				Sdl.SDLK_MINUS, Sdl.SDLK_EQUALS, Sdl.SDLK_LEFTBRACKET, Sdl.SDLK_RIGHTBRACKET, Sdl.SDLK_BACKSLASH,
				Sdl.SDLK_SEMICOLON, Sdl.SDLK_QUOTE, Sdl.SDLK_BACKQUOTE, Sdl.SDLK_COMMA, Sdl.SDLK_PERIOD, Sdl.SDLK_SLASH,
				Sdl.SDLK_LSHIFT, Sdl.SDLK_RSHIFT, Sdl.SDLK_LCTRL, Sdl.SDLK_RCTRL, Sdl.SDLK_LALT, Sdl.SDLK_RALT,
				Sdl.SDLK_LMETA, Sdl.SDLK_RMETA, Sdl.SDLK_LSUPER, Sdl.SDLK_RSUPER,
				Sdl.SDLK_CAPSLOCK, Sdl.SDLK_NUMLOCK, Sdl.SDLK_SCROLLOCK, Sdl.SDLK_PRINT, Sdl.SDLK_PAUSE,
				Sdl.SDLK_KP_PERIOD, Sdl.SDLK_KP_DIVIDE, Sdl.SDLK_KP_MULTIPLY, Sdl.SDLK_KP_MINUS, Sdl.SDLK_KP_PLUS, Sdl.SDLK_KP_ENTER,
			};
			Key[] keys =
			{
				Key.Escape, Key.Tab, Key.Return, Key.Space, Key.Backspace,
				Key.Insert, Key.Delete, Key.Home, Key.End, Key.PageUp, Key.PageDown,
				Key.LeftArrow, Key.RightArrow, Key.UpArrow, Key.DownArrow,
				Key.Minus, Key.Equals, Key.LeftBracket, Key.RightBracket, Key.Backslash,
				Key.Semicolon, Key.Apostrophe, Key.Grave, Key.Comma, Key.Period, Key.Slash,
				Key.LShift, Key.RShift, Key.LControl, Key.RControl, Key.LAlt, Key.RAlt,
				Key.LMeta, Key.RMeta, Key.LMeta, Key.RMeta,
				Key.CapsLock, Key.NumLock, Key.ScrollLock, Key.PrintScreen, Key.Pause,
				Key.NumberPadPeriod, Key.NumberPadDivide, Key.NumberPadMultiply, Key.NumberPadMinus, Key.NumberPadPlus, Key.NumberPadEnter,
			};
			// Uses the length of codes, so a shorter keys array throws here.
			for (int i = 0; i < codes.Length; i++)
				map.Add(new KeyValuePair<int, Key>(codes[i], keys[i]));
			return map.ToArray();
		}
	}
}

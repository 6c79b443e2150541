/*
 * Defines the base for keyboard devices. Subclasses supply polling, the current and previous key
 * sets, and the real key tests. The base adds single-key overloads that default exclusiveModifiers
 * to true. It also creates one GenericButton per key on request, caches it, and offers these
 * buttons through IGenericInputDevice. Subclasses refresh the cached buttons by calling
 * UpdateGenericDevices.
 */
namespace Halfling.Input {
	using System;
	using System.Collections.Generic;

	public abstract class Keyboard : IDisposable, IGenericInputDevice {
		/// <summary>
		/// Every value of Key, read once by reflection and shared by all instances; Keys and
		/// GetKeys expose it without handing out this array itself.
		/// </summary>
		private static readonly Key[] _keyValues = (Key[])Enum.GetValues(typeof(Key));

		/// <summary>
		/// Yields the values one by one, so callers get a sequence they cannot use to write into
		/// the shared array.
		/// </summary>
		public static IEnumerable<Key> Keys { get { foreach(Key k in _keyValues) yield return k; } }

		public abstract int TypedCharacterCount { get; }
		public abstract IEnumerable<Key> KeysDown { get; }
		public abstract IEnumerable<Key> PrevKeysDown { get; }

		#region IDisposable Members
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty hook; subclasses override it to release their own resources when Dispose is
		/// called.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
		#endregion

		public abstract void Poll();

		/// <summary>
		/// Overloads without the flag pass true, so exclusive modifier handling is the default for
		/// every query.
		/// </summary>
		public bool KeysAreDown(params Key[] keys) { return KeysAreDown(true, keys); }
		public abstract bool KeysAreDown(bool exclusiveModifiers, params Key[] keys);

		public bool KeyIsDown(Key key) { return KeysAreDown(true, new [] { key }); }
		public bool KeyIsDown(bool exclusiveModifiers, Key key) { return KeysAreDown(exclusiveModifiers, new [] { key }); }

		public bool KeysWereDown(params Key[] keys) { return KeysWereDown(true, keys); }
		public abstract bool KeysWereDown(bool exclusiveModifiers, params Key[] keys);

		public bool KeyWasDown(Key key) { return KeysWereDown(true, new [] { key }); }
		public bool KeyWasDown(bool exclusiveModifiers, Key key) { return KeysWereDown(exclusiveModifiers, new [] { key }); }

		public bool KeysWerePressed(params Key[] keys) { return KeysWerePressed(true, keys); }
		public abstract bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys);

		public bool KeyWasPressed(Key key) { return KeysWerePressed(true, new [] { key }); }
		public bool KeyWasPressed(bool exclusiveModifiers, Key key) { return KeysWerePressed(exclusiveModifiers, new [] { key }); }

		public bool KeysWereReleased(params Key[] keys) { return KeysWereReleased(true, keys); }
		public abstract bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys);

		public bool KeyWasReleased(Key key) { return KeysWereReleased(true, new [] { key }); }
		public bool KeyWasReleased(bool exclusiveModifiers, Key key) { return KeysWereReleased(exclusiveModifiers, new [] { key }); }

		public abstract char DequeueTypedChar();
		public abstract char PeekTypedChar();

		public abstract string GetDebugText();

		/// <summary>
		/// Returns the cached wrapper when one exists. Otherwise it builds one, feeds it the
		/// previous state and then the current state so it starts in step with the keyboard, and
		/// caches it. Later calls with the same key return that same instance.
		/// </summary>
		public GenericButton GetGenericButton(Key key) {
			if(_genericButtons.ContainsKey(key))
				return _genericButtons[key];

			var gb = new GenericButton("Key " + key);
			gb.UpdateState(KeyWasDown(key));
			gb.UpdateState(KeyIsDown(key));
			_genericButtons.Add(key, gb);
			return gb;
		}

		public static Key[] GetKeys() {
			// Returns a copy, so changes made by the caller cannot alter the shared array.
			return (Key[])_keyValues.Clone();
		}

		readonly Dictionary<Key, GenericButton> _genericButtons = new Dictionary<Key, GenericButton>();

		/// <summary>
		/// Refreshes only buttons already created through GetGenericButton, each with KeyIsDown,
		/// which uses exclusive modifiers.
		/// </summary>
		protected void UpdateGenericDevices() {
			foreach(var kvp in _genericButtons) {
				var key = kvp.Key;
				kvp.Value.UpdateState(KeyIsDown(key));
			}
		}

		/// <summary>
		/// Yields wrappers only for keys that are down now, creating and caching any key not seen
		/// before.
		/// </summary>
		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() {
			foreach(var k in this.KeysDown)
				yield return this.GetGenericButton(k);
		}

		/// <summary>
		/// The keyboard has no analog inputs, so both of these sequences are empty.
		/// </summary>
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield break; }
		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield break; }
	}
}

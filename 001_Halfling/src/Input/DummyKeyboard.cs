using System;
using System.Collections.Generic;

namespace Halfling.Input {
    /// <summary>
    /// A keyboard for when there is none: no key is ever down and nothing is typed.
    /// </summary>
    public class DummyKeyboard : Keyboard {
        public override int TypedCharacterCount { get { return 0; } }
        public override IEnumerable<Key> KeysDown { get { yield break; } }
        public override IEnumerable<Key> PrevKeysDown { get { yield break; } }

        public override void Poll() {
            UpdateGenericDevices();
        }

        public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys) { return false; }
        public override bool KeysWereDown(bool exclusiveModifiers, params Key[] keys) { return false; }
        public override bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys) { return false; }
        public override bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys) { return false; }

        /// <summary>
        /// Throws, like an empty queue, since nothing is ever typed.
        /// </summary>
        public override char DequeueTypedChar() {
            throw new InvalidOperationException("No character has been typed.");
        }

        public override char PeekTypedChar() {
            throw new InvalidOperationException("No character has been typed.");
        }

        public override string GetDebugText() {
            return GetType().Name + "\n";
        }
    }
}

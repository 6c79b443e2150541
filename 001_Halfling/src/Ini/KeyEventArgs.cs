/*
 * Carries to event handlers the key that a section added or removed.
 */
#region

using System;

#endregion

namespace Halfling.Ini {
    public class KeyEventArgs : EventArgs {
        private Key key;

        public KeyEventArgs(Key key) {
            this.key = key;
        }

        public Key Key {
            get { return key; }
        }
    }
}

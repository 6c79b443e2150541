/*
 * Carries one typed character to handlers of a window's CharTyped event.
 */
using System;

namespace Halfling.Windows
{
    public class CharTypedEventArgs : EventArgs
    {
        public char Character { get; private set; }

        public CharTypedEventArgs(char character)
        {
            Character = character;
        }
    }
}

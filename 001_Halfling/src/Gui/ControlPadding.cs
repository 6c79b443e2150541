/*
 * Holds the horizontal and vertical spacing between children as two serialized integers, with
 * value equality on both.
 */
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// The space a box keeps between neighbouring children, horizontally and vertically.
    /// </summary>
    [AutoSerializable]
    public struct ControlPadding
    {
        [Serial]
        public int X;

        [Serial]
        public int Y;

        public ControlPadding(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(ControlPadding a, ControlPadding b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(ControlPadding a, ControlPadding b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Defers to ==, so Equals and the operator compare the same way.
            return obj is ControlPadding && this == (ControlPadding)obj;
        }

        public override int GetHashCode()
        {
            // X fills the low bits and Y is shifted sixteen left, so (3, 2) hashes to 3 ^ 131072 =
            // 131075.
            return X ^ (Y << 16);
        }
    }
}

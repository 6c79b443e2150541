/*
 * Holds four per-side integer paddings that the serializer reads and writes through the Serial
 * fields, with value equality over all four sides.
 */
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// The space a box keeps free between its inner edges and its children, per side.
    /// </summary>
    [AutoSerializable]
    public struct BorderPadding
    {
        [Serial]
        public int Left;

        [Serial]
        public int Top;

        [Serial]
        public int Right;

        [Serial]
        public int Bottom;

        public BorderPadding(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public static bool operator ==(BorderPadding a, BorderPadding b)
        {
            return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        }

        public static bool operator !=(BorderPadding a, BorderPadding b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Boxed comparison goes through the operator, so Equals and == always agree.
            return obj is BorderPadding && this == (BorderPadding)obj;
        }

        public override int GetHashCode()
        {
            // Each side lands eight bits further left, so small paddings fall into separate bytes:
            // (1, 1, 0, 0) hashes to 1 ^ 256 = 257.
            return Left ^ (Top << 8) ^ (Right << 16) ^ (Bottom << 24);
        }
    }
}

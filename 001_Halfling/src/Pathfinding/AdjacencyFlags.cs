using System;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// Which neighbours of a grid cell can be stepped to; 0 means none.
    /// </summary>
    [Flags]
    public enum AdjacencyFlags
    {
        Top = 1,
        Left = 2,
        Right = 4,
        Bottom = 8,
        TopLeft = 16,
        TopRight = 32,
        BottomLeft = 64,
        BottomRight = 128
    }
}

using System;
using Halfling.Geometry.Dim2;
using Halfling.Geometry;
using Halfling.Game.Maps;
using Halfling.Game.Maps.Terrain;

namespace TankyTank.Game.Roofs
{
    /// <summary>
    /// A roof belongs to exactly one group.
    /// </summary>
    public interface IRoof
    {
        IRoofGroup Group { get; } // The group that own this roof
        int Type { get; } // Associated roof type
        RoofRules Rules { get; } // Associated roof rules
        Rect Rect { get; } // The pixel rectangle of this roof
    }
}

/*
 * Describes one group of roofs: point queries for roof cover, radar blocking and line of sight,
 * plus the group's bounding rectangle.
 */
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using Halfling.Geometry;
using Halfling.Game.Maps.Terrain;
using Halfling.Game.Maps;

namespace TankyTank.Game.Roofs
{
    public interface IRoofGroup : IEnumerable<IRoof>
    {
        bool PointIsUnderRoof(Vector point);
        bool PointIsRadarBlocked(Vector point);
        IEnumerable<IRoof> GetRoofs(Vector point);
        bool PointCanSeePoint(Vector p1, Vector p2);
        Rect BoundingRect { get; }
    }
}

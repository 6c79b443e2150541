/*
 * Describes all roofs on the map arranged in groups; its point queries match those of a single
 * group, and GetRoofGroup returns the group at a point.
 */
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using Halfling.Geometry;
using Halfling.Game.Maps;

namespace TankyTank.Game.Roofs
{
    public interface IRoofs
    {        
        bool PointIsUnderRoof(Vector point);
        bool PointIsRadarBlocked(Vector point);

        IRoofGroup GetRoofGroup(Vector point);

        IEnumerable<IRoof> GetRoofs(Vector point);

        bool PointCanSeePoint(Vector p1, Vector p2);

        IEnumerable<IRoof> Roofs { get; }
        IEnumerable<IRoofGroup> Groups { get; }
    }
}

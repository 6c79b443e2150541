/*
 * Describes the tank collection: lookup by ID, the tanks a given player plays, and shape queries,
 * the second intersection query excluding one tank ID.
 */
using System.Collections.Generic;
using Halfling.Game.Maps;
using Halfling.Geometry;

namespace TankyTank.Game.Tanks
{
    public interface ITanks : IEnumerable<ITank>
    {
        bool Exists(int id);
        ITank[] GetPlayedBy(int player);
        int Count { get; }

        ITank this[int id] { get; }

        IEnumerable<ITank> FindAt(IShape pos);
        IEnumerable<ITank> FindWithin(IShape area);
        IEnumerable<ITank> FindContains(IShape area);
        IEnumerable<ITank> FindIntersectsWith(IShape area);
        IEnumerable<ITank> FindIntersectsWith(IShape area, int exception);
    }
}

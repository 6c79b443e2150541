/*
 * Describes the doodad collection, which is enumerable and keyed by int ID, with lookup and shape
 * queries; the second intersection query excludes one given doodad ID.
 */
using System.Collections.Generic;
using Halfling.Geometry;

namespace TankyTank.Game.Doodads
{
    public interface IDoodads : IEnumerable<IDoodad>
    {
        bool Exists(int id);
        int Count { get; }

        IDoodad this[int id] { get; }

        IEnumerable<IDoodad> FindAt(IShape pos);
        IEnumerable<IDoodad> FindWithin(IShape area);
        IEnumerable<IDoodad> FindContains(IShape area);
        IEnumerable<IDoodad> FindIntersectsWith(IShape area);
        IEnumerable<IDoodad> FindIntersectsWith(IShape area, int exception);
    }
}

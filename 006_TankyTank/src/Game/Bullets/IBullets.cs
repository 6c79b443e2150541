/*
 * Describes the bullet collection, which is enumerable and keyed by BulletID, with an existence
 * check, a count, lookup and shape queries; the second intersection query excludes one given
 * bullet ID.
 */
using System.Collections.Generic;
using TankyTank.Game.Tanks;
using TankyTank.Game.Bullets;
using Halfling.Geometry;

namespace TankyTank.Game.Bullets
{
    public interface IBullets : IEnumerable<IBullet>
    {
        bool Exists(BulletID id);
        int Count { get; }

        IBullet this[BulletID id] { get; }

        IEnumerable<IBullet> FindAt(IShape pos);
        IEnumerable<IBullet> FindWithin(IShape area);
        IEnumerable<IBullet> FindContains(IShape area);
        IEnumerable<IBullet> FindIntersectsWith(IShape area);
        IEnumerable<IBullet> FindIntersectsWith(IShape area, BulletID exception);
    }
}

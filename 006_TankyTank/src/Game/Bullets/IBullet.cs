/*
 * Describes a fired bullet as the game sees it: its rules, its own, owner and player IDs,
 * location, distance travelled, direction, color, team and powerup factor.
 */
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using System.Drawing;

namespace TankyTank.Game.Bullets
{
    public interface IBullet
    {
        BulletRules Rules { get; }

        BulletID UniqueID { get; }
        int Owner { get; }
        int Player { get; }

        Vector Location { get; }
        double DistanceTravelled { get; }
        Direction Direction { get; }
        Color Color { get; }

        int Team { get; }
        double PowerupFactor { get; }
    }
}

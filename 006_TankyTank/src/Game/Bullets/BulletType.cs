/*
 * Index pair that Bullet.Rules uses to look up its rules as
 * Tanks[TankType].Turrets[Turret].Bullet.
 */
using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
    [AutoSerializable]
    struct BulletType
    {
        [Serial]
        public readonly int TankType;
        [Serial]
        public readonly int Turret;

        public BulletType(int tankType, int turret)
        {
            this.TankType = tankType;
            this.Turret = turret;
        }
    }
}

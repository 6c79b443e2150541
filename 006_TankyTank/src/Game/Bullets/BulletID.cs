/*
 * Identifies a bullet by a bullet number plus a tank number, with value equality over both fields
 * for use as a key or with == and !=.
 */
using System;
using Halfling.Serialization;

namespace TankyTank.Game.Bullets {
    [AutoSerializable]
    public struct BulletID : IEquatable<BulletID> {
        [Serial]
        public readonly int Bullet, Tank;

        public BulletID(int bulletID, int tankID) {
            Bullet = bulletID;
            Tank = tankID;
        }

        public override bool Equals(object obj) {
            // Null or any non-BulletID object fails the type test and compares unequal.
            return obj is BulletID && Equals((BulletID)obj);
        }

        public bool Equals(BulletID bk) {
            return Bullet == bk.Bullet && Tank == bk.Tank;
        }

        public override int GetHashCode() {
            // Int hashes are the values themselves, so (1,2) and (2,1) both hash to 3.
            return Bullet.GetHashCode() ^ Tank.GetHashCode();
        }

        public override string ToString() {
            // Bullet 4 of tank 1 prints as "4/1".
            return Bullet + "/" + Tank;
        }

        public static bool operator ==(BulletID id1, BulletID id2) {
            return id1.Equals(id2);
        }

        public static bool operator !=(BulletID id1, BulletID id2) {
            return !id1.Equals(id2);
        }
    }
}

using System;
using Halfling.PortableHashing;
using Dim2 = Halfling.Geometry.Dim2;
using Dim3 = Halfling.Geometry.Dim3;

namespace Halfling.Graphics
{
    /// <summary>
    /// Three floats, the form vertex positions and normals take on the graphics device.
    /// </summary>
    [AutoPortableHashable]
    public struct Vec3 : IEquatable<Vec3>
    {
        [PortableHash]
        public float X;

        [PortableHash]
        public float Y;

        [PortableHash]
        public float Z;

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vec3 && Equals((Vec3)obj);
        }

        public bool Equals(Vec3 v)
        {
            return X == v.X && Y == v.Y && Z == v.Z;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }

        public static bool operator ==(Vec3 v1, Vec3 v2)
        {
            return v1.Equals(v2);
        }

        public static bool operator !=(Vec3 v1, Vec3 v2)
        {
            return !v1.Equals(v2);
        }

        /// <summary>
        /// Moves the point by a displacement in space.
        /// </summary>
        public static Vec3 operator +(Vec3 v, Dim3.Vector d)
        {
            return new Vec3((float)(v.X + d.X), (float)(v.Y + d.Y), (float)(v.Z + d.Z));
        }

        /// <summary>
        /// A plane point becomes a point at depth 0.
        /// </summary>
        public static implicit operator Vec3(Dim2.Vector v)
        {
            return new Vec3((float)v.X, (float)v.Y, 0f);
        }

        /// <summary>
        /// Drops the depth.
        /// </summary>
        public static implicit operator Vec2(Vec3 v)
        {
            return new Vec2(v.X, v.Y);
        }
    }
}

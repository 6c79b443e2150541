/*
 * Holds a texture coordinate as two floats, compared field by field and convertible to and from
 * the double-precision plane Vector.
 */
using System;
using Halfling.Geometry.Dim2;

namespace Halfling.Graphics
{
    /// <summary>
    /// Two floats, the form vertex texture coordinates take on the graphics device.
    /// </summary>
    public struct Vec2 : IEquatable<Vec2>
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vec2 && Equals((Vec2)obj);
        }

        public bool Equals(Vec2 v)
        {
            // Uses exact float comparison, so a component that is NaN makes the value unequal even
            // to itself.
            return X == v.X && Y == v.Y;
        }

        public override int GetHashCode()
        {
            // Scaling the Y hash by 397 means swapping X and Y generally changes the hash, unlike
            // a plain XOR.
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }

        public static bool operator ==(Vec2 v1, Vec2 v2)
        {
            return v1.Equals(v2);
        }

        public static bool operator !=(Vec2 v1, Vec2 v2)
        {
            return !v1.Equals(v2);
        }

        /// <summary>
        /// Narrows both doubles to float, so precision can be lost.
        /// </summary>
        public static implicit operator Vec2(Vector v)
        {
            return new Vec2((float)v.X, (float)v.Y);
        }

        public static explicit operator Vector(Vec2 v)
        {
            return new Vector(v.X, v.Y);
        }
    }
}

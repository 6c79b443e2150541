/*
 * Pairs an arbitrary object with a shape that gives its position. Two pairs are equal only when
 * both their objects and their shapes are equal under the types' default comparers. Both
 * properties are marked for serialization.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;

namespace Halfling.Geometry.Containers
{
    [AutoSerializable]
    public struct Geo<TObj, TPos> : IEquatable<Geo<TObj, TPos>> where TPos : IShape
    {
        [Serial]
        public TObj Object { get; set; }

        [Serial]
        public TPos Position { get; set; }

        /// <summary>
        /// Chaining to this() zeroes every field first, which lets a struct constructor call the
        /// property setters.
        /// </summary>
        public Geo(TObj obj, TPos pos)
            : this()
        {
            Object = obj;
            Position = pos;
        }

        public override bool Equals(object obj)
        {
            return (obj is Geo<TObj, TPos> && Equals((Geo<TObj, TPos>) obj));
        }

        public bool Equals(Geo<TObj, TPos> obj)
        {
            // Null fields compare equal to each other, so a default Geo with a reference-type TObj is handled.
            return (EqualityComparer<TObj>.Default.Equals(Object, obj.Object) && (EqualityComparer<TPos>.Default.Equals(Position, obj.Position)));
        }

        public override int GetHashCode()
        {
            // Hashes each part with the same comparer that Equals uses, so equal pairs always hash
            // alike; the two hashes are combined with XOR.
            return (EqualityComparer<TObj>.Default.GetHashCode(Object) ^ EqualityComparer<TPos>.Default.GetHashCode(Position));
        }

        public static bool operator ==(Geo<TObj, TPos> bspObj1, Geo<TObj, TPos> bspObj2)
        {
            return (bspObj1.Equals(bspObj2));
        }

        public static bool operator !=(Geo<TObj, TPos> bspObj1, Geo<TObj, TPos> bspObj2)
        {
            return (!bspObj1.Equals(bspObj2));
        }
    }
}

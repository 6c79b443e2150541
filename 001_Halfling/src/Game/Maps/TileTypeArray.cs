/*
 * Fixed list of tile types keyed by their array index, exposed through ITileSet<int, T>. Both the
 * constructor and ToArray clone the array, so callers never share storage with it, and the
 * implicit conversions go through them and map null to null. Equality compares entries in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Auto;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.TreeData;



namespace Halfling.Game.Maps
{
    /// <summary>
    /// A collection of tile types whose keys are their indices in the array provided during construction of the TileTypeArray.
    /// </summary>
    [AutoSerializable]
    [DeserializeOnce]
    [AutoPortableHashable]
    public class TileTypeArray<T> : ITileSet<int, T>, IEquatable<TileTypeArray<T>>
        where T : class, ITileType
    {
        [Serial, Alias(""), PortableHash]
        private readonly T[] _types;

        public T this[int index] { get { return _types[index]; } }

        int ITileSet<int, T>.Count { get { return Length; } }

        /// <summary>
        /// The number of tile types in the array.
        /// </summary>
        public int Length { get { return _types.Length; } }

        /// <summary>
        /// Creates a new instance of the TileTypeArray class.
        /// </summary>
        public TileTypeArray(T[] types)
        {
            if (types == null)
                throw new ArgumentNullException("types");

            _types = (T[])types.Clone();
        }

        public override bool Equals(object obj)
        {
            return (obj is TileTypeArray<T>) && Equals((TileTypeArray<T>)obj);
        }
        public bool Equals(TileTypeArray<T> tileTypeArray)
        {
            // Order matters here: the same types in another order give different keys, so the
            // collections are unequal.
            return AutoEquator.EquateOrderedEnumerables(_types, tileTypeArray._types);
        }

        public override int GetHashCode()
        {
            return AutoHasher.HashEnumerable(_types);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T t in _types)
                yield return t;
        }

        int ITileSet<int, T>.KeyOf(T type)
        {
            return IndexOf(type);
        }
        /// <summary>
        /// Retrieves the index of the specified tile type. This corresponds to its key.
        /// </summary>
        public int IndexOf(T type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // The generic Array.IndexOf uses T's default equality, so an equal but distinct
            // instance is found; an absent type gives -1 rather than an exception.
            return Array.IndexOf(_types, type);
        }

        int ITileSet<int, T>.PickRandomKey(IRand rand)
        {
            return PickRandomIndex(rand);
        }
        public int PickRandomIndex(IRand rand)
        {
            if (rand == null)
                throw new ArgumentNullException("rand");
            // Keys are 0..Length-1, so Length - 1 is passed as the upper bound; an empty array
            // passes 0 and -1.
            return rand.Int32(0, Length - 1);
        }

        bool ITileSet<int, T>.ContainsKey(int key)
        {
            // Keys are exactly the array indices, so this is only a range check.
            return key >= 0 && key < Length;
        }

        public T[] ToArray()
        {
            return (T[])_types.Clone();
        }

        public static implicit operator TileTypeArray<T>(T[] types)
        {
            return (types == null) ? null : new TileTypeArray<T>(types);
        }
        public static implicit operator T[](TileTypeArray<T> tta)
        {
            return (tta == null) ? null : tta.ToArray();
        }
    }
}

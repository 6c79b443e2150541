#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// This class represents a list of Geo<TObj, TIndex>. Geo objects contain a object and a position of that object. Its like a dictionary through location.
    /// </summary>
    /// <typeparam name="TObj">The type of object contained within the Geo object.</typeparam>
    /// <typeparam name="TPos">The type of position contained within the Geo object.</typeparam>
    public class GeoList<TObj, TPos> : IList<Geo<TObj, TPos>>, IContainer<TObj, TPos> where TPos : IShape
    {
        /// <summary>
        /// Insertion order is kept, duplicates are allowed, and every lookup scans from index 0, so
        /// each search costs time in proportion to Count and finds the earliest match.
        /// </summary>
        private readonly List<Geo<TObj, TPos>> _list = null;
        /// <summary>
        /// Set by every constructor and never replaced, so all position comparisons made by one
        /// list follow the same rules. Positions are matched through this tester rather than
        /// through their own Equals.
        /// </summary>
        private readonly IShapeTester<IShape, TPos> _tester = null;

        /// <summary>
        /// Retrieves the number of elements contained within the container.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Explicit so that it appears only through the collection interface; the list always
        /// accepts changes.
        /// </summary>
        bool ICollection<Geo<TObj, TPos>>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Retrieves an enumerable collection of all of the objects within the Geo values.
        /// </summary>
        public IEnumerable<TObj> Objects
        {
            // Lazy projection over the live list: it reflects adds and removes made before
            // enumeration, and changing the list while enumerating it throws
            // InvalidOperationException.
            get { return _list.Select(geo => geo.Object); }
        }
        
        /// <summary>
        /// Retrieves an enumerable collection of all of the positions within the Geo values.
        /// </summary>
        public IEnumerable<TPos> Positions
        {
            get { return _list.Select(geo => geo.Position); }
        }

        /// <summary>
        /// The setter stores the value as given, replacing the entry at that index; an index
        /// outside 0 to Count - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        public Geo<TObj, TPos> this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        /// <summary>
        /// Initializes a new instance of the GeoList class.
        /// </summary>
        public GeoList()
        {
            _list = new List<Geo<TObj, TPos>>();
            // Constructors without a tester argument fall back to the shared default tester.
            _tester = ShapeTester<IShape, TPos>.Default;
        }

        /// <summary>
        /// Initializes a new instance of the GeoList class using references from a collection.
        /// </summary>
        /// <param name="collection">The collection from which to copy the elements to the new list.</param>
        public GeoList(IEnumerable<Geo<TObj, TPos>> collection)
        {
            // The new list is separate from the collection, so later changes to either do not
            // reach the other; a null collection throws ArgumentNullException.
            _list = new List<Geo<TObj, TPos>>(collection);
            _tester = ShapeTester<IShape, TPos>.Default;
        }

        /// <summary>
        /// Initializes a new instance of the GeoList class with the specified capacity.
        /// </summary>
        /// <param name="capacity">The initial capacity of the new list.</param>
        public GeoList(int capacity)
        {
            // Capacity only presizes storage and does not change Count; a negative value throws
            // ArgumentOutOfRangeException.
            _list = new List<Geo<TObj, TPos>>(capacity);
            _tester = ShapeTester<IShape, TPos>.Default;
        }
        
        /// <summary>
        /// Initializes a new instance of the GeoList class using a specified shape tester.
        /// </summary>
        /// <param name="tester">The tester used to compare positions.</param>
        public GeoList(IShapeTester<IShape, TPos> tester)
        {
            // Checked before anything is built, so a null tester can never be stored and every
            // later search may assume one.
            if (tester == null)
                throw new ArgumentNullException("tester");

            _list = new List<Geo<TObj, TPos>>();
            _tester = tester;
        }

        /// <summary>
        /// Initializes a new instance of the GeoList class using references from a collection and a specified shape tester.
        /// </summary>
        /// <param name="collection">The collection from which to copy the elements to the new list.</param>
        /// <param name="tester">The tester used to compare positions.</param>
        public GeoList(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<IShape, TPos> tester)
        {
            if (tester == null)
                throw new ArgumentNullException("tester");

            _list = new List<Geo<TObj, TPos>>(collection);
            _tester = tester;
        }

        /// <summary>
        /// Initializes a new instance of the GeoList class with the specified capacity and a specified shape tester.
        /// </summary>
        /// <param name="capacity">The initial capacity of the new list.</param>
        /// <param name="tester">The tester used to compare positions.</param>
        public GeoList(int capacity, IShapeTester<IShape, TPos> tester)
        {
            if (tester == null)
                throw new ArgumentNullException("tester");

            _list = new List<Geo<TObj, TPos>>(capacity);
            _tester = tester;
        }

        /// <summary>
        /// Registers a new geo object.
        /// </summary>
        /// <param name="geo">The geo object which is being registered.</param>
        public void Add(Geo<TObj, TPos> geo)
        {
            _list.Add(geo);
        }

        /// <summary>
        /// Registers a new geo object.
        /// </summary>
        /// <param name="obj">The object which is being registered to the location.</param>
        /// <param name="pos">The position of the object.</param>
        public void Add(TObj obj, TPos pos)
        {
            _list.Add(new Geo<TObj, TPos>(obj, pos));
        }

        /// <summary>
        /// Registers a new geo object within the container.
        /// </summary>
        /// <param name="index">The index position in which to insert the object.</param>
        /// <param name="geo">The geo object which is being registered.</param>
        public void Insert(int index, Geo<TObj, TPos> geo)
        {
            // Valid indexes run from 0 to Count inclusive; inserting at Count appends, and
            // anything else throws ArgumentOutOfRangeException.
            _list.Insert(index, geo);
        }

        /// <summary>
        /// Registers a new geo object within the container.
        /// </summary>
        /// <param name="index">The index position in which to insert the object.</param>
        /// <param name="obj">The object which is being registered to the location.</param>
        /// <param name="pos">The position of the object.</param>
        public void Insert(int index, TObj obj, TPos pos)
        {
            _list.Insert(index, new Geo<TObj, TPos>(obj, pos));
        }

        /// <summary>
        /// Attempts to remove the first geo object with matching properties.
        /// </summary>
        /// <param name="geo">The geo object which is being removed.</param>
        /// <returns>True if the geo object was removed otherwise False.</returns>
        public bool Remove(Geo<TObj, TPos> geo)
        {
            // Goes through IndexOf so that removal uses exactly the same matching as lookup. Only
            // the first match is removed; later duplicates stay.
            var index = IndexOf(geo);
            if (index >= 0)
            {
                _list.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to remove the first geo object with matching properties.
        /// </summary>
        /// <param name="obj">The object which is being removed.</param>
        /// <param name="pos">The position of the object being removed.</param>
        /// <returns>True if the geo object was removed otherwise False.</returns>
        public bool Remove(TObj obj, TPos pos)
        {
            var index = IndexOf(obj, pos);
            if (index >= 0)
            {
                _list.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to remove the first geo object with a matching object.
        /// </summary>
        /// <param name="obj">The object which is being removed.</param>
        /// <returns>True if the geo object was removed otherwise False.</returns>
        public bool RemoveObject(TObj obj)
        {
            var index = IndexOfObject(obj);
            if (index >= 0)
            {
                _list.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to remove the first geo object with a matching position.
        /// </summary>
        /// <param name="pos">The position of the object being removed.</param>
        /// <returns>True if the geo object was removed otherwise False.</returns>
        public bool RemovePosition(TPos pos)
        {
            var index = IndexOfPosition(pos);
            if (index >= 0)
            {
                _list.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to remove the geo object which is registered at the specified index.
        /// </summary>
        /// <param name="index">The index position in which to remove the object.</param>
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }
        
        /// <summary>
        /// Removes all geo objects from this container.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Determines if this container contains the specified object and position.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="pos">The exact position of the object being searched for.</param>
        /// <returns>True if the object and position were found within this location otherwise False.</returns>
        public bool Contains(TObj obj, TPos pos)
        {
            // The object matches through its own Equals and the position through the tester, and
            // both must hold for the same entry.
            return _list.Any(o => o.Object.Equals(obj) && _tester.SearchEqualsPos(pos, o.Position));
        }
        
        /// <summary>
        /// Determines if this container contains the specified object and position.
        /// </summary>
        /// <param name="geo">The geo object to search for.</param>
        /// <returns>True if the object and position were found within this location otherwise False.</returns>
        public bool Contains(Geo<TObj, TPos> geo)
        {
            return Contains(geo.Object, geo.Position);
        }

        /// <summary>
        /// Determines if this container contains the specified object.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <returns>True if the object was found within this location otherwise False.</returns>
        public bool ContainsObject(TObj obj)
        {
            // Enumerable.Contains uses the default equality comparer here, while IndexOfObject
            // calls Equals on each stored object. For non-null stored objects both give the same
            // answer.
            return Objects.Contains(obj);
        }

        /// <summary>
        /// Determines if this container contains an object at a specific position.
        /// </summary>
        /// <param name="pos">The position of the object being searched for.</param>
        /// <returns>True if the position was found within this location otherwise False.</returns>
        public bool ContainsPosition(TPos pos)
        {
            // True as soon as any entry's position passes the tester's equality check; the object
            // is not looked at.
            return _list.Any(o => _tester.SearchEqualsPos(pos, o.Position));
        }

        /// <summary>
        /// Attempts to find the first index position of the specified object.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="pos">The exact position of the object being searched for.</param>
        /// <returns>The index position if the object was found otherwise -1.</returns>
        public int IndexOf(TObj obj, TPos pos)
        {
            for (var i = 0; i < _list.Count; i++)
            {
                var geo = _list[i];
                // The search position goes first and the stored position second, the same order
                // FindAt uses, so lookups and queries agree even if the tester's comparison
                // depends on argument order.
                if (geo.Object.Equals(obj) && _tester.SearchEqualsPos(pos, geo.Position))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Attempts to find the first index position of the specified geo object.
        /// </summary>
        /// <param name="item">The geo object to search for.</param>
        /// <returns>The index position if the object was found otherwise -1.</returns>
        public int IndexOf(Geo<TObj, TPos> item)
        {
            return IndexOf(item.Object, item.Position);
        }

        /// <summary>
        /// Attempts to find the first index position of the specified object.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <returns>The index position if the object was found otherwise -1.</returns>
        public int IndexOfObject(TObj obj)
        {
            for (var i = 0; i < _list.Count; i++)
            {
                // Ignores positions entirely, so with repeated objects this returns the earliest
                // entry whatever its position.
                if (_list[i].Object.Equals(obj))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Attempts to find the first index position of the specified position.
        /// </summary>
        /// <param name="pos">The position of the object being searched for.</param>
        /// <returns>The index position if the position was found otherwise -1.</returns>
        public int IndexOfPosition(TPos pos)
        {
            for (var i = 0; i < _list.Count; i++)
            {
                // Searched the same way as FindAt, so this index is that of the first entry FindAt
                // would yield.
                if (_tester.SearchEqualsPos(pos, _list[i].Position))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Retrieves an enumerator which can iterate through all geo objects.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<Geo<TObj, TPos>> GetEnumerator()
        {
            // Modifying the list while this enumerator is in use makes its next MoveNext throw
            // InvalidOperationException.
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Copies the geo objects of the container to an array. 
        /// </summary>
        /// <param name="array">One dimensional Array that is the destination of the items; the Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <exception cref="System.ArgumentNullException">array is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">arrayIndex is less than 0.-or-arrayIndex is equal to or greater than the length of array.</exception>
        /// <exception cref="System.ArgumentException">The number of geo objects in this container is greater than the available space from arrayIndex to the end of the destination array.</exception>
        /// <exception cref="System.InvalidCastException">The type of the source List is cannot be cast automatically to the type of the destination array.</exception>
        public void CopyTo(Geo<TObj, TPos>[] array, int arrayIndex)
        {
            // Copies entries in list order starting at arrayIndex; the destination must have room
            // for all Count entries from that point.
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Retrieves an array of all of the objects within geo values.
        /// </summary>
        /// <returns>An array containing all of the objects within geo values.</returns>
        public TObj[] GetObjects()
        {
            // Unlike Objects, this is a snapshot: the array is sized to Count now and does not
            // follow later changes. For example, 3 entries give a length-3 array in list order.
            var objects = new TObj[_list.Count];
            for (var i = 0; i < _list.Count; i++)
                objects[i] = _list[i].Object;

            return objects;
        }

        /// <summary>
        /// Retrieves an array of all of the positions within geo values.
        /// </summary>
        /// <returns>An array containing all of the positions within geo values.</returns>
        public TPos[] GetPositions()
        {
            // Snapshot counterpart of Positions, with the same length and order as the list when
            // called.
            var positions = new TPos[_list.Count];
            for (var i = 0; i < _list.Count; i++)
                positions[i] = _list[i].Position;

            return positions;
        }

        /// <summary>
        /// Retrieves a read-only view of the geo objects that follows later changes to this list.
        /// </summary>
        /// <returns>A read-only wrapper around the list.</returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<Geo<TObj, TPos>> AsReadOnly()
        {
            return _list.AsReadOnly();
        }

        #region Sequential_Search_Methods

        /// <summary>
        /// Attempts to find geo objects which are within a search position exactly.
        /// </summary>
        /// <param name="search">The position which all of the states will try to be exactly contained within.</param>
        /// <returns>An enumerable collections of geo objects which are set specified within a search position exactly.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search)
        {
            // The query is deferred and runs over the live list each time it is enumerated; call
            // ToList on the result to keep a fixed set before changing the container.
            return this.Where(geo => _tester.SearchEqualsPos(search, geo.Position));
        }

        /// <summary>
        /// Attempts to find geo objects which are within a search position.
        /// </summary>
        /// <param name="search">The position which all of the states will try to be within.</param>
        /// <returns>An enumerable collections of geo objects which are set specified within a search position.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search)
        {
            // The search shape comes first and the stored position second, so entries whose
            // position lies inside the search shape are returned.
            return this.Where(geo => _tester.SearchContainsPos(search, geo.Position));
        }

        /// <summary>
        /// Attempts to find geo objects which contain positions.
        /// </summary>
        /// <param name="search">The position which all of the states will try to contain.</param>
        /// <returns>An enumerable collections of geo objects which contain positions.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search)
        {
            // The argument order is reversed here, with the stored position first, so entries
            // whose position encloses the search shape are returned.
            return this.Where(geo => _tester.PosContainsSearch(geo.Position, search));
        }

        /// <summary>
        /// Attempts to find geo objects which are intersect positions.
        /// </summary>
        /// <param name="search">The position which all of the states will try to intersect.</param>
        /// <returns>An enumerable collections of geo objects which intersect positions.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search)
        {
            // The search shape comes first, as in FindAt and FindWithin; whether overlap is
            // symmetric is left to the tester.
            return this.Where(geo => _tester.SearchIntersectsWithPos(search, geo.Position));
        }

        #endregion
    }
}

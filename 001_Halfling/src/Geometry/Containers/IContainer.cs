using System.Collections.Generic;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// A collection of objects, each stored with a position, that can be searched by shape.
    /// </summary>
    public interface IContainer<TObj, TPos> : ICollection<Geo<TObj, TPos>> where TPos : IShape
    {
        IEnumerable<TObj> Objects { get; }

        IEnumerable<TPos> Positions { get; }

        void Add(TObj obj, TPos pos);

        bool Remove(TObj obj, TPos pos);

        bool RemoveObject(TObj obj);

        bool RemovePosition(TPos pos);

        bool Contains(TObj obj, TPos pos);

        bool ContainsObject(TObj obj);

        bool ContainsPosition(TPos pos);

        /// <summary>
        /// Entries whose position equals search.
        /// </summary>
        IEnumerable<Geo<TObj, TPos>> FindAt(IShape search);

        /// <summary>
        /// Entries whose position lies inside search.
        /// </summary>
        IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search);

        /// <summary>
        /// Entries whose position holds search.
        /// </summary>
        IEnumerable<Geo<TObj, TPos>> FindContains(IShape search);

        /// <summary>
        /// Entries whose position meets search.
        /// </summary>
        IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search);
    }
}

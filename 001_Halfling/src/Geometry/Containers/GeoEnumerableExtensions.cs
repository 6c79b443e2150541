using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Geometry.Containers;

namespace Halfling
{
    /// <summary>
    /// In the root namespace so that every Halfling namespace sees it without a using, as the
    /// scene components need.
    /// </summary>
    public static class GeoEnumerableExtensions
    {
        /// <summary>
        /// The objects of the geos, in order, evaluated lazily.
        /// </summary>
        public static IEnumerable<TObj> GetObjects<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos) where TPos : IShape
        {
            return geos.Select(geo => geo.Object);
        }
    }
}

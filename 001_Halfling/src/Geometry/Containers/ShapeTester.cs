/*
 * Answers equality, containment, intersection, distance, side-of-line and bounding-box queries
 * between a search shape and a position shape by calling the shapes' own methods. The search shape
 * is the receiver in every query except PosContainsSearch and the Pos side tests. The class holds
 * no state and its constructor is protected, so callers use Default or subclasses that override
 * the virtual methods. Side and bounding-box queries cast to 2D interfaces at run time.
 */
using System;
using System.Linq;
using Halfling.Geometry.Dim2;

namespace Halfling.Geometry.Containers
{
    public class ShapeTester<TSearch, TPos> : IShapeTester<TSearch, TPos>
        where TSearch : IShape
        where TPos : IShape
    {
        /// <summary>
        /// One shared instance; the class has no fields, so a single instance can serve all
        /// callers.
        /// </summary>
        public static readonly ShapeTester<TSearch, TPos> Default = new ShapeTester<TSearch, TPos>();

        protected ShapeTester()
        {
        }

        public virtual bool SearchEqualsPos(TSearch search, TPos pos)
        {
            // pos goes through Equals(object), so a value-type TPos is boxed and the result
            // depends on the search shape's override.
            return (search.Equals(pos));
        }

        public virtual bool SearchContainsPos(TSearch search, TPos pos)
        {
            return (search.Contains(pos));
        }

        public virtual bool PosContainsSearch(TPos pos, TSearch search)
        {
            return (pos.Contains(search));
        }

        public virtual bool SearchIntersectsWithPos(TSearch search, TPos pos)
        {
            return (search.IntersectsWith(pos));
        }

        public virtual IShape FindSearchPosIntersection(TSearch search, TPos pos)
        {
            return (search.FindIntersection(pos));
        }

        public virtual double DistanceBetweenSearchPos(TSearch search, TPos pos)
        {
            return (search.DistanceTo(pos));
        }

        public virtual double DistanceSquaredBetweenSearchPos(TSearch search, TPos pos)
        {
            return (search.DistanceSquaredTo(pos));
        }

        public virtual bool SearchIsLeftOf(TSearch search, double x)
        {
            // Throws InvalidCastException if the search shape does not implement I2DShape; the
            // generic constraint only guarantees IShape.
            return (((I2DShape)search).IsLeftOf(x));
        }

        public virtual bool SearchIsRightOf(TSearch search, double x)
        {
            return (((I2DShape)search).IsRightOf(x));
        }

        public virtual bool SearchIsAbove(TSearch search, double y)
        {
            return (((I2DShape)search).IsAbove(y));
        }

        public virtual bool SearchIsBelow(TSearch search, double y)
        {
            return (((I2DShape)search).IsBelow(y));
        }

        public virtual bool PosIsLeftOf(TPos pos, double x)
        {
            return (((I2DShape)pos).IsLeftOf(x));
        }

        public virtual bool PosIsRightOf(TPos pos, double x)
        {
            return (((I2DShape)pos).IsRightOf(x));
        }

        public virtual bool PosIsAbove(TPos pos, double y)
        {
            return (((I2DShape)pos).IsAbove(y));
        }

        public virtual bool PosIsBelow(TPos pos, double y)
        {
            return (((I2DShape)pos).IsBelow(y));
        }

        public virtual Rect GetSearchBoundingRect(TSearch search)
        {
            // The same run-time requirement applies here, for IBounded2DShape.
            return (((IBounded2DShape)search).BoundingRect);
        }

        public virtual Rect GetPosBoundingRect(TPos pos)
        {
            return (((IBounded2DShape)pos).BoundingRect);
        }
    }
}

/*
 * Answers the same shape queries as its base tester, but first passes every search shape through
 * ModifySearch and every position shape through ModifyPos, then queries the transformed shapes.
 * Both hooks return their argument unchanged here, so a subclass overrides them to change what is
 * compared; the base implementations are never called. The hooks run again on each query, and
 * nothing is cached.
 */
using System;
using System.Linq;
using Halfling.Geometry.Dim2;

namespace Halfling.Geometry.Containers
{
    public class ModifyingShapeTester<TSearch, TPos> : ShapeTester<TSearch, TPos>
        where TSearch : IShape
        where TPos : IShape
    {
        public override bool SearchEqualsPos(TSearch search, TPos pos)
        {
            // Both sides are transformed before comparing, so equality is judged between the
            // modified shapes, not the stored ones.
            return (ModifySearch(search).Equals(ModifyPos(pos)));
        }

        public override bool SearchContainsPos(TSearch search, TPos pos)
        {
            return (ModifySearch(search).Contains(ModifyPos(pos)));
        }

        public override bool PosContainsSearch(TPos pos, TSearch search)
        {
            // Here the modified position is the receiver, the reverse of SearchContainsPos.
            return (ModifyPos(pos).Contains(ModifySearch(search)));
        }

        public override bool SearchIntersectsWithPos(TSearch search, TPos pos)
        {
            return (ModifySearch(search).IntersectsWith(ModifyPos(pos)));
        }

        public override IShape FindSearchPosIntersection(TSearch search, TPos pos)
        {
            return (ModifySearch(search).FindIntersection(ModifyPos(pos)));
        }

        public override double DistanceBetweenSearchPos(TSearch search, TPos pos)
        {
            return (ModifySearch(search).DistanceTo(ModifyPos(pos)));
        }

        public override double DistanceSquaredBetweenSearchPos(TSearch search, TPos pos)
        {
            return (ModifySearch(search).DistanceSquaredTo(ModifyPos(pos)));
        }

        public override bool SearchIsLeftOf(TSearch search, double x)
        {
            // The cast applies to the hook's result, so ModifySearch must return a shape that
            // implements I2DShape, or this throws InvalidCastException.
            return (((I2DShape)ModifySearch(search)).IsLeftOf(x));
        }

        public override bool SearchIsRightOf(TSearch search, double x)
        {
            return (((I2DShape)ModifySearch(search)).IsRightOf(x));
        }

        public override bool SearchIsAbove(TSearch search, double y)
        {
            return (((I2DShape)ModifySearch(search)).IsAbove(y));
        }

        public override bool SearchIsBelow(TSearch search, double y)
        {
            return (((I2DShape)ModifySearch(search)).IsBelow(y));
        }

        public override bool PosIsLeftOf(TPos pos, double x)
        {
            return (((I2DShape)ModifyPos(pos)).IsLeftOf(x));
        } 

        public override bool PosIsRightOf(TPos pos, double x)
        {
            return (((I2DShape)ModifyPos(pos)).IsRightOf(x));
        }

        public override bool PosIsAbove(TPos pos, double y)
        {
            return (((I2DShape)ModifyPos(pos)).IsAbove(y));
        }

        public override bool PosIsBelow(TPos pos, double y)
        {
            return (((I2DShape)ModifyPos(pos)).IsBelow(y));
        }

        public override Rect GetSearchBoundingRect(TSearch search)
        {
            // The modified shape must implement IBounded2DShape, or the cast throws.
            return (((IBounded2DShape)ModifySearch(search)).BoundingRect);
        }

        public override Rect GetPosBoundingRect(TPos pos)
        {
            return (((IBounded2DShape)ModifyPos(pos)).BoundingRect);
        }

        /// <summary>
        /// Identity by default; an override changes every query above that involves the search
        /// shape.
        /// </summary>
        protected virtual TSearch ModifySearch(TSearch search)
        {
            return (search);
        }

        protected virtual TPos ModifyPos(TPos pos)
        {
            return (pos);
        }
    }
}

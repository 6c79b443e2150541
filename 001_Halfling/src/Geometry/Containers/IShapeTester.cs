/*
 * Declares the pairwise tests a container needs between one search shape type and one stored
 * position type: equality, containment either way, intersection, distances, bounding rects, and
 * checks against vertical and horizontal lines. Most questions come as a Search and a Pos variant
 * so that both sides can be tested the same way.
 */
using Halfling.Geometry.Dim2;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// The shape tests a container makes between a search shape and its stored positions.
    /// </summary>
    public interface IShapeTester<TSearch, TPos>
        where TSearch : IShape
        where TPos : IShape
    {
        bool SearchEqualsPos(TSearch search, TPos pos);

        bool SearchContainsPos(TSearch search, TPos pos);

        /// <summary>
        /// Arguments follow the name: the position comes first here, unlike in SearchContainsPos.
        /// </summary>
        bool PosContainsSearch(TPos pos, TSearch search);

        bool SearchIntersectsWithPos(TSearch search, TPos pos);

        IShape FindSearchPosIntersection(TSearch search, TPos pos);

        double DistanceBetweenSearchPos(TSearch search, TPos pos);

        double DistanceSquaredBetweenSearchPos(TSearch search, TPos pos);

        bool SearchIsLeftOf(TSearch search, double x);

        bool SearchIsRightOf(TSearch search, double x);

        bool SearchIsAbove(TSearch search, double y);

        bool SearchIsBelow(TSearch search, double y);

        bool PosIsLeftOf(TPos pos, double x);

        bool PosIsRightOf(TPos pos, double x);

        bool PosIsAbove(TPos pos, double y);

        bool PosIsBelow(TPos pos, double y);

        Rect GetSearchBoundingRect(TSearch search);

        Rect GetPosBoundingRect(TPos pos);
    }
}

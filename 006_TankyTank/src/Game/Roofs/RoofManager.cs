/*
 * Groups the map's roofs into merged clusters and answers point queries against them: whether a
 * point is covered, radar-blocked or visible from another point. init passes each map roof through
 * addRoof, which merges every group the new roof should join. It then builds a spatial tree over
 * each surviving group's bounding rect and calls Prepare on each group. Each query first narrows
 * the candidates with the tree's FindContains and then asks each candidate group. Subclasses
 * supply the concrete roof and group types through makeRoof and makeGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;

using TankyTank.Game.Maps;

namespace TankyTank.Game.Roofs
{
    abstract class RoofManager : IRoofs
    {
        /// <summary>
        /// Keyed by each group's bounding rect and null until init has run, so a query made before
        /// init fails on this field.
        /// </summary>
        protected GeoTree<RoofGroup, Rect> groupTree;
        private List<Roof> roofs = new List<Roof>();

        private List<RoofGroup> groups = new List<RoofGroup>();

        private Game game;

        public RoofManager(Game game)
        {
            this.game = game;
        }

        /// <summary>
        /// Containment in a bounding rect only narrows the candidates; the group's own test
        /// decides, and the first group that passes ends the search.
        /// </summary>
        public bool PointIsUnderRoof(Vector point)
        {
            foreach (RoofGroup group in groupTree.FindContains(point).Select(geo => geo.Object))
            {
                if (group.PointIsUnderRoof(point))
                {
                    return true;
                }
            }
            return false;
        }

        public bool PointIsRadarBlocked(Vector point)
        {
            foreach (RoofGroup group in groupTree.FindContains(point).Select(geo => geo.Object))
            {
                if (group.PointIsRadarBlocked(point))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Where bounding rects overlap, the first candidate in tree order that covers the point
        /// wins; null means no roof covers it.
        /// </summary>
        public RoofGroup GetRoofGroup(Vector point)
        {
            foreach (RoofGroup group in groupTree.FindContains(point).Select(geo => geo.Object))
            {
                if (group.PointIsUnderRoof(point))
                {
                    return group;
                }
            }
            return null;
        }

        IRoofGroup IRoofs.GetRoofGroup(Vector point)
        {
            return this.GetRoofGroup(point);
        }



        public IEnumerable<Roof> GetRoofs(Vector point)
        {
            RoofGroup group = this.GetRoofGroup(point);
            if (group != null)
            {
                return group.GetRoofs(point);
            }
            return Halfling.Collections.EmptyEnumerable<Roof>.Instance;
        }

        /// <summary>
        /// Goes through the IRoofGroup view so that the result comes back typed as IRoof rather
        /// than Roof.
        /// </summary>
        IEnumerable<IRoof> IRoofs.GetRoofs(Vector point)
        {
            IRoofGroup group = this.GetRoofGroup(point);
            if (group != null)
            {
                return group.GetRoofs(point);
            }
            return Halfling.Collections.EmptyEnumerable<IRoof>.Instance;
        }

        /// <summary>
        /// Visible when the target is under no roof, or when both points share the same group; a
        /// viewer in the open (null group) looking at a covered target falls through to the target
        /// group's own test.
        /// </summary>
        public bool PointCanSeePoint(Vector p1, Vector p2)
        {
            RoofGroup group = this.GetRoofGroup(p2);
            if (group == null)
            {
                return true;
            }
            RoofGroup group1 = this.GetRoofGroup(p1);
            if (group1 == group)
            {
                return true;
            }
            return group.PointCanSeePoint(p1, p2);
        }




        public IEnumerable<Roof> Roofs
        {
            get
            {
                foreach (Roof roof in roofs)
                {
                    yield return roof;
                }
                yield break;
            }
        }

        IEnumerable<IRoof> IRoofs.Roofs
        {
            get
            {
                foreach (Roof roof in roofs)
                {
                    yield return roof;
                }
                yield break;
            }
        }


        public IEnumerable<RoofGroup> Groups
        {
            get
            {
                foreach (RoofGroup group in groups)
                {
                    yield return group;
                }
                yield break;
            }
        }

        IEnumerable<IRoofGroup> IRoofs.Groups
        {
            get
            {
                foreach (RoofGroup group in groups)
                {
                    yield return group;
                }
                yield break;
            }
        }


        /// <summary>
        /// Every roof must be grouped before the tree is built, because later merges remove groups;
        /// each final group is indexed and prepared exactly once.
        /// </summary>
        protected void init(IEnumerable<MapRoof> initRoofs)
        {
            foreach (MapRoof mr in initRoofs)
            {
                this.addRoof(mr);
            }

            groupTree = new GeoTree<RoofGroup, Rect>();
            foreach (RoofGroup group in groups)
            {
                groupTree.Add(group, group.BoundingRect);
                group.Prepare();
            }
        }


        /// <summary>
        /// Example: if groups A and B both accept the roof, the roof and all of B's roofs go into A
        /// and B is dropped from the list. If no group accepts it, the roof starts a new group.
        /// </summary>
        private void addRoof(MapRoof mr)
        {
            Roof roof = this.makeRoof(mr);
            roofs.Add(roof);

            List<RoofGroup> intersectingGroups = new List<RoofGroup>();
            foreach(RoofGroup group in groups)
            {
                if (group.ShouldGroupWith(roof))
                {
                    intersectingGroups.Add(group);
                }
            }

            if (intersectingGroups.Count == 0)
            {
                RoofGroup newGroup = this.makeGroup(roof);
                groups.Add(newGroup);
            }
            else
            {
                intersectingGroups[0].Add(roof);
                for (int i = 1; i < intersectingGroups.Count; i++)
                {
                    intersectingGroups[0].AddRange(intersectingGroups[i]);
                    groups.Remove(intersectingGroups[i]);
                }
            }
        }

        /// <summary>
        /// Called once per map roof during init; the returned roof is what every group holds and
        /// what Roofs yields.
        /// </summary>
        protected abstract Roof makeRoof(MapRoof mr);
        protected abstract RoofGroup makeGroup(Roof roof);

    }

}

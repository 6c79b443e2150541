/*
 * Keeps the game's doodads in two structures at once: a dictionary keyed by DoodadID for lookup
 * and enumeration, and a GeoTree of their Position circles for spatial queries. Add and Remove
 * update both together and throw on a duplicate or missing ID, which keeps the two in step.
 * Spatial queries read the tree and keep only hits whose UniqueID is still a dictionary key. The
 * server subclass builds ServerDoodad objects through the makeDoodad hook and reports each doodad
 * it creates through SendDoodadSpawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;


namespace TankyTank.Game.Doodads
{
    class DoodadManager : IDoodads, IEnumerable<Doodad>
    {
        private Game game;
        /// <summary>
        /// Spatial index over the same doodads as the dictionary; each entry is stored under the
        /// doodad's Position circle.
        /// </summary>
        private IContainer<Doodad, Circle> map;

        private Dictionary<int, Doodad> doodads = new Dictionary<int, Doodad>();

        public DoodadManager(Game game)
        {
            this.game = game;
            map = new GeoTree<Doodad, Circle>();
        }

        public void Add(DoodadInit init)
        {
            // The ID check comes before makeDoodad, so a duplicate throws without building a
            // doodad or touching the tree.
            if (!doodads.ContainsKey(init.DoodadID))
            {
                Doodad doodad = makeDoodad(init);
                doodads.Add(init.DoodadID, doodad);
                map.Add(doodad, doodad.Position);
            }
            else
                throw new InvalidOperationException("Doodad '" + init.DoodadID + "' already exists.");
        }

        /// <summary>
        /// Adds in sequence; if one init has a duplicate ID, the ones before it stay added and the
        /// exception stops the rest.
        /// </summary>
        public void AddRange(IEnumerable<DoodadInit> inits)
        {
            foreach (DoodadInit init in inits)
                Add(init);
        }

        public void Remove(int id)
        {
            if (Exists(id))
            {
                Doodad doodad = doodads[id];
                // The doodad's Position is used as the tree key, matching the key Add inserted it
                // under.
                map.Remove(doodad, doodad.Position);
                doodads.Remove(id);
            }
            else
                throw new InvalidOperationException("Doodad '" + id + "' does not exist.");
        }

        public IEnumerator<Doodad> GetEnumerator()
        {
            return doodads.Values.GetEnumerator();
        }

        /// <summary>
        /// Exposes the same doodads as IDoodad by lazily re-yielding the concrete enumerator, which
        /// the using block disposes when iteration ends or is abandoned.
        /// </summary>
        IEnumerator<IDoodad> IEnumerable<IDoodad>.GetEnumerator()
        {
            using (IEnumerator<Doodad> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                    yield return enumerator.Current;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Exists(int id)
        {
            return doodads.ContainsKey(id);
        }

        public int Count
        {
            get { return doodads.Count; }
        }

        public Doodad this[int id]
        {
            get
            {
                if (Exists(id))
                    return doodads[id];
                throw new KeyNotFoundException("Doodad '" + id + "' does not exist.");
            }
        }

        IDoodad IDoodads.this[int id]
        {
            get { return this[id]; }
        }

        /// <summary>
        /// Builds a snapshot array with one init record per doodad, in dictionary enumeration
        /// order.
        /// </summary>
        public DoodadInit[] GetInitData()
        {
            List<DoodadInit> inits = new List<DoodadInit>(Count);
            foreach (Doodad doodad in this)
                inits.Add(doodad.GetInitData());
            return inits.ToArray();
        }

        public IEnumerable<Doodad> FindAt(IShape pos)
        {
            // Tree hits are filtered through Exists on each object's UniqueID and then unwrapped
            // to the doodad; nothing is queried until the result is enumerated.
            return map.FindAt(pos).Where(geo => Exists(geo.Object.UniqueID)).Select(geo => geo.Object);
        }

        IEnumerable<IDoodad> IDoodads.FindAt(IShape pos)
        {
            return FindAt(pos);
        }

        public IEnumerable<Doodad> FindWithin(IShape area)
        {
            return map.FindWithin(area).Where(geo => Exists(geo.Object.UniqueID)).Select(geo => geo.Object);
        }

        IEnumerable<IDoodad> IDoodads.FindWithin(IShape area)
        {
            return FindWithin(area);
        }

        public IEnumerable<Doodad> FindContains(IShape area)
        {
            return map.FindContains(area).Where(geo => Exists(geo.Object.UniqueID)).Select(geo => geo.Object);
        }

        IEnumerable<IDoodad> IDoodads.FindContains(IShape area)
        {
            return FindContains(area);
        }

        public IEnumerable<Doodad> FindIntersectsWith(IShape area)
        {
            return map.FindIntersectsWith(area).Where(geo => Exists(geo.Object.UniqueID)).Select(geo => geo.Object);
        }

        IEnumerable<IDoodad> IDoodads.FindIntersectsWith(IShape area)
        {
            return FindIntersectsWith(area);
        }

        public IEnumerable<Doodad> FindIntersectsWith(IShape area, int exception)
        {
            // Same as the single-argument overload but also drops the doodad whose UniqueID equals
            // exception, e.g. with exception 7 an overlapping doodad with ID 7 is left out.
            return map.FindIntersectsWith(area).Where(geo => Exists(geo.Object.UniqueID) && geo.Object.UniqueID != exception).Select(geo => geo.Object);
        }

        IEnumerable<IDoodad> IDoodads.FindIntersectsWith(IShape area, int exception)
        {
            return FindIntersectsWith(area, exception);
        }

        /// <summary>
        /// Factory hook called by Add for every new doodad; subclasses override it to store their
        /// own doodad type.
        /// </summary>
        protected virtual Doodad makeDoodad(DoodadInit init)
        {
            return new Doodad(game, init);
        }
    }

    class ServerDoodad : Doodad
    {
        private ServerGame game;

        public ServerDoodad(ServerGame game, DoodadInit init)
            : base(game, init)
        {
            this.game = game;
        }
    }

    class ServerDoodadManager : DoodadManager
    {
        private ServerGame game;

        public ServerDoodadManager(ServerGame game)
            : base(game)
        {
            this.game = game;
        }

        public void Create(DoodadInit init)
        {
            // Add runs first, so a duplicate ID throws before SendDoodadSpawn is called.
            Add(init);
            game.SendDoodadSpawn(init);
        }

        /// <summary>
        /// Hides the base indexer to return ServerDoodad; because makeDoodad here only builds
        /// ServerDoodad, the cast holds for every doodad added through this manager, and a missing
        /// ID still throws from the base indexer.
        /// </summary>
        public new ServerDoodad this[int id]
        {
            get { return base[id] as ServerDoodad; }
        }

        protected override Doodad makeDoodad(DoodadInit init)
        {
            return new ServerDoodad(game, init);
        }
    }
}

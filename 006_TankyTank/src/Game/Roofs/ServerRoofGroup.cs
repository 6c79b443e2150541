/*
 * Server-side roof group that keeps its ServerGame and gives the roofs held by the base group back
 * typed as ServerRoof. It offers them as a full enumeration and as a point lookup through the
 * inherited roofTree.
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
    class ServerRoofGroup : RoofGroup, IEnumerable<ServerRoof>
    {
        private ServerGame game;


        public ServerRoofGroup(ServerGame game, ServerRoof initRoof)
            : base(game, initRoof)
        {
            this.game = game;
        }

        /// <summary>
        /// Wraps the base enumerator, casting each roof; the using block disposes the base
        /// enumerator even when the caller stops early.
        /// </summary>
        public new IEnumerator<ServerRoof> GetEnumerator()
        {
            using(IEnumerator<Roof> enumerator = base.GetEnumerator())
            {
                while(enumerator.MoveNext())
                {
                    Roof roof = enumerator.Current;
                    yield return (ServerRoof)roof;
                }
            }
        }

        /// <summary>
        /// Lazily yields the roofs whose tree entries contain the point, cast to ServerRoof; the
        /// query runs each time the result is enumerated.
        /// </summary>
        public IEnumerable<ServerRoof> GetRoofs(Vector point)
        {
            return roofTree.FindContains(point).Select(geo => (ServerRoof)geo.Object);
        }
    }
}

using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Network.Socket;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using TankyTank.Game.Cores;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Timing;
using TankyTank.Game;
using TankyTank.Game.Players;
using Halfling.Bind;
using TankyTank.Game.Teams;
using TankyTank.Game.Commands;

namespace TankyTank.Modes
{
    /// <summary>
    /// Define the behavior that the regular Classic server uses: none, we got everything covered by default.
    /// </summary>
    public class RegularServer : BaseServer
    {
        /// <summary>
        /// Uses the BaseServer rules as they are.
        /// </summary>
        public RegularServer(TreeFile file, Serializer ser)
            : base(file, ser) { }
    }
}

using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Timing;
using TankyTank.Game;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;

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

using Halfling.Serialization;

namespace TankyTank.Game.Players
{
    /// <summary>
    /// Moves a player, and the tanks the player drives, onto another team.
    /// </summary>
    [AutoSerializable]
    class PlayerTeamUpdate
    {
        [Serial] public readonly int PlayerID;
        [Serial] public readonly int NewTeam;

        public PlayerTeamUpdate(int player, int team)
        {
            PlayerID = player;
            NewTeam = team;
        }
    }

    /// <summary>
    /// The tank type a player wants for the next spawn; -1 asks for a random one.
    /// </summary>
    [AutoSerializable]
    class PreferredTankUpdate
    {
        [Serial] public readonly int Player;
        [Serial] public readonly int TankType;

        public PreferredTankUpdate(int player, int tankType)
        {
            Player = player;
            TankType = tankType;
        }
    }
}

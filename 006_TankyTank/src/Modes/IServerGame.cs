/*
 * Extends the mode-facing game view with the operations only the server performs: messaging client
 * modes, spawning and respawning tanks and doodads, creating human and AI players, attaching bots,
 * applying damage and powerups, changing teams and ending the game.
 */
using Halfling;
using Halfling.Game.Maps;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Random;
using Halfling.Timing;
using Halfling.Graphics;
using Halfling.Audio;
using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Tanks;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Doodads;
using TankyTank.Gui;
using TankyTank.Game.Roofs;
using Halfling.Serialization;
using System.Drawing;
using TankyTank.AI;

namespace TankyTank.Modes
{
    public interface IServerGame : IGame
    {
        /// <summary>
        /// Goes to every client mode; the overload below targets only the given client.
        /// </summary>
        void MessageClientModes(byte[] message);

        void MessageClientMode(byte[] message, int client);
        /// <summary>
        /// Creates a tank and notifies all clients about it.
        /// </summary>
        /// <returns>The ID of the tank.</returns>
        int SpawnNewTank(int type, int ownerID, Color color, int player, int team, TankPos pos);

        int RespawnTank(ITank tank, int type, TankPos pos);

        int SpawnNewDoodad(int type, Vector location, bool respawns, int animIndex, double scale, Direction orientation);

        void CreateNewPlayer(int player, int owner, string name, Color color, int team, bool isAI, int preferredTank);

        void SpawnAIPlayer(IBot bot, string name, Color color, int team, int preferredTank);

        void AttachAIBot(int tank, IBot bot);

        int GetPreferredTank(int player);

        /// <summary>
        /// Goo and a kick vector are passed along with the integer damage, and the source player
        /// and team record who dealt the damage.
        /// </summary>
        void DamageTank(int tank, int damage, double goo, int sourcePlayer, int sourceTeam, Vector kick);
        
        /// <summary>
        /// Invisibility takes only a duration, while the speedy, powerful and armored powerups each
        /// take a duration and a factor.
        /// </summary>
        void ApplyPowerups(int tank, int invisibilityDuration, int speedyDuration, double speedyFactor, int powerfulDuration, double powerfulFactor, int armoredDuration, double armoredFactor);

        void ChangeTeam(int player, int team);

        void EndGame(GameEndCause cause, int endID);
    }
}

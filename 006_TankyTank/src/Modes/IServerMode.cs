using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Bullets;
using TankyTank.AI;
using System.Drawing;
using TankyTank.Game.Doodads;
using TankyTank.Gui;
using Halfling.TreeData;

namespace TankyTank.Modes
{
    /// <summary>
    /// The server-side part of the mode. Keeps track of important game data.
    /// </summary>
    public interface IServerMode : IMode
    {
        /// <summary>
        /// Called at the start of a game.
        /// </summary>
        /// <param name="game">The game object to use.</param>
        void StartGame(IServerGame game, INode modeSettingsNode);

        /// <summary>
        /// Gets the data sent to each client to describe the mode.
        /// </summary>
        /// <returns>The data to send to the clients. The clients will receive this in <see cref="IClientMode.StartGame" />'s initData parameter.</returns>
        byte[] GetInitData();

        /// <summary>
        /// Should be called when a client mode message has been received.
        /// </summary>
        /// <param name="message">The data that was received.</param>
        /// <param name="client">The client that sent the messsage.</param>
        void ReceiveClientModeMessage(byte[] message, int client);

        /// <summary>
        /// Should be called when a client has requested access to spawn a tank.
        /// </summary>
        void ReceiveSpawnRequest(int client, int player);

        /// <summary>
        /// Should be called when a client has requested to respawn a tank.
        /// </summary>
        void ReceiveRespawnRequest(int client, int tankID);

        /// <summary>
        /// Should be called when the server spawns a non-AI tank.
        /// </summary>
        void SpawnNewPlayer(int owner, string name, Color color, int player, int team, int preferredTank);

        /// <summary>
        /// Adds a player driven by the given bot.
        /// </summary>
        void SpawnAIPlayer(IBot bot, string name, Color color, int team, int preferredTank);

        /// <summary>
        /// The mode can reject a pickup collection here.
        /// </summary>
        bool VerifyDoodadCollect(ITank tank, IDoodad doodad);

        /// <summary>
        /// Returns the damage after the mode's rules, such as team damage handling.
        /// </summary>
        int ModifyDamage(int damage, int victimTank, int sourceTank, int sourcePlayer, int sourceTeam);
    }
}

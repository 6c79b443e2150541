using Halfling;
using Halfling.Game.Maps;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Tanks;
using TankyTank.Game.Teams;

namespace TankyTank.Modes
{
    /// <summary>
    /// The client-side part of the mode. Displays stuff and takes player input.
    /// </summary>
    public interface IClientMode : IMode
    {
        /// <summary>
        /// Called each frame to queue sprites via AddSprite.
        /// </summary>
        void AddSprites();
        void DrawUI();
        void DrawMinimap();

        /// <summary>
        /// Called at the start of a game.
        /// </summary>
        /// <param name="game">The game object to use.</param>
        /// <param name="initData">Whatever data the server gave us if BroadcastInitData is true.</param>
        void StartGame(IClientGame game, byte[] initData);

        /// <summary>
        /// Receives bytes sent with MessageClientMode or MessageClientModes.
        /// </summary>
        void ReceiveServerModeMessage(byte[] message);

        /// <summary>
        /// Gets a string to describe the end of a mode who's game was started with live mode construction enabled.
        /// </summary>
        /// <param name="cause">What caused the game to end.</param>
        /// <param name="endID">The related ID, if necessary.</param>
        /// <returns>A string with details about the game end.</returns>
        string GetEndText(GameEndCause cause, int endID);

        /// <summary>
        /// Text for the left and right halves of the infoboard.
        /// </summary>
        string GetInfoboardTextLeft();
        string GetInfoboardTextRight();

        string GetInfoboardInstructions();

        void OnInfoBoxOkayClicked();

        /// <summary>
        /// Lets the mode hide tanks and bullets from the minimap.
        /// </summary>
        bool ShouldDrawMinimapTank(ITank tank);
        bool ShouldDrawMinimapBullet(IBullet bullet);

        /// <summary>
        /// Mode limits on the local view and spawning.
        /// </summary>
        bool AllowScrolling { get; }
        bool CanSpawn { get; }
        bool UnrestrictedMinimap { get; }
        bool TeamScoresMatter { get; }
        /// <summary>
        /// Respawn delay and optional time limit; a null limit means none.
        /// </summary>
        int RespawnDelay { get; }
        int? TimeLimit { get; }
    }
}

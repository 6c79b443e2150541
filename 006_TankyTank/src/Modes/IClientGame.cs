using Halfling;
using Halfling.Game.Maps;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Random;
using Halfling.Timing;
using Halfling.Graphics;
using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Roofs;
using Halfling.Serialization;
using System.Drawing;
using TankyTank.Gui;
using Halfling.Audio;

namespace TankyTank.Modes
{
    /// <summary>
    /// Client view of the game, adding local user, drawing, sound and input state.
    /// </summary>
    public interface IClientGame : IGame
    {
        /// <summary>
        /// The tank and player controlled by this client.
        /// </summary>
        ITank UserTank { get; }
        IPlayer UserPlayer { get; }

        /// <summary>
        /// Sends raw bytes to the server mode; the server mode gets them in
        /// ReceiveClientModeMessage.
        /// </summary>
        void MessageServerMode(byte[] message);

        /// <summary>
        /// Adds a sprite to be drawn for this frame.
        /// </summary>
        /// <param name="quad">The quad that describes the on-screen location of this sprite.</param>
        /// <param name="sprite">The sprite to draw.</param>
        /// <param name="depth">The depth index to draw this sprite on.</param>
        void AddSprite(Quad quad, ISprite sprite, DepthLevel depth);

        /// <summary>
        /// Adds a sprite to be drawn for this frame.
        /// </summary>
        /// <param name="tri">The tri that describes the on-screen location of this sprite.</param>
        /// <param name="sprite">The sprite to draw.</param>
        /// <param name="depth">The depth index to draw this sprite on.</param>
        void AddSprite(Tri tri, ISprite sprite, DepthLevel depth);

        /// <summary>
        /// Adds a method of user data to be drawn.
        /// </summary>
        /// <param name="del">The method that will be called.</param>
        /// <param name="depth">The depth index to call it on.</param>
        void AddSprite(RenderDelegate del, DepthLevel depth);

        /// <summary>
        /// Shows short text at a world location.
        /// </summary>
        void CreateFloatingText(string text, Vector loc, IntColor color);

        /// <summary>
        /// Draws a sprite on a quad (convenience method).
        /// </summary>
        /// <param name="quad">The quad within which to draw this sprite.</param>
        /// <param name="sprite">The sprite to draw.</param>
        void Draw(ref Quad quad, ISprite sprite);

        /// <summary>
        /// Draws a sprite on a tri (convenience method).
        /// </summary>
        /// <param name="tri">The tri within which to draw this sprite.</param>
        /// <param name="sprite">The sprite to draw.</param>
        void Draw(ref Tri tri, ISprite sprite);

        /// <summary>
        /// Draws a sprite on the minimap.
        /// </summary>
        /// <param name="sprite">The image to draw.</param>
        /// <param name="gameLoc">The location to draw the sprite on, in game locations.</param>
        /// <param name="gameDir">The direction to draw the sprite on, in game directions, or a null reference for no rotation.</param>
        void DrawOnMinimap(ISprite sprite, Vector gameLoc, Direction? gameDir);

        /// <summary>
        /// Shows a coloured message to the local user.
        /// </summary>
        void ShowMessage(string message, System.Drawing.Color color);

        /// <summary>
        /// Speech and other sounds are flagged apart.
        /// </summary>
        SoundInstance PlaySound(IEffect effect, bool isSpeech);

        /// <summary>
        /// Info box text and its okay button; clicks reach OnInfoBoxOkayClicked.
        /// </summary>
        bool InfoBoxVisible { get; set; }
        string InfoBoxText { get; set; }

        bool InfoBoxOkayVisible { get; set; }
        string InfoBoxOkayText { get; set; }

        /// <summary>
        /// Screen rectangles of HUD parts, for modes drawing in DrawUI.
        /// </summary>
        Rect GetMinimapRect();
        Rect GetHealthRect();
        Rect GetAmmoRect();
        Rect GetPrimaryReloadRect();
        Rect GetSecondaryReloadRect();
        Rect GetScoreTextRect();

        /// <summary>
        /// Current key and button state for the local user.
        /// </summary>
        bool KeyLeftDown { get; }
        bool KeyRightDown { get; }
        bool KeyForwardDown { get; }
        bool KeyReverseDown { get; }

        bool ButtonPrimaryDown { get; }
        bool ButtonSecondaryDown { get; }

        /// <summary>
        /// Cursor in screen pixels and in world pixels.
        /// </summary>
        Vector CursorScreenLoc { get; }
        Vector CursorWorldLoc { get; }
    }
}

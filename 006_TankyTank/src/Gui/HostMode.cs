/*
 * Chooses whether a game is hosted as single player or multiplayer.
 */
namespace TankyTank.Gui
{
    public enum HostMode
    {
        Singleplayer = 0,
        Multiplayer = 1
    }
}

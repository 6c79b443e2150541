/*
 * Lobby event signature for notifications about a single player name.
 */
namespace TankyTank.Lobby
{
    internal delegate void PlayerEvent(string name);
}

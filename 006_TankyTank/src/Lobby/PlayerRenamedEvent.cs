/*
 * Lobby event signature that carries a player's old and new names.
 */
namespace TankyTank.Lobby
{
    internal delegate void PlayerRenamedEvent(string oldName, string newName);
}

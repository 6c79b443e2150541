/*
 * Lobby event signature that carries the data of a lobby game that has started.
 */
namespace TankyTank.Lobby
{
    internal delegate void GameStartedEvent(LobbyGameData lgd);
}

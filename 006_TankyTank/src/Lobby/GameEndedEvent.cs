/*
 * Lobby event signature that identifies an ended game by its network endpoint.
 */
using System.Net;

namespace TankyTank.Lobby
{
    internal delegate void GameEndedEvent(IPEndPoint ep);
}

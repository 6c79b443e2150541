/*
 * Lobby event signature that carries a sender's name and the chat text.
 */
namespace TankyTank.Lobby
{
    internal delegate void ChatReceivedEvent(string name, string text);
}

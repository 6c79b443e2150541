/*
 * Lists the reasons a request to join a game can be refused.
 */
namespace TankyTank.Game
{
    public enum JoinDenyCause
    {
        Unknown = 0,
        IncompatibleRules = 1,
        IncompatibleExeVersion = 2,
        DuplicatePlayerName = 3,
        TooManyPlayers = 4,
        NoGame = 5,
    }
}

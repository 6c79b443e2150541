namespace TankyTank.Game.Teams
{
    /// <summary>
    /// Per-team totals mirroring player statistics.
    /// </summary>
    public interface ITeam
    {
        /// <summary>
        /// The number of this team.
        /// </summary>
        int Number { get; }

        int Kills { get; }
        int Deaths { get; }
        int Oops { get; }
        int Score { get; }
    }
}

/*
 * Lists the three end limits, and Last aliases TimeLimit as the highest value.
 */
namespace TankyTank.Modes
{
	public enum EndID
	{
		LivesLimit,
		ScoreLimit,
		TimeLimit,

		Last = TimeLimit,
	}
}

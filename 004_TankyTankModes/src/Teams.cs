namespace TankyTank.Modes
{
	/// <summary>
	/// Team numbers the modes give a meaning to. Team 0 is the game's "no team".
	/// </summary>
	public enum Teams
	{
		/// <summary>
		/// Free for all: no team, so everyone is an enemy.
		/// </summary>
		FFA = 0,

		/// <summary>
		/// The juggernaut's team, which holds one player at most.
		/// </summary>
		Jugger = 1,

		/// <summary>
		/// Everyone hunting the juggernaut.
		/// </summary>
		DefJugger = 2,
	}
}

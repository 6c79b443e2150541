using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.AIBots
{
	/// <summary>
	/// The computer player of quick matches and hosted games: hunts the nearest enemy anywhere on
	/// the map and fires at it.
	/// </summary>
	public class Bot : BotBase
	{
		/// <summary>
		/// The form the bot loader calls; the bot definition file holds no settings of its own.
		/// </summary>
		public Bot(IGame game, TreeFile file, Serializer ser)
			: base(game)
		{
		}
	}
}

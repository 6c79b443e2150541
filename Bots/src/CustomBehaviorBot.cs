using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Modes;

namespace TankyTank.AIBots
{
	/// <summary>
	/// A computer tank of a scenario, shaped by a behaviour node such as
	/// <c>Drone { Attack = false; }</c> or <c>AI { SightRange = 500; GuardRadius = 300; }</c>.
	/// An empty node gives a tank that hunts and fires like the quick-match bot.
	/// </summary>
	public class CustomBehaviorBot : BotBase
	{
		[AutoSerializable]
		private class Behavior
		{
			/// <summary>
			/// Drive after the target; false keeps the tank at its spawn point.
			/// </summary>
			[Serial, Optional(true)] public readonly bool Chase;

			/// <summary>
			/// Fire at the target; false only aims.
			/// </summary>
			[Serial, Optional(true)] public readonly bool Attack;

			/// <summary>
			/// Distance at which enemies are noticed; 0 for anywhere.
			/// </summary>
			[Serial, Optional(0.0)] public readonly double SightRange;

			/// <summary>
			/// Chase only enemies this close to the spawn point and return there otherwise; 0 for
			/// no limit.
			/// </summary>
			[Serial, Optional(0.0)] public readonly double GuardRadius;
		}

		public CustomBehaviorBot(IServerGame game, INode behaviourNode, Serializer ser)
			: base(game)
		{
			Behavior b = ser.TreeDeserialize<Behavior>(behaviourNode);
			chase = b.Chase;
			attack = b.Attack;
			sightRange = b.SightRange;
			guardRadius = b.GuardRadius;
		}
	}
}

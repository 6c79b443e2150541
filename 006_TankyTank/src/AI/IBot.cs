/*
 * Declares a bot's contract: it fills control flags and an aim point through ref parameters.
 */
using Halfling.Geometry.Dim2;
using TankyTank.Game.Tanks;

namespace TankyTank.AI
{
	public interface IBot
	{
		void GetInput(ref bool forward, ref bool reverse, ref bool left, ref bool right, ref bool fireMouseLeft, ref bool fireMouseRight, ref Vector aimLoc);

		void Spawn(ITank tank);

		string GetDebugInfo();
	}
}

/*
 * Runs the client side of a flag-capture scenario built on CTFClient. The constructor reads the
 * victory and defeat strings, the end sounds and an info-text format from the tree file. StartGame
 * counts the doodads that use the "CTFFlag2" rules. Each flag delivery adds to a capture count,
 * and getInfoText shows both numbers. GetEndText picks the victory or defeat text and sound from
 * the game's end cause.
 */
using Halfling.Serialization;
using Halfling.TreeData;

using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using TankyTank.Modes;

namespace TankyTank.Scenarios
{
	public class ROMClient : CTFClient
	{
		[AutoSerializable, DeserializeOnce]
		private class Strings
		{
			[Serial] public readonly string Victory, Defeat;
		}
		
		[AutoSerializable, DeserializeOnce]
		private class Sounds
		{
			[Serial] public readonly Halfling.Audio.Effect MissionAccomplished, MissionFailed;
		}
		
		private Strings strings;
		private Sounds sounds;
		/// <summary>
		/// A format string: {0} receives flagsCaptured, {1} startingFlags and {2} the base class
		/// info text.
		/// </summary>
		private readonly string infoText;
		
		private int startingFlags = 0;
		private int flagsCaptured = 0;
		
		/// <summary>
		/// Set after the end sound starts, so repeated GetEndText calls play it only once.
		/// </summary>
		private bool playingEndSound = false;
		
		
		public ROMClient(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			strings			= ser.TreeDeserialize<Strings>			(file, "Strings");
			sounds			= ser.TreeDeserialize<Sounds>			(file, "Sounds");
			infoText		= ser.TreeDeserialize<string>			(file, "InfoText");
		}
		
		
		public override void StartGame(TankyTank.Modes.IClientGame game, byte[] initData)
		{
			base.StartGame(game, initData);
			
			// The count is reset before counting, so a second StartGame does not add to the old
			// total.
			startingFlags = 0;
			// A doodad counts as a flag only if its rules object equals the one the game rules
			// store under the portable hash of "CTFFlag2".
			foreach(IDoodad doodad in game.Doodads)
				if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("CTFFlag2")])
					startingFlags++;
		}
		
		public override string GetEndText(GameEndCause cause, int endID)
		{
			Halfling.Audio.IEffect sound = null;
			string result;
			switch(cause)
			{
			case GameEndCause.Mode:
				result = strings.Defeat;
				sound = sounds.MissionFailed;
				break;
			case GameEndCause.ScenarioCompleted:
				result = strings.Victory;
				sound = sounds.MissionAccomplished;
				break;
			default:
				// Only a mode end (a limit ran out: the mission failed) and a completed scenario are
				// handled; any other end cause throws.
				throw new System.ApplicationException("Unknown _game end cause '" + cause + "'.");
			}
			
			if(sound != null && !playingEndSound)
			{
				game.PlaySound(sound, true);
				playingEndSound = true;
			}
			
			return result;
		}
		
		public override string GetInfoboardTextLeft()
		{
			return null;
		}
		
		public override string GetInfoboardTextRight()
		{
			return null;
		}
		
		protected override void onFlagDelivered(ITank tank)
		{
			base.onFlagDelivered(tank);
			
			// The base class handles the delivery first; this count only feeds the info text.
			flagsCaptured++;
		}
		
		protected override string getInfoText()
		{
			return string.Format(infoText, flagsCaptured, startingFlags, base.getInfoText());
		}
	}
}

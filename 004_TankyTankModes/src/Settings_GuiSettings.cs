/*
 * Describes a settings screen in two serializable shapes: SettingsGuiConfig fixes, for each
 * setting, whether it is shown, whether it can be changed, its starting value and its allowed
 * range, while SettingsGuiSettings carries the values actually chosen. The two classes share no
 * reference and line up only by similar names, such as LivesLimitOnValue beside LivesLimitEnable.
 * Both leave filling their fields to the serializer attributes.
 */
using Halfling.Serialization;

namespace TankyTank.Modes
{
	/// <summary>
	/// Every field is readonly and nothing in the class assigns one, so any value other than false
	/// or zero must come from deserialization.
	/// </summary>
	[AutoSerializable]
	public class SettingsGuiConfig
	{
		/// <summary>
		/// Each limit group follows one pattern: Visible flags the group for display, the On fields
		/// cover the enable toggle, the Count fields cover the number, and Min and Max bound
		/// CountValue.
		/// </summary>
		[Serial]		public readonly bool LivesLimitVisible;
		[Serial]		public readonly bool LivesLimitOnModifiable;
		[Serial]		public readonly bool LivesLimitOnValue;
		[Serial]		public readonly bool LivesLimitCountModifiable;
		[Serial]		public readonly int LivesLimitCountValue;
		/// <summary>
		/// Min and Max are only stored here; this class does not compare them with CountValue.
		/// </summary>
		[Serial]		public readonly int LivesLimitCountMinValue;
		[Serial]		public readonly int LivesLimitCountMaxValue;

		[Serial]		public readonly bool ScoreLimitVisible;
		[Serial]		public readonly bool ScoreLimitOnModifiable;
		[Serial]		public readonly bool ScoreLimitOnValue;
		[Serial]		public readonly bool ScoreLimitCountModifiable;
		[Serial]		public readonly int ScoreLimitCountValue;
		[Serial]		public readonly int ScoreLimitCountMinValue;
		[Serial]		public readonly int ScoreLimitCountMaxValue;

		[Serial]		public readonly bool TimeLimitVisible;
		[Serial]		public readonly bool TimeLimitOnModifiable;
		[Serial]		public readonly bool TimeLimitOnValue;
		[Serial]		public readonly bool TimeLimitCountModifiable;
		[Serial]		public readonly int TimeLimitCountValue;
		[Serial]		public readonly int TimeLimitCountMinValue;
		[Serial]		public readonly int TimeLimitCountMaxValue;

		[Serial]		public readonly bool PlayerLimitVisible;
		[Serial]		public readonly bool PlayerLimitOnModifiable;
		[Serial]		public readonly bool PlayerLimitOnValue;
		[Serial]		public readonly bool PlayerLimitCountModifiable;
		[Serial]		public readonly int PlayerLimitCountValue;
		[Serial]		public readonly int PlayerLimitCountMinValue;
		[Serial]		public readonly int PlayerLimitCountMaxValue;

		/// <summary>
		/// Teams extends the limit pattern with Lock and FriendlyFire pairs, each made of a
		/// Modifiable flag and a Value.
		/// </summary>
		[Serial]		public readonly bool TeamsVisible;
		[Serial]		public readonly bool TeamsOnModifiable;
		[Serial]		public readonly bool TeamsOnValue;
		[Serial]		public readonly bool TeamsCountModifiable;
		[Serial]		public readonly int TeamsCountValue;
		[Serial]		public readonly int TeamsCountMinValue;
		[Serial]		public readonly int TeamsCountMaxValue;
		[Serial]		public readonly bool TeamsLockModifiable;
		[Serial]		public readonly bool TeamsLockValue;
		[Serial]		public readonly bool TeamsFriendlyFireModifiable;
		[Serial]		public readonly bool TeamsFriendlyFireValue;

		/// <summary>
		/// ForceRandomTanks has no range, so it carries just a display flag, a modifiable flag and
		/// a value flag.
		/// </summary>
		[Serial]		public readonly bool ForceRandomTanksVisible;
		[Serial]		public readonly bool ForceRandomTanksModifiable;
		[Serial]		public readonly bool ForceRandomTanksValue;

		/// <summary>
		/// From here through the flag groups there is no On toggle, so each of these settings is a
		/// number with a Value and a Min to Max range.
		/// </summary>
		[Serial]		public readonly bool RespawnDelayVisible;
		[Serial]		public readonly bool RespawnDelayModifiable;
		[Serial]		public readonly int RespawnDelayValue;
		[Serial]		public readonly int RespawnDelayMinValue;
		[Serial]		public readonly int RespawnDelayMaxValue;

		[Serial]		public readonly bool KillPointsVisible;
		[Serial]		public readonly bool KillPointsModifiable;
		[Serial]		public readonly int KillPointsValue;
		[Serial]		public readonly int KillPointsMinValue;
		[Serial]		public readonly int KillPointsMaxValue;

		[Serial]		public readonly bool DeathPointsVisible;
		[Serial]		public readonly bool DeathPointsModifiable;
		[Serial]		public readonly int DeathPointsValue;
		[Serial]		public readonly int DeathPointsMinValue;
		[Serial]		public readonly int DeathPointsMaxValue;

		[Serial]		public readonly bool OopsPointsVisible;
		[Serial]		public readonly bool OopsPointsModifiable;
		[Serial]		public readonly int OopsPointsValue;
		[Serial]		public readonly int OopsPointsMinValue;
		[Serial]		public readonly int OopsPointsMaxValue;

		/// <summary>
		/// The three Flag groups use the same numeric layout as the kill, death and oops point
		/// groups above.
		/// </summary>
		[Serial]		public readonly bool FlagDeliveredPointsVisible;
		[Serial]		public readonly bool FlagDeliveredPointsModifiable;
		[Serial]		public readonly int FlagDeliveredPointsValue;
		[Serial]		public readonly int FlagDeliveredPointsMinValue;
		[Serial]		public readonly int FlagDeliveredPointsMaxValue;

		[Serial]		public readonly bool FlagLostPointsVisible;
		[Serial]		public readonly bool FlagLostPointsModifiable;
		[Serial]		public readonly int FlagLostPointsValue;
		[Serial]		public readonly int FlagLostPointsMinValue;
		[Serial]		public readonly int FlagLostPointsMaxValue;

		[Serial]		public readonly bool FlagRescuedPointsVisible;
		[Serial]		public readonly bool FlagRescuedPointsModifiable;
		[Serial]		public readonly int FlagRescuedPointsValue;
		[Serial]		public readonly int FlagRescuedPointsMinValue;
		[Serial]		public readonly int FlagRescuedPointsMaxValue;

		/// <summary>
		/// AllowTeamSelection stands alone, with no Visible or Modifiable companion.
		/// </summary>
		[Serial]		public readonly bool AllowTeamSelection;
	}




	/// <summary>
	/// Mutable counterpart that holds the chosen values; every field is tagged Optional for the
	/// serializer, and each limit pairs an Enable flag with its number.
	/// </summary>
	[AutoSerializable]
	public class SettingsGuiSettings
	{
		[Serial, Optional]		public bool		LivesLimitEnable;
		[Serial, Optional]		public int		LivesLimit;

		[Serial, Optional]		public bool		ScoreLimitEnable;
		[Serial, Optional]		public int		ScoreLimit;

		[Serial, Optional]		public bool		TimeLimitEnable;
		[Serial, Optional]		public int		TimeLimit;

		/// <summary>
		/// The field order here differs from SettingsGuiConfig, where PlayerLimit comes before
		/// Teams.
		/// </summary>
		[Serial, Optional]		public bool		TeamsEnable;
		[Serial, Optional]		public int		Teams;
		[Serial, Optional]		public bool		LockTeams;
		[Serial, Optional]		public bool		FriendlyFire;

		[Serial, Optional]		public bool		PlayerLimitEnable;
		[Serial, Optional]		public int		PlayerLimit;

		[Serial, Optional]		public bool		ForceRandomTanks;

		/// <summary>
		/// RespawnDelay and the point fields have no Enable flag, matching the config groups that
		/// lack an On toggle.
		/// </summary>
		[Serial, Optional]		public int		RespawnDelay;

		[Serial, Optional]		public int		KillPoints;

		[Serial, Optional]		public int		DeathPoints;

		[Serial, Optional]		public int		OopsPoints;

		[Serial, Optional]		public int		FlagDeliveredPoints;

		[Serial, Optional]		public int		FlagLostPoints;

		[Serial, Optional]		public int		FlagRescuedPoints;
	}

}

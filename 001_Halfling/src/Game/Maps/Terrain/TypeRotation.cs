namespace Halfling.Game.Maps.Terrain {
	/// <summary>
	///		Quarter turns of an unambiguous tile type against its ambiguous type.
	/// </summary>
	public enum TypeRotation {
		Rot0,
		Rot90,
		Rot180,
		Rot270,

		// The longer names are used by the game's shadow types.
		Rotate0 = Rot0,
		Rotate90 = Rot90,
		Rotate180 = Rot180,
		Rotate270 = Rot270
	}
}

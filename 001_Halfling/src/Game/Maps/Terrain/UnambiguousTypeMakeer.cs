namespace Halfling.Game.Maps.Terrain {
	/// <summary>
	///		Makes an unambiguous type of an ambiguous type for a resolved situation code and a rotation.
	/// </summary>
	public delegate UnambiguousType<TGeneral> UnambiguousTypeMakeer<TGeneral>(AmbiguousType<TGeneral> parent, string sitCode, TypeRotation rot) where TGeneral : GeneralType<TGeneral>;
}

namespace Halfling.Game.Maps.Terrain {
	using System;
	using PortableHashing;
	using Serialization;

	/// <summary>
	///		Represents a key used to access tile types in a <see cref="TileSet{T}"/>.
	/// </summary>
	[AutoSerializable, AutoPortableHashable]
	public struct TypeKey : IEquatable<TypeKey> {
		#region Instance Fields And Properties
		/// <summary>
		///		Gets the key of the general tile type.
		/// </summary>
		[Serial, PortableHash]
		public int GeneralType;

		/// <summary>
		///		An integer of which each bit represents whether a general tile type was situated in a particular situation.
		///		The most significant bit represents whether the general tile was in the first situation (index 7), and the
		///		least significant bit represents whether it was in the last situation (index 0).
		/// </summary>
		[Serial, PortableHash]
		public byte Situation;

		/// <summary>
		///		Gets the index of the specific unambiguous tile type among those of the general type in the situation.
		/// </summary>
		[Serial, PortableHash]
		public byte Index;
		#endregion

		#region Constructors
		/// <summary>
		///		Creates a new tile type key with the specified general type key, situation integer, and unambiguous type index.
		/// </summary>
		/// <param name="generalType">The general type key.</param>
		/// <param name="situation">An integer of which each bit represents whether a general tile type was situated in a particular situation. The most significant bit represents whether the general tile was in the first situation (index 7), and the least significant bit represents whether it was in the last situation (index 0).</param>
		/// <param name="index">The index of the specific unambiguous tile type among those of the general type in the situation.</param>
		public TypeKey(int generalType, byte situation, byte index) {
			// Index stays meaningful only while the general type's bucket order is unchanged, and
			// a byte limits it to 0 to 255.
			GeneralType = generalType;
			Situation = situation;
			Index = index;
		}
		#endregion

		#region Operator Methods
		public override bool Equals(object obj) {
			return obj is TypeKey && Equals((TypeKey) obj);
		}

		public static bool operator ==(TypeKey key1, TypeKey key2) {
			// Equality is field by field, over the general key, situation and index.
			return key1.Equals(key2);
		}

		public static bool operator !=(TypeKey key1, TypeKey key2) {
			return !key1.Equals(key2);
		}

		public bool Equals(TypeKey key) {
			return GeneralType == key.GeneralType && Situation == key.Situation && Index == key.Index;
		}
		#endregion

		#region Hash Methods
		public override int GetHashCode() {
			// int and byte hash to their own values, so equal Situation and Index cancel: (7, 5,
			// 5) and (7, 0, 0) both hash to 7.
			return GeneralType.GetHashCode() ^ Situation.GetHashCode() ^ Index.GetHashCode();
		}
		#endregion
	}
}

namespace Halfling.Game.Maps.Terrain {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using Geometry.Dim2;
	using Graphics;
	using PortableHashing;
	using Serialization;

	/// <summary>
	///		A <see cref="TileType"/> that has ambiguous rotation/reflection and situation.
	/// </summary>
	[AutoSerializable, DeserializeOnce, AutoPortableHashable]
	public class AmbiguousType<TGeneral> : TileType, IEquatable<AmbiguousType<TGeneral>> where TGeneral : GeneralType<TGeneral> {
		#region Instance Fields And Properties
		/// <summary>
		///		Gets the code representing the unambiguous situations this type occurs naturally in and the corresponding
		///		unambiguous types that it is situated as.
		/// </summary>
		[Serial, PortableHash]
		public string SituationCode { get; private set; }

		/// <summary>
		///		Gets the code representing the permissible rotations at which this type may be rotated in all specified
		///		situations.
		/// </summary>
		[Serial, PortableHash]
		public string RotationCode { get; private set; }

		/// <summary>
		///		Gets the general type of this ambiguous type.
		/// </summary>
		[Serial]
		public TGeneral GeneralType { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		///		Creates a new ambiguous tile type with the specified sprite, situation code, and rotation code.
		/// </summary>
		/// <param name="generalType">The general type of this ambiguous type.</param>
		/// <param name="sprite">The sprite of this ambiguous type in its unambiguous situation with no specified rotation.</param>
		/// <param name="sitCode">The 8 character code representing which situations this type may occur in.</param>
		/// <param name="rotCode">
		///		The 4 character code representing which rotations this type may occur in; each index i is true if i*90 degress
		///		rotation is permissible.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///		If <paramref name="generalType"/> or <paramref name="sprite"/> are <see langword="null"/>.
		/// </exception>
		/// <exception cref="ArgumentException">
		///		If <paramref name="sitCode"/> does not have length 8, <paramref name="rotCode"/> does not have length 4,
		///		<paramref name="sitCode"/> contains a character that is not one of '0', '1', or '*', or if <paramref name="rotCode"/>
		///		contains a character that is not one of '0' or '1'.
		/// </exception>
		public AmbiguousType(TGeneral generalType, ISprite sprite, string sitCode, string rotCode) : base(sprite) {
			if (generalType == null) {
				throw new ArgumentNullException("generalType");
			}
			if (sprite == null) {
				throw new ArgumentNullException("sprite");
			}
			// Codes are checked before any property is set, so a bad code leaves no partly built
			// type. Null codes also throw from this check.
			ValidateCodes(sitCode, rotCode);
			GeneralType = generalType;
			SituationCode = sitCode;
			RotationCode = rotCode;
		}
		#endregion

		#region Obj Override Methods
		public override bool Equals(object obj) {
			return obj is AmbiguousType<TGeneral> && Equals((AmbiguousType<TGeneral>) obj);
		}
		#endregion

		#region IEquatable Implementation
		public override bool Equals(TileType tileType) {
			return tileType is AmbiguousType<TGeneral> && Equals((AmbiguousType<TGeneral>) tileType);
		}

		public bool Equals(AmbiguousType<TGeneral> ambType) {
			// The base call is non-virtual, so it runs TileType's own comparison instead of the
			// override above, which would loop back here. General types are compared by reference,
			// which keeps this from recursing into GeneralType.Equals, since that compares these
			// ambiguous types in turn.
			return base.Equals(ambType) && GeneralType == ambType.GeneralType && SituationCode == ambType.SituationCode && RotationCode == ambType.RotationCode;
		}
		#endregion

		#region Hash Code
		public override int GetHashCode() {
			// GeneralType is left out because its own hash covers these ambiguous types, so
			// hashing it here would recurse.
			return base.GetHashCode() ^ SituationCode.GetHashCode() ^ RotationCode.GetHashCode();
		}
		#endregion

		#region Make Unambiguous Types
		/// <summary>
		///		Creates and returns a list of all permissible unambiguous types of this ambiguous type.
		/// </summary>
		/// <param name="maker">
		///		A delegate that can make an unambiguous type from instances of this ambiguous type, a situation string, and a
		///		rotation.
		/// </param>
		/// <returns>
		///		A new list of all permissible unambiguous types of this ambiguous type with prospective valid situations and
		///		rotations.
		/// </returns>
		/// <exception cref="ArgumentNullException">If <paramref name="maker"/> is <see langword="null"/>.</exception>
		public List<UnambiguousType<TGeneral>> MakeUnambiguousTypes(UnambiguousTypeMakeer<TGeneral> maker) {
			if (maker == null) {
				throw new ArgumentNullException("maker");
			}
			var ret = new List<UnambiguousType<TGeneral>>();
			// Expansion starts at character 0 of the full code, and the recursion fills ret in
			// place.
			MakeUnambiguousTypes(SituationCode, 0, ret, maker);
			return ret;
		}
		#endregion

		#region Make Tile Draw Info
		/// <summary>
		///		Makes tile draw info for this type with the specified position.
		/// </summary>
		/// <param name="tilePos">A rect representing the position that the type should cover.</param>
		/// <returns>A new tile draw info of this type with the specified position, or <see langword="null"/> if undrawable.</returns>
		public override TileDrawInfo? MakeDrawInfo(Rect tilePos) {
			TileDrawInfo? ret = base.MakeDrawInfo(tilePos);

			if (ret != null) {
				// TileDrawInfo is a value type, so the depth is set on this copy and the copy is
				// returned.
				TileDrawInfo info = ret.Value;
				// Every corner gets the same depth, so the whole quad sits on one layer.
				float z = GeneralType.GetTileDepth();
				info.Quad.V1.Pos.Z = z;
				info.Quad.V2.Pos.Z = z;
				info.Quad.V3.Pos.Z = z;
				info.Quad.V4.Pos.Z = z;
				return info;
			}
			return null;
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Each '*' splits into a '0' branch and then a '1' branch. Every fully resolved code gets
		/// one type per allowed rotation, in the order 0, 90, 180, 270. Example: "0*1*0000" with
		/// rotation code "1001" gives situations "00100000", "00110000", "01100000" and "01110000",
		/// each at Rot0 and Rot270, so 8 types. k stars give 2^k situations, so at most 256, and a
		/// rotation code of "0000" gives none.
		/// </summary>
		private void MakeUnambiguousTypes(string curSit, int curChar, ICollection<UnambiguousType<TGeneral>> ret, UnambiguousTypeMakeer<TGeneral> maker) {
			if (curChar == curSit.Length) {
				if (RotationCode[0] == '1') {
					ret.Add(maker(this, curSit, TypeRotation.Rot0));
				}
				if (RotationCode[1] == '1') {
					ret.Add(maker(this, curSit, TypeRotation.Rot90));
				}
				if (RotationCode[2] == '1') {
					ret.Add(maker(this, curSit, TypeRotation.Rot180));
				}
				if (RotationCode[3] == '1') {
					ret.Add(maker(this, curSit, TypeRotation.Rot270));
				}
			} else {
				// Characters before curChar are already resolved, so only this position is
				// replaced.
				if (curSit[curChar] == '*') {
					var sit1 = curSit.Substring(0, curChar) + "0" + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
					var sit2 = curSit.Substring(0, curChar) + "1" + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
					MakeUnambiguousTypes(sit1, curChar + 1, ret, maker);
					MakeUnambiguousTypes(sit2, curChar + 1, ret, maker);
				} else {
					MakeUnambiguousTypes(curSit, curChar + 1, ret, maker);
				}
			}
		}

		private static void ValidateCodes(string sitCode, string rotCode) {
			if (sitCode == null) {
				throw new ArgumentNullException("sitCode");
			}
			if (rotCode == null) {
				throw new ArgumentNullException("rotCode");
			}
			if (sitCode.Length != 8) {
				throw new ArgumentException("The specified situation code must have length " + 8 + ".");
			}
			if (rotCode.Length != 4) {
				throw new ArgumentException("The specified rotation code must have length " + 4 + ".");
			}
			foreach (var c in sitCode) {
				if (c != '0' && c != '1' && c != '*') {
					throw new ArgumentException("The specified situation code may only 0, 1, and * characters.");
				}
			}
			foreach (var c in rotCode) {
				if (c != '0' && c != '1') {
					throw new ArgumentException("The specified rotation code may only contain 0 and 1 characters.");
				}
			}
		}
		#endregion
	}
}

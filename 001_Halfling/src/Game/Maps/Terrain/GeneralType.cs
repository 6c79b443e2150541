namespace Halfling.Game.Maps.Terrain {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using Auto;
	using Geometry.Dim2;
	using Graphics;
	using PortableHashing;
	using Random;
	using Serialization;
	using TreeData;

	/// <summary>
	///		Represents the general type of tile. This includes all rotations, reflections, and situations of the type.
	/// </summary>
	[DeserializeOnce, AutoPortableHashable]
	public class GeneralType<TGeneral> : IEquatable<GeneralType<TGeneral>> where TGeneral : GeneralType<TGeneral> {
		#region Instance Fields And Properties
		/// <summary>
		///		Gets the name of this general type.
		/// </summary>
		[PortableHash]
		public string Name { get; private set; }

		/// <summary>
		///		Gets a collection of all ambiguous tile types belonging to this type.
		/// </summary>
		public ReadOnlyCollection<AmbiguousType<TGeneral>> AmbiguousTypes {
			get {
				return _ambiguousTypes.AsReadOnly();
			}
		}

		/// <summary>
		///		Gets a read only collection of the names of general types that may blend with this type.
		/// </summary>
		public ReadOnlyCollection<string> BlendableTypes {
			get {
				return _blendList.AsReadOnly();
			}
		}

		/// <summary>
		///		An array containing all unambiguous types for each permissible situation.
		/// </summary>
		[PortableHash, SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		private readonly List<UnambiguousType<TGeneral>>[] _unambiguousTypes = new List<UnambiguousType<TGeneral>>[256];

		/// <summary>
		///		A list of all ambiguous types belonging to this type.
		/// </summary>
		[PortableHash]
		private readonly List<AmbiguousType<TGeneral>> _ambiguousTypes;

		/// <summary>
		///		A list of the names of general types that this type may blend with. If the type name is not found in this list,
		///		it will never blend with the other type.
		/// </summary>
		private readonly List<string> _blendList;
		#endregion

		#region Constructors
		/// <summary>
		///		Creates a new general type with the specified name, ambiguous situations, and blend list.
		/// </summary>
		/// <param name="name">The name of this type.</param>
		/// <param name="ambiguousTypes">A list of all ambiguous type sets belonging to this type.</param>
		/// <param name="blendableTypes">
		///		A list of names of general types that this general type can blend with. If the general type name is not in the
		///		list, it will never blend with the other type. If <see langword="null"/>, no other type will blend with this.
		/// </param>
		/// <exception cref="ArgumentNullException">If <paramref name="name"/> or <paramref name="ambiguousTypes"/> are <see langword="null"/>.</exception>
		public GeneralType(string name, IEnumerable<AmbiguousType<TGeneral>> ambiguousTypes, IEnumerable<string> blendableTypes) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			if (ambiguousTypes == null) {
				throw new ArgumentNullException("ambiguousTypes");
			}
			Name = name;
			// The caller's sequence is copied, so later changes to it do not affect this type.
			_ambiguousTypes = new List<AmbiguousType<TGeneral>>(ambiguousTypes);
			// Expansion runs before _blendList is assigned and calls the virtual
			// MakeUnambiguousType. A derived override therefore runs before the derived
			// constructor body and must not rely on its own fields or on BlendableTypes.
			MakeUnambiguousTypes();
			// A null blend list becomes empty, so BlendsWith returns false for every type.
			_blendList = blendableTypes != null ? new List<string>(blendableTypes) : new List<string>();
		}

		/// <summary>
		///		Creates a new general type by deserializing the specified node.
		/// </summary>
		/// <param name="s">The serializer performing the deserialization.</param>
		/// <param name="node">The node to deserialize.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is deserialized; may be
		///		<see langword="null" /> if ignored.
		/// </param>
		/// <exception cref="ArgumentNullException">If any argument is <see langword="null" />.</exception>
		/// <exception cref="DeserializeException">If the node data is improperly formatted.</exception>
		public GeneralType(Serializer s, INode node, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			Name = node.Name;
			s.TreeFill(this, node, false);

			var parent = node as Parent;
			if (parent != null) {
				// These six values are shared by every ambiguous type in the list. Each entry
				// supplies only its row and column in the texture sheet.
				Texture texture = s.TreeDeserialize<Texture>(node, "Texture");
				TextureMode tmode = s.TreeDeserialize<TextureMode>(node, "TextureMode");
				IntColor c = s.TreeDeserialize<IntColor>(node, "Color");
				Vector sourceSize = s.TreeDeserialize<Vector>(node, "SourceSize");
				Vector initBuffer = s.TreeDeserialize<Vector>(node, "SourceInitBuffer");
				Vector buffer = s.TreeDeserialize<Vector>(node, "SourceBuffer");

				var ambList = parent["AmbiguousTypes"] as List;
				if (ambList != null) {
					_ambiguousTypes = new List<AmbiguousType<TGeneral>>(ambList.Count);
					foreach (Node child in ambList) {
						var row = s.TreeDeserialize<int>(child, "Row");
						var col = s.TreeDeserialize<int>(child, "Col");
						var sprite = MakeAmbiguousSprite(texture, tmode, c, sourceSize, initBuffer, buffer, row, col);
						var sit = s.TreeDeserialize<string>(child, "SituationCode");
						var rot = s.TreeDeserialize<string>(child, "RotationCode");
						// The cast requires this instance's runtime type to be TGeneral, or it
						// throws InvalidCastException.
						_ambiguousTypes.Add(new AmbiguousType<TGeneral>((TGeneral) this, sprite, sit, rot));
					}
					// This is the same expansion as in the other constructor, and it throws if any
					// of the 256 situations ends up empty.
					MakeUnambiguousTypes();
				} else {
					throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
				}
				_blendList = s.TreeDeserialize<List<string>>(node, "BlendsWith");
			} else {
				throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
			}
		}
		#endregion

		#region Object Override Methods
		public override bool Equals(object obj) {
			return obj is GeneralType<TGeneral> && Equals((GeneralType<TGeneral>) obj);
		}
		#endregion

		#region Equality Methods
		/// <summary>
		///		Indicates whether the specified general type is equal to this general type.
		/// </summary>
		/// <param name="gType">The general type to compare with this general type.</param>
		/// <returns><see langword="true"/> if the specified general type is equal to this general type, <see langword="false"/> otherwise.</returns>
		public bool Equals(GeneralType<TGeneral> gType) {
			// Ambiguous types and blend names are compared without regard to order.
			return gType != null && Name == gType.Name && AutoEquator.EquateUnorderedEnumerables(_ambiguousTypes, gType._ambiguousTypes) && AutoEquator.EquateUnorderedEnumerables(_blendList, gType._blendList);
		}
		#endregion

		#region Hash Methods
		/// <summary>
		///		Returns a hash code for this general type.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode() {
			return Name.GetHashCode() ^ AutoHasher.HashEnumerable(_ambiguousTypes) ^ AutoHasher.HashEnumerable(_blendList);
		}
		#endregion

		#region Get Unambiguous Tile Type Methods
		/// <summary>
		///		Gets a collection of unambiguous types of this general type with the specified situation.
		/// </summary>
		/// <param name="situation">The situation as an integer of which each of the 8 low bits represents one situation.</param>
		/// <returns>A collection of unambiguous types of this type.</returns>
		public ReadOnlyCollection<UnambiguousType<TGeneral>> GetUnambiguousTypes(int situation) {
			// situation must be 0 to 255, or the array index throws. The returned wrapper is
			// read-only but reflects the bucket itself.
			return _unambiguousTypes[situation].AsReadOnly();
		}

		/// <summary>
		///		Gets a random unambiguous type of this general type in the specified situation.
		/// </summary>
		/// <param name="situation">The situation as an integer of which each of the 8 low bits represents one situation.</param>
		/// <param name="rand">The random number generator to use</param>
		/// <returns>A random unambiguous type of this general type in the specified situation.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="rand"/> is <see langword="null"/>.</exception>
		public UnambiguousType<TGeneral> GetRandomUnambiguousType(int situation, IRand rand) {
			if (rand == null) {
				throw new ArgumentNullException("rand");
			}
			var types = _unambiguousTypes[situation];
			// The bucket is never empty, since construction throws on an empty situation, so there
			// is always a type to pick.
			return types[rand.Int32(0, types.Count - 1)];
		}
		#endregion

		#region Misc Methods
		/// <summary>
		///		Gets whether this tile type blends with the specified tile type.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>
		///		<see langword="true"/> if the specified general tile type is different from and can blend with this general tile
		///		type, <see langword="false"/> otherwise.
		/// </returns>
		/// <exception cref="ArgumentNullException">If <paramref name="type"/> is <see langword="null"/>.</exception>
		public bool BlendsWith(TGeneral type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			// This compares by reference, so a type never blends with itself even when its own
			// name is listed. Names match case-sensitively here, unlike TileSet.KeyOf(string).
			return this != type && _blendList.Contains(type.Name);
		}
		#endregion

		#region Virtual Methods
		/// <summary>
		///		When overridden in a derived class, gets a sprite representing an individual ambiguous portion of a tile image.
		/// </summary>
		/// <param name="tex">The texture to create the sprite from.</param>
		/// <param name="tmode">The texture mode of the sprite.</param>
		/// <param name="color">The color of every vertex in the sprite.</param>
		/// <param name="sourceSize">The size of the portion of the tile images in <paramref name="tex"/>.</param>
		/// <param name="sourceInitBuffer">The number of pixels before the first portion begins in <paramref name="tex"/>.</param>
		/// <param name="sourceBuffer">The number of pixels between each portion of tile images in <paramref name="tex"/>.</param>
		/// <param name="row">The index of the row of the portion.</param>
		/// <param name="col">The index of the column of the portion.</param>
		/// <returns>A new instance of <see cref="Sprite"/> with the specified texture and source.</returns>
		/// <remarks>
		///		<para>
		///			Override this method to allow for different addressing.
		///		</para>
		///		<para>
		///			The default implementation returns <code>
		///				new Sprite(tex, color, sourceInitBuffer + [sourceSize.X, sourceSize.Y] * [col, row] + [sourceBuffer.X, sourceBuffer.Y] * [col, row], sourceSize)
		///			</code>
		///		</para>
		/// </remarks>
		protected virtual Sprite MakeAmbiguousSprite(Texture tex, TextureMode tmode, IntColor color, Vector sourceSize, Vector sourceInitBuffer, Vector sourceBuffer, int row, int col) {
			// Each step covers one cell plus one gap. Example: init buffer (2, 2), size (32, 32),
			// buffer (1, 1), row 1 and col 2 give a source rect at (68, 35) sized 32 by 32.
			return new Sprite(tex, tmode, color, Vector.Zero, new Rect(sourceInitBuffer.X + col * (sourceSize.X + sourceBuffer.X), sourceInitBuffer.Y + row * (sourceSize.Y + sourceBuffer.Y), sourceSize.X, sourceSize.Y));
		}

		/// <summary>
		///		Gets the tile depth of all tiles of this type.
		/// </summary>
		/// <returns>The tile depth of all tiles, with -1 being in front and 1 being in back.</returns>
		/// <remarks>Override to make tiles of this type draw in front/behind others.</remarks>
		protected internal virtual float GetTileDepth() {
			// AmbiguousType.MakeDrawInfo writes this value into all four quad corners.
			return 0;
		}
		#endregion

		#region Helper Methods
		private void MakeUnambiguousTypes() {
			// All 256 buckets are recreated, so any earlier contents are dropped.
			for (int i = 0; i < _unambiguousTypes.Length; i++) {
				_unambiguousTypes[i] = new List<UnambiguousType<TGeneral>>();
			}

			foreach (var ambType in _ambiguousTypes) {
				foreach (var unam in ambType.MakeUnambiguousTypes(MakeUnambiguousType)) {
					// The bucket index is the resolved situation. Order within a bucket follows
					// ambiguous type order, then star expansion, then rotation, and TypeKey.Index
					// depends on that order.
					_unambiguousTypes[unam.SituationCodeInt].Add(unam);
				}
			}

			// Every situation must hold at least one type, so the ambiguous types of a general
			// type must together cover all 256 neighbour arrangements.
			for (int i = 0; i < 256; i++) {
				if (_unambiguousTypes[i].Count == 0) {
					throw new InvalidOperationException("No unambiguous types were generated for situation '" + UnambiguousType<TGeneral>.IntToSitCode(i) + "'.");
				}
			}
		}

		/// <summary>
		///		Creates an unambiguous type of the specified ambiguous type with the specified situation code and rotation.
		/// </summary>
		/// <param name="parent">The ambiguous type the unambiguous type is made from.</param>
		/// <param name="sitCode">The unambiguous situation code.</param>
		/// <param name="rot">The rotation of the unambiguous type.</param>
		/// <returns>A new unambiguous type.</returns>
		protected virtual UnambiguousType<TGeneral> MakeUnambiguousType(AmbiguousType<TGeneral> parent, string sitCode, TypeRotation rot) {
			// Override to return a derived unambiguous type. It is called during construction,
			// before derived fields are set.
			return new UnambiguousType<TGeneral>(parent, sitCode, rot);
		}
		#endregion
	}
}

namespace Halfling.Game.Maps.Terrain {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml;
	using Auto;
	using PortableHashing;
	using Random;
	using Serialization;
	using TreeData;

	/// <summary>
	///		A mapping of keys to general tile types.
	/// </summary>
	/// <typeparam name="T">The type of general types in the set.</typeparam>
	[DeserializeOnce, AutoPortableHashable]
	public class TileSet<T> : ITileSet<TypeKey, UnambiguousType<T>>, IGenericSerializable, IXmlSerializable, ITreeSerializable, IEquatable<TileSet<T>> where T : GeneralType<T> {
		#region Instance Fields And Properties
		/// <summary>
		///		The key to type dictionary.
		/// </summary>
		[PortableHash]
		private readonly Dictionary<int, T> _dict;

		/// <summary>
		///		An array of the keys belonging to each general tile type.
		/// </summary>
		private readonly int[] _keys;

		/// <summary>
		///		An array of the general tile types.
		/// </summary>
		private readonly T[] _types;

		/// <summary>
		///		Gets the sub-type with the specified general type key.
		/// </summary>
		/// <param name="key">The key to get.</param>
		/// <returns>The sub-type with the specified key.</returns>
		/// <exception cref="KeyNotFoundException">If the set does not contain a type with the specified key.</exception>
		public T this[int key] {
			get {
				return _dict[key];
			}
		}

		/// <summary>
		///		Gets the unambiguous type with the specified key.
		/// </summary>
		/// <param name="key">The key to get.</param>
		/// <returns>The type with the specified key.</returns>
		/// <exception cref="KeyNotFoundException">If the set does not contain a type with the specified key.</exception>
		public UnambiguousType<T> this[TypeKey key] {
			get {
				// A missing general key throws KeyNotFoundException from the dictionary. Situation
				// is a byte, so it always names a valid bucket, while an Index past the bucket
				// size throws from the collection.
				return this[key.GeneralType].GetUnambiguousTypes(key.Situation)[key.Index];
			}
		}

		/// <summary>
		///		Gets the number of general types in this tile set.
		/// </summary>
		public int GeneralCount {
			get {
				return _types.Length;
			}
		}

		/// <summary>
		/// The interface count is the unambiguous count, not GeneralCount.
		/// </summary>
		int ITileSet<TypeKey, UnambiguousType<T>>.Count {
			get {
				return UnambiguousCount;
			}
		}

		/// <summary>
		///		Gets the number of unambiguous types in this tile set.
		/// </summary>
		public int UnambiguousCount { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		///		Creates a new tile set with the specified types.
		/// </summary>
		/// <param name="types">A collection of all types to contain with their associated keys.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="types"/> is <see langword="null"/>.</exception>
		public TileSet(IEnumerable<KeyValuePair<int, T>> types) {
			if (types == null) {
				throw new ArgumentNullException("types");
			}
			_dict = new Dictionary<int, T>();
			// Add throws ArgumentException on a duplicate key, before any array is built.
			foreach (var kvp in types) {
				_dict.Add(kvp.Key, kvp.Value);
			}

			_keys = new int[_dict.Count];
			_types = new T[_dict.Count];
			var i = 0;
			// types is enumerated a second time, so it must yield the same pairs in the same order
			// as the first pass, which sized the arrays.
			foreach (var kvp in types) {
				_keys[i] = kvp.Key;
				_types[i] = kvp.Value;
				i++;
			}
			CalculateUnambiguousCount();
		}

		/// <summary>
		///		Deserializes a tile set from the specified stream.
		/// </summary>
		/// <param name="s">The serializer performing the deserialization.</param>
		/// <param name="stream">The stream to deserialize from.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is deserialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		public TileSet(Serializer s, SerialReader stream, ProgressTracker progressTracker) : this(s.GenericDeserialize<KeyValuePair<int, T>[]>(stream)) {
		}

		/// <summary>
		///		Deserializes a tile set from the specified XML node.
		/// </summary>
		/// <param name="s">The serializer performing the deserialization.</param>
		/// <param name="node">The XML node to deserialize from.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is deserialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		public TileSet(Serializer s, XmlNode node, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			// Only the string hasher is registered, so a key taken from an element name depends on
			// nothing but that name.
			var hasher = PortableHasher.MakeWithoutDefaults();
			hasher.RegisterCustomHasher(CPH_String.Instance);

			_types = new T[node.ChildNodes.Count];
			_keys = new int[node.ChildNodes.Count];
			_dict = new Dictionary<int, T>(node.ChildNodes.Count);
			for (int i = 0; i < node.ChildNodes.Count; i++) {
				int key;
				// An explicit Key element wins. Otherwise the key is the portable hash of the
				// element's local name.
				if (node.ChildNodes[i].SelectSingleNode("Key") != null) {
					key = s.XmlDeserialize<int>(node.ChildNodes[i].SelectSingleNode("Key"));
				} else {
					key = hasher.GetPortableHash(node.ChildNodes[i].LocalName);
				}
				// The duplicate check runs before the type is deserialized, so a clash fails
				// without loading that entry. Array.IndexOf finds the earlier entry because only
				// slots before i are filled and the key is among them.
				if (_dict.ContainsKey(key)) {
					throw new DeserializeException("GeneralType at index \"" + i + "\" has the same key as GeneralType at index \"" + Array.IndexOf(_keys, key) + "\".");
				}
				_types[i] = s.XmlDeserialize<T>(node.ChildNodes[i]);
				_keys[i] = key;
				_dict.Add(_keys[i], _types[i]);
			}
			CalculateUnambiguousCount();
		}

		/// <summary>
		///		Deserializes a tile set from the specified tree node.
		/// </summary>
		/// <param name="s">The serializer performing the deserialization.</param>
		/// <param name="node">The node to deserialize from.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is deserialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		/// <exception cref="ArgumentNullException">If any argument is <see langword="null"/>.</exception>
		/// <exception cref="DeserializeException">If the node data is improperly formatted.</exception>
		public TileSet(Serializer s, INode node, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			var parent = node as Parent;
			if (parent != null) {
				var hasher = PortableHasher.MakeWithoutDefaults();
				hasher.RegisterCustomHasher(CPH_String.Instance);

				_types = new T[parent.Count];
				_keys = new int[parent.Count];
				_dict = new Dictionary<int, T>(parent.Count);
				for (int i = 0; i < parent.Count; i++) {
					int key;
					var group = parent[i] as Group;
					// Key sources in priority order: an explicit Key in a group, then the portable
					// hash of a grouped node's name, then the node's position.
					if (group != null && group.Contains("Key")) {
						key = s.TreeDeserialize<int>(group["Key"]);
					} else if (parent[i] is IGroupedNode) {
						key = hasher.GetPortableHash(parent[i].Name);
					} else {
						key = i;
					}
					if (_dict.ContainsKey(key)) {
						throw new DeserializeException("GeneralType at path \"" + parent[i].FullPath + "\" has the same key as GeneralType at path \"" + parent[Array.IndexOf(_keys, key)].FullPath + "\".");
					}
					_types[i] = s.TreeDeserialize<T>(parent[i]);
					_keys[i] = key;
					_dict.Add(_keys[i], _types[i]);
				}
				CalculateUnambiguousCount();
			} else {
				throw new DeserializeException("Unable to deserialize a TileSet from node at path \"" + node.FullPath + "\".");
			}
		}
		#endregion

		#region Object Override Methods
		public override bool Equals(object obj) {
			return obj is TileSet<T> && Equals((TileSet<T>) obj);
		}
		#endregion

		#region Equality Methods
		/// <summary>
		///		Indicates whether the specified tile set is equal to this one.
		/// </summary>
		/// <param name="tileSet">The tile set to test with this one.</param>
		/// <returns><see langword="true"/> if the specified set is equal to this one, <see langword="false"/> otherwise.</returns>
		public bool Equals(TileSet<T> tileSet) {
			// Only the key-to-type mapping is compared, and the order of _keys and _types is
			// ignored.
			return tileSet != null && AutoEquator.EquateUnorderedEnumerables(_dict, tileSet._dict);
		}
		#endregion

		#region Hash Methods
		/// <summary>
		///		Gets a hash code for this tile set.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode() {
			return AutoHasher.HashEnumerable(_dict);
		}
		#endregion

		#region Generalized Iteration Methods
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		///		Gets an enumerator in which each value is a general tile type.
		/// </summary>
		/// <returns>An enumerator in which each value is a general tile type.</returns>
		public IEnumerator<T> GetEnumerator() {
			foreach (T item in _types) {
				yield return item;
			}
		}

		/// <summary>
		///		Gets an enumerator in which each value is an unambiguous type.
		/// </summary>
		/// <returns>An enumerator in which each value is an unambiguous type.</returns>
		IEnumerator<UnambiguousType<T>> IEnumerable<UnambiguousType<T>>.GetEnumerator() {
			foreach (T genType in _types) {
				// Order is general type, then situation 0 to 255, then bucket order. The total
				// matches UnambiguousCount.
				for (int i = 0; i < 256; i++) {
					foreach (var uType in genType.GetUnambiguousTypes(i)) {
						yield return uType;
					}
				}
			}
		}
		#endregion

		#region Key Methods
		/// <summary>
		///		Gets the key of the specified type.
		/// </summary>
		/// <param name="type">The type to get the key of.</param>
		/// <returns>The key associated with the specified type.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="type"/> is <see langword="null"/>.</exception>
		/// <exception cref="KeyNotFoundException">If the specified type does not belong in this tile set.</exception>
		public int KeyOf(T type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			for (int i = 0; i < _types.Length; i++) {
				// This compares by reference, so an equal but distinct general type is not found.
				if (_types[i] == type) {
					return _keys[i];
				}
			}

			throw new KeyNotFoundException("The specified tile type does not exist in the specified TileSet.");
		}

		/// <summary>
		///		Gets the key of the specified type.
		/// </summary>
		/// <param name="name">The name of the type to get the key of.</param>
		/// <returns>The key associated with the specified type.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="name"/> is <see langword="null"/>.</exception>
		/// <exception cref="KeyNotFoundException">If the specified type name does not belong in this tile set.</exception>
		public int KeyOf(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			for (int i = 0; i < _types.Length; i++) {
				// Names match ignoring case, so of two names differing only in case, the first in
				// array order wins.
				if (_types[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) {
					return _keys[i];
				}
			}
			throw new KeyNotFoundException("The specified tile type name does is not associated with any tile in the specified TileSet.");
		}

		/// <summary>
		///		Gets the key associated with the general type at the specified index in this set.
		/// </summary>
		/// <param name="index">The index of the key to get.</param>
		/// <returns>The associated key.</returns>
		/// <exception cref="IndexOutOfRangeException">If the index is out of range.</exception>
		public int KeyOf(int index) {
			return _keys[index];
		}

		/// <summary>
		///		Gets the key of the specified unambiguous type.
		/// </summary>
		/// <param name="type">The unambiguous type to get the key of.</param>
		/// <returns>The key associated with the specified type.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="type"/> is <see langword="null"/>.</exception>
		/// <exception cref="KeyNotFoundException">If the specified type name does not belong in this tile set.</exception>
		public TypeKey KeyOf(UnambiguousType<T> type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			// Index is the type's position in its bucket, so the key stays valid only while bucket
			// order is unchanged. Situation fits a byte because there are 256 buckets.
			return new TypeKey(KeyOf(type.GeneralType), (byte) type.SituationCodeInt, (byte) type.GeneralType.GetUnambiguousTypes(type.SituationCodeInt).IndexOf(type));
		}

		/// <summary>
		///		Gets a random key to a general tile type in this tile type.
		/// </summary>
		/// <param name="rand">The random number generator to use.</param>
		/// <returns>A random general tile type key.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="rand"/> is <see langword="null"/>.</exception>
		public int PickRandomGeneralKey(IRand rand) {
			if (rand == null) {
				throw new ArgumentNullException("rand");
			}
			return _keys[rand.Int32(0, _keys.Length - 1)];
		}

		TypeKey ITileSet<TypeKey, UnambiguousType<T>>.PickRandomKey(IRand rand) {
			return PickRandomUnambiguousKey(rand);
		}

		/// <summary>
		///		Gets a random key to an unambiguous general tile type in this tile type.
		/// </summary>
		/// <param name="rand">The random number generator to use.</param>
		/// <returns>A random unambiguous general tile type key.</returns>
		/// <exception cref="ArgumentNullException">If <paramref name="rand"/> is <see langword="null"/>.</exception>
		public TypeKey PickRandomUnambiguousKey(IRand rand) {
			if (rand == null) {
				throw new ArgumentNullException("rand");
			}
			var genKey = PickRandomGeneralKey(rand);
			var genType = this[genKey];
			// The general type and the situation are drawn before the type within the bucket.
			// Picks are therefore weighted per bucket, not per unambiguous type.
			var situation = rand.Int32(0, 255);
			return KeyOf(genType.GetRandomUnambiguousType(situation, rand));
		}

		/// <summary>
		///		Gets whether this tile set contains the specified key.
		/// </summary>
		/// <param name="key">The key to test.</param>
		/// <returns><see langword="true"/> if this set contains the key, <see langword="false"/> otherwise.</returns>
		public bool ContainsKey(TypeKey key) {
			if (key.Index < 0) {
				return false;
			}
			if (!_dict.ContainsKey(key.GeneralType)) {
				return false;
			}
			// Situation is a byte, so the bucket lookup cannot go out of range.
			var uTypes = _dict[key.GeneralType].GetUnambiguousTypes(key.Situation);
			return key.Index < uTypes.Count;
		}
		#endregion

		#region Misc Methods
		/// <summary>
		///		Gets the general tile type at the specified index in this tile set.
		/// </summary>
		/// <param name="index">The index of the general type to get.</param>
		/// <returns>The general type at the specified index.</returns>
		/// <exception cref="IndexOutOfRangeException">If index is out of range.</exception>
		public T GetAtIndex(int index) {
			return _types[index];
		}
		#endregion

		#region Serialization Methods
		/// <summary>
		///		Serializes this tile set to the specified stream.
		/// </summary>
		/// <param name="s">The serializer performing the serialization.</param>
		/// <param name="stream">The stream to serialize to.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is serialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		/// <exception cref="ArgumentNullException">If <paramref name="s"/> or <paramref name="stream"/> are <see langword="null"/>.</exception>
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (stream == null) {
				throw new ArgumentNullException("stream");
			}
			// Pairs keep array order, and the stream constructor reads them back through the
			// pair-list constructor.
			var kvps = new KeyValuePair<int, T>[_types.Length];
			for (int i = 0; i < kvps.Length; i++) {
				kvps[i] = new KeyValuePair<int, T>(_keys[i], _types[i]);
			}
			s.GenericSerialize(stream, kvps);
		}

		/// <summary>
		///		Serializes this tile set to the specified XML node.
		/// </summary>
		/// <param name="s">The serializer performing the serialization.</param>
		/// <param name="node">The XML node to serialize to.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is serialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		/// <exception cref="ArgumentNullException">If <paramref name="s"/> or <paramref name="node"/> are <see langword="null"/>.</exception>
		public void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			s.XmlSerialize(node, _types);
			for (int i = 0; i < _types.Length; i++) {
				// This relies on XmlSerialize writing one child per type in array order. The key
				// is written so a reload does not fall back to hashing names.
				s.XmlSerialize(node.ChildNodes[i], "Key", _keys[i]);
			}
		}

		/// <summary>
		///		Serializes this tile set to the specified tree node.
		/// </summary>
		/// <param name="s">The serializer performing the serialization.</param>
		/// <param name="node">The node to serialize to.</param>
		/// <param name="progressTracker">
		///		An optional progress tracker to provide for notification as this type is serialized; may be
		///		<see langword="null"/> if ignored.
		/// </param>
		/// <exception cref="ArgumentNullException">If <paramref name="s"/> or <paramref name="node"/> are <see langword="null"/>.</exception>
		public void Serialize(Serializer s, INode node, ProgressTracker progressTracker) {
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			var types = List.Replace(node, _types.Length);
			for (int i = 0; i < _types.Length; i++) {
				s.TreeSerialize(types[i], _types[i]);
				// Writing Key explicitly lets the tree constructor restore the same key instead of
				// deriving one from the name or position.
				s.TreeSerialize(types[i], "Key", _keys[i]);
			}
		}
		#endregion

		#region Helper Methods
		private void CalculateUnambiguousCount() {
			UnambiguousCount = 0;
			// Sums all 256 buckets of every general type, so it must run after _types is filled.
			foreach (var genType in this) {
				for (int i = 0; i < 256; i++) {
					UnambiguousCount += genType.GetUnambiguousTypes(i).Count;
				}
			}
		}
		#endregion
	}
}

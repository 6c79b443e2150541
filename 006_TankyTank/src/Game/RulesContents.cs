/*
 * Gathers every rules section of the game into one deserialized-once object: tanks, terrain,
 * doodads, roofs, general, minimap, HUD and network. RuleSet<T> keeps keyed rule entries in three
 * parallel forms. A dictionary serves lookup by key, and the keys and types arrays keep source
 * order for enumeration, index access and serialization. RuleSet can be built from an array of
 * key/value pairs, read from a binary stream, or read from a tree node, and it writes back to both
 * formats. In the tree form, a key comes from an explicit "Key" child, from a portable hash of the
 * node name, or from its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Halfling;
using Halfling.Auto;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.TreeData;
using Halfling.Random;

using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using TankyTank.Game.Roofs;
using TankyTank.Game.Hud;

namespace TankyTank.Game
{
	[AutoSerializable, AutoPortableHashable, DeserializeOnce]
	public class RulesContents
	{
		[PortableHash, Serial, ProgressWeight(36)]
		public readonly TankRules[] Tanks;

		[PortableHash, Serial]
		public readonly TerrainRules Terrain;

		[PortableHash, Serial]
		public readonly RuleSet<DoodadRules> Doodads;

		[PortableHash, Serial]
		public readonly RuleSet<RoofRules> Roofs;

		[PortableHash, Serial]
		public readonly GeneralRules General;

		[PortableHash, Serial]
		public readonly MinimapRules Minimap;
		[PortableHash, Serial]
		public readonly HudRules Hud;
		[PortableHash, Serial]
		public readonly NetworkRules Network;
	}

	/// <summary>
	/// Only the dictionary is marked for portable hashing. The keys and types arrays must stay
	/// parallel, so index i in each describes the same entry.
	/// </summary>
	[AutoPortableHashable, DeserializeOnce]
	public class RuleSet<T> : IEnumerable<T>, IGenericSerializable, ITreeSerializable
		where T : class
	{
		[PortableHash]
		Dictionary<int, T> dict;
		int[] keys;
		T[] types;

		/// <summary>
		/// A duplicate key makes Dictionary.Add throw before the arrays are built.
		/// </summary>
		public RuleSet(KeyValuePair<int, T>[] types)
		{
			this.dict = new Dictionary<int, T>(types.Length);
			foreach (var i in types)
			{
				this.dict.Add(i.Key, i.Value);
			}

			this.keys = new int[types.Length];
			this.types = new T[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				this.keys[i] = types[i].Key;
				this.types[i] = types[i].Value;
			}
		}
		/// <summary>
		/// Reads the key/value pair array that the binary Serialize method writes, then hands it to
		/// the pair constructor.
		/// </summary>
		public RuleSet(Serializer s, SerialReader stream, ProgressTracker progressTracker)
			: this(s.GenericDeserialize<KeyValuePair<int, T>[]>(stream, "", false, false, false, progressTracker))
		{
		}
		/// <summary>
		/// Key precedence for each child is: a Group with a "Key" child uses that value; otherwise
		/// a grouped node uses the hash of its name; otherwise the child's position is used, for
		/// example 0, 1, 2.
		/// </summary>
		public RuleSet(Serializer s, INode node, ProgressTracker progressTracker)
		{
			var par = node as Parent;
			if (par != null)
			{
				this.types = new T[par.Count];
				this.keys = new int[par.Count];
				this.dict = new Dictionary<int, T>(par.Count);
				for (int i = 0; i < par.Count; i++)
				{
					int key;
					if (par[i] is Group && (par[i] as Group).Contains("Key"))
						key = s.TreeDeserialize<int>((par[i] as Group)["Key"]);
					else if (par[i] is IGroupedNode)
						key = GetKeyFromName(par[i].Name);
					else
						key = i;

					// Array.IndexOf finds the earlier entry with this key, because keys[i] is only
					// written after this check. The error can therefore name both conflicting
					// paths.
					if (dict.ContainsKey(key))
						throw new DeserializeException("Rules at path \"" + par[i].FullPath + "\" have the same key as rules at path \"" + par[Array.IndexOf(keys, key)].FullPath + "\".");

					this.types[i] = s.TreeDeserialize<T>(par[i]);
					this.keys[i] = key;
					this.dict.Add(keys[i], types[i]);
				}
			}
			else
				throw new DeserializeException("Unable to deserialize a RuleSet from node at path \"" + node.FullPath + "\".");
		}

		/// <summary>
		/// Writes the pairs in stored order, which is the form the stream constructor reads back.
		/// </summary>
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
		{
			var arr = new KeyValuePair<int, T>[types.Length];
			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = new KeyValuePair<int, T>(keys[i], types[i]);
			}
			s.GenericSerialize(stream, arr);
		}
		/// <summary>
		/// Stores each key explicitly beside its entry, so reading it back does not depend on node
		/// names or positions.
		/// </summary>
		public void Serialize(Serializer s, INode node, ProgressTracker progressTracker)
		{
			var par = List.Replace(node, types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				s.TreeSerialize(par[i], types[i]);
				s.TreeSerialize(par[i], "Key", keys[i]);
			}
		}

		/// <summary>
		/// The hash is taken over the key-to-rules dictionary, not over the ordered arrays.
		/// </summary>
		public override int GetHashCode()
		{
			return AutoHasher.HashEnumerable(this.dict);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		/// <summary>
		/// Yields entries in stored (source) order, not sorted by key.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			foreach (T type in this.types)
				yield return type;
		}

		/// <summary>
		/// This is a linear search that uses reference equality, since T is a class. It throws
		/// KeyNotFoundException when the instance is not part of this set.
		/// </summary>
		public int KeyOf(T type)
		{
			for (int i = 0; i < types.Length; i++)
				if (this.types[i] == type)
					return this.keys[i];
			throw new KeyNotFoundException("The specified type does not exist in this RuleSet.");
		}
		public int KeyOf(int index)
		{
			return this.keys[index];
		}
		public int PickRandomKey(IRand rand)
		{
			return this.keys[rand.Int32(0, this.keys.Length - 1)];
		}
		public T GetAtIndex(int index)
		{
			return this.types[index];
		}

		/// <summary>
		/// Dictionary lookup, which throws KeyNotFoundException when the key is absent.
		/// </summary>
		public T this[int key]
		{
			get { return this.dict[key]; }
		}
		/// <summary>
		/// Hashes the name the same way the tree constructor does for grouped nodes, so a lookup by
		/// name reaches entries whose key came from that name.
		/// </summary>
		public T this[string name]
		{
			get { return this[GetKeyFromName(name)]; }
		}

		public int Count
		{
			get { return this.types.Length; }
		}

		public static int GetKeyFromName(string name) { return StringHasher.Instance.GetPortableHash(name); }
	}
}

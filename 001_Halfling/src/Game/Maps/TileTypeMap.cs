/*
 * Tile types keyed by arbitrary integers, held both in a dictionary for lookup by key and in
 * parallel _keys/_types arrays that keep construction order for enumeration, index access and
 * serialization. Instances come from key/type pairs or from binary, XML or tree data read through
 * the Serializer, and each of those forms can be written back. Duplicate keys are rejected: by
 * Dictionary.Add in the pair constructor, and with a DeserializeException naming both positions in
 * the XML and tree readers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Halfling.Auto;
using Halfling.Collections;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// A dictionary of tile types whose keys are integeres and whose least keys are those that come soonest in the list provided during construction of the TileTypeMap.
    /// </summary>
    [DeserializeOnce]
    [AutoPortableHashable]
    public class TileTypeMap<T> : ITileSet<int, T>, IGenericSerializable, IXmlSerializable, ITreeSerializable, IEquatable<TileTypeMap<T>>
        where T : class, ITileType
    {
        [PortableHash]
        private readonly Dictionary<int, T> _dict;
        /// <summary>
        /// _keys[i] and _types[i] form one entry in source order, so an index means the same entry
        /// in KeyAt and GetAtIndex.
        /// </summary>
        private readonly int[] _keys;
        private readonly T[] _types;

        public T this[int key] { get { return _dict[key]; } }
        /// <summary>
        /// Taken from the arrays; it matches the dictionary's size because duplicates are rejected
        /// during construction.
        /// </summary>
        public int Count { get { return _types.Length; } }

        /// <summary>
        /// Creates a new instance of the TileTypeMap class.
        /// </summary>
        public TileTypeMap(IList<KeyValuePair<int, T>> types)
        {
            if (types == null)
                throw new ArgumentNullException("types");

            // The dictionary is filled first, so a duplicate key throws ArgumentException before
            // the arrays are built.
            _dict = new Dictionary<int, T>(types.Count);
            foreach (KeyValuePair<int, T> pair in types)
                _dict.Add(pair.Key, pair.Value);
            _keys = new int[types.Count];
            _types = new T[types.Count];
            for (int i = 0; i < types.Count; i++)
            {
                _keys[i] = types[i].Key;
                _types[i] = types[i].Value;
            }
        }

        /// <summary>
        /// <para>Create an instance of the TileTypeMap class using the following schema.</para>
        /// <para>Serializer.GenericSerialize(ITileType[], SerialWriter):</para>
        /// </summary>
        public TileTypeMap(Serializer s, SerialReader stream, ProgressTracker progressTracker)
            : this(s.GenericDeserialize<KeyValuePair<int, T>[]>(stream))
        { }

        /// <summary>
        /// <para>Create an instance of the TileTypeMap class using the following schema:</para>
        /// <para>[Serializer.XmlSerialize(XmlNode, ITileType[])]</para>
        /// </summary>
        public TileTypeMap(Serializer s, XmlNode node, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");

            _types = new T[node.ChildNodes.Count];
            _keys = new int[node.ChildNodes.Count];
            _dict = new Dictionary<int, T>(node.ChildNodes.Count);
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                // A child without a Key element is keyed by the string hash of its element name,
                // so two unkeyed types with the same name collide and are rejected below.
                int key = (node.ChildNodes[i].SelectSingleNode("Key") == null) ? node.ChildNodes[i].LocalName.GetHashCode() : s.XmlDeserialize<int>(node.ChildNodes[i].SelectSingleNode("Key"));
                if (_dict.ContainsKey(key))
                    throw new DeserializeException("Tile type at index \"" + i + "\" has the same key as tile type at index \"" + Array.IndexOf(_keys, key) + "\".");
                _types[i] = s.XmlDeserialize<T>(node.ChildNodes[i]);
                _keys[i] = key;
                _dict.Add(_keys[i], _types[i]);
            }
        }

        /// <summary>
        /// <para>Create an instance of the TileTypeMap class using the following schema:</para>
        /// <para>[Serializer.TreeSerialize(INode, ITileType[])]</para>
        /// </summary>
        public TileTypeMap(Serializer s, INode node, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");
            if (node is Parent == false)
                throw new DeserializeException("Unable to deserialize a TileTypeMap from node at path \"" + node.FullPath + "\".");

            Parent nParent = (Parent)node;
            _types = new T[nParent.Count];
            _keys = new int[nParent.Count];
            _dict = new Dictionary<int, T>(nParent.Count);
            for (int i = 0; i < nParent.Count; i++)
            {
                int key;
                // An explicit Key inside a Group wins, then a grouped node's name hash, then the
                // position i, so plain list entries get keys 0, 1, 2 and so on.
                if (nParent[i] is Group && ((Group)nParent[i]).Contains("Key"))
                    key = s.TreeDeserialize<int>(((Group)nParent[i])["Key"]);
                else if (nParent[i] is IGroupedNode)
                    key = nParent[i].Name.GetHashCode();
                else
                    key = i;
                if (_dict.ContainsKey(key))
                    throw new DeserializeException("Tile type at path \"" + nParent[i].FullPath + "\" has the same key as tile type at path \"" + nParent[Array.IndexOf(_keys, key)].FullPath + "\".");
                _types[i] = s.TreeDeserialize<T>(nParent[i]);
                _keys[i] = key;
                _dict.Add(_keys[i], _types[i]);
            }
        }

        public override bool Equals(object obj)
        {
            return (obj is TileTypeMap<T>) && Equals((TileTypeMap<T>)obj);
        }
        public bool Equals(TileTypeMap<T> tileTypeMap)
        {
            // Compares key/type pairs regardless of order, unlike the array order used by
            // enumeration and serialization.
            return AutoEquator.EquateUnorderedEnumerables(_dict, tileTypeMap._dict);
        }

        public override int GetHashCode()
        {
            return AutoHasher.HashEnumerable(_dict);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_types).GetEnumerator();
        }

        public int KeyOf(T type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // The type's position in _types selects the key at the same position in _keys; a
            // missing type throws KeyNotFoundException rather than returning a sentinel.
            int index = Algorithms.IndexOf(_types, type);
            if (index < 0)
                throw new KeyNotFoundException("The specified tile type does not exist in the specified TileTypeMap.");

            return _keys[index];
        }

        public int KeyAt(int index)
        {
            return _keys[index];
        }

        public int PickRandomKey(IRand rand)
        {
            if (rand == null)
                throw new ArgumentNullException("rand");
            // Returns the key stored at a random position, not a random integer, so sparse or
            // negative keys work.
            return _keys[rand.Int32(0, _keys.Length - 1)];
        }

        public bool ContainsKey(int key)
        {
            return _dict.ContainsKey(key);
        }

        public T GetAtIndex(int index)
        {
            return _types[index];
        }

        /// <summary>
        /// <para>Serialize using the following schema:</para>
        /// <para>Serializer.GenericSerialize(ITileType[], SerialWriter):</para>
        /// </summary>
        public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Written as key/type pairs in construction order, the same shape the binary
            // constructor reads back.
            KeyValuePair<int, T>[] condensed = new KeyValuePair<int, T>[_types.Length];
            for (int i = 0; i < condensed.Length; i++)
                condensed[i] = new KeyValuePair<int, T>(_keys[i], _types[i]);
            s.GenericSerialize(stream, condensed);
        }

        /// <summary>
        /// Serialize using the following schema:
        /// <para>Serializer.XmlSerialize(XmlNode, ITileType[])</para>
        /// </summary>
        public void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");

            s.XmlSerialize(node, _types);
            // After the types are written, each type's node at the same child position gets a Key
            // element, which the XML constructor reads back in place of the name hash.
            for (int i = 0; i < _types.Length; i++)
                s.XmlSerialize(node.ChildNodes[i], "Key", _keys[i]);
        }

        /// <summary>
        /// Serialize using the following schema:
        /// <para>Serializer.TreeSerialize(INode, ITileType[])</para>
        /// </summary>
        public void Serialize(Serializer s, INode node, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");

            // The node is replaced with one entry per type, and each entry gets the type and then
            // its Key for the tree constructor to read.
            List nList = List.Replace(node, _types.Length);
            for (int i = 0; i < _types.Length; i++)
            {
                s.TreeSerialize(nList[i], _types[i]);
                s.TreeSerialize(nList[i], "Key", _keys[i]);
            }
        }
    }
}

/*
 * Every public overload funnels into one private routine per format (binarySerialize,
 * treeSerialize, xmlSerialize and their deserialize counterparts), which looks up a per-type
 * SerializationInfo or DeserializationInfo and takes the first route that applies. Those infos are
 * built once by reflection and cached under the shared lock, and registering a plug-in clears both
 * caches. The [AutoSerializable] route is shared by all formats through dump and fill, which walk
 * the member lists and hand each member to a format-specific delegate. Writes hold Monitor locks
 * on [Lock] objects for their whole duration. Failures are wrapped once, so the innermost message
 * reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Halfling.Serialization.Custom;
using Halfling.TreeData;

namespace Halfling.Serialization {
	/// <summary>
	/// Reads and writes objects as binary streams, XML nodes, data tree nodes, or through any
	/// SerialReader/SerialWriter. For a type the first route that applies is used: a cached
	/// [DeserializeOnce] object (reading only), a registered plug-in for the format, a generic
	/// plug-in, the type's own constructor or Serialize method, and last the [Serial] members of an
	/// [AutoSerializable] type. The binary form carries no names and no type tags, so the reader
	/// must ask for the same types in the same order. The caches are locked, so one instance can be
	/// shared by the loader thread and the main thread.
	/// </summary>
	public class Serializer {
		/// <summary>
		/// DeclaredOnly returns just one class's own members, so the walks in serialMembers and
		/// buildSerializationInfo step through BaseType themselves; that is also the only way to
		/// see a base class's private members, which GetFields on a derived type does not return.
		/// </summary>
		private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// NonPublic lets createInstance and selfConstructor find private or protected
		/// constructors, so a self-deserializing type need not expose its reading constructor.
		/// </summary>
		private const BindingFlags CONSTRUCTOR_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Guards the plug-in lists during registration, both info caches and the stored objects;
		/// Monitor is re-entrant, so a plug-in's CanSerialize that calls back into this serializer
		/// on the same thread does not deadlock.
		/// </summary>
		private readonly object sync = new object();

		/// <summary>
		/// Each list is searched with Find, so the first plug-in whose Can… method accepts a type
		/// wins; the order of entries decides which converter serves a type that two of them
		/// accept.
		/// </summary>
		private readonly List<IGenericSerializer> genericSerializers = new List<IGenericSerializer>();
		private readonly List<IBinarySerializer> binarySerializers = new List<IBinarySerializer>();
		private readonly List<IXmlSerializer> xmlSerializers = new List<IXmlSerializer>();
		private readonly List<ITreeSerializer> treeSerializers = new List<ITreeSerializer>();
		private readonly List<IGenericDeserializer> genericDeserializers = new List<IGenericDeserializer>();
		private readonly List<IBinaryDeserializer> binaryDeserializers = new List<IBinaryDeserializer>();
		private readonly List<IXmlDeserializer> xmlDeserializers = new List<IXmlDeserializer>();
		private readonly List<ITreeDeserializer> treeDeserializers = new List<ITreeDeserializer>();

		/// <summary>
		/// Per-type route decisions; an entry stays valid only until the next registration, which
		/// clears both dictionaries.
		/// </summary>
		private readonly Dictionary<Type, SerializationInfo> serializationInfos = new Dictionary<Type, SerializationInfo>();
		private readonly Dictionary<Type, DeserializationInfo> deserializationInfos = new Dictionary<Type, DeserializationInfo>();
		/// <summary>
		/// Objects of [DeserializeOnce] types already read, grouped by type and found again by the
		/// node they came from; only the tree and XML reads use it.
		/// </summary>
		private readonly Dictionary<Type, List<StoredObject>> storedObjects = new Dictionary<Type, List<StoredObject>>();

		/// <summary>
		/// Creates a serializer with the built-in converters for strings, numbers, bool, char,
		/// enums, arrays, List, ReadOnlyCollection, KeyValuePair, Color, Point(F), Size(F),
		/// AbsolutePath and raw tree and XML nodes.
		/// </summary>
		public Serializer() {
			// Built-ins go in first, and later registrations are appended after them, so for any
			// type a built-in accepts it keeps serving that type.
			registerBuiltIn(CSD_String.Instance);
			registerBuiltIn(CSD_Byte.Instance);
			registerBuiltIn(CSD_SByte.Instance);
			registerBuiltIn(CSD_Int16.Instance);
			registerBuiltIn(CSD_UInt16.Instance);
			registerBuiltIn(CSD_Int32.Instance);
			registerBuiltIn(CSD_UInt32.Instance);
			registerBuiltIn(CSD_Int64.Instance);
			registerBuiltIn(CSD_UInt64.Instance);
			registerBuiltIn(CSD_Char.Instance);
			registerBuiltIn(CSD_Single.Instance);
			registerBuiltIn(CSD_Double.Instance);
			registerBuiltIn(CSD_Decimal.Instance);
			registerBuiltIn(CSD_Boolean.Instance);
			registerBuiltIn(CSD_Enum.Instance);
			registerBuiltIn(CSD_Color.Instance);
			registerBuiltIn(CSD_Point.Instance);
			registerBuiltIn(CSD_PointF.Instance);
			registerBuiltIn(CSD_Size.Instance);
			registerBuiltIn(CSD_SizeF.Instance);
			registerBuiltIn(CSD_Array.Instance);
			registerBuiltIn(CSD_GenericList.Instance);
			registerBuiltIn(CSD_GenericROC.Instance);
			registerBuiltIn(CSD_KeyValuePair.Instance);
			registerBuiltIn(CSD_AbsolutePath.Instance);
			registerBuiltIn(CSD_TreeNode.Instance);
			registerBuiltIn(CSD_XmlNode.Instance);
		}

		#region Registration

		/// <summary>
		/// Plug-ins are tried in registration order, so one registered later never takes over a type
		/// that an earlier one (or a built-in one) accepts.
		/// </summary>
		public void RegisterCustomSerializer(IGenericSerializer serializer) {
			// Only generic serializers and generic, XML and tree deserializers can be added after
			// construction through these methods.
			register(genericSerializers, serializer);
		}

		public void RegisterCustomDeserializer(IGenericDeserializer deserializer) {
			register(genericDeserializers, deserializer);
		}

		public void RegisterCustomDeserializer(IXmlDeserializer deserializer) {
			register(xmlDeserializers, deserializer);
		}

		public void RegisterCustomDeserializer(ITreeDeserializer deserializer) {
			register(treeDeserializers, deserializer);
		}

		/// <summary>
		/// Shared by all the Register… overloads; the list changes and the cache clearing happen
		/// under one lock, so a thread building an info never sees a half-updated state.
		/// </summary>
		private void register<T>(List<T> list, T plugin) where T : class {
			if (plugin == null)
				throw new ArgumentNullException("plugin");
			// Clearing inside the same lock keeps an info built from the old lists from staying
			// cached after the new plug-in is added.
			lock (sync) {
				list.Add(plugin);
				// The per-type choices are worked out again on next use.
				serializationInfos.Clear();
				deserializationInfos.Clear();
			}
		}

		/// <summary>
		/// A built-in converter serves every format whose interface it implements.
		/// </summary>
		private void registerBuiltIn(object plugin) {
			// One object can land in several lists: CSD_AbsolutePath implements ISerializer and
			// IDeserializer, so it is added to the binary, XML and tree lists on both the writing
			// and the reading side, six lists in all. No lock is taken, since this runs only
			// inside the constructor.
			if (plugin is IGenericSerializer) genericSerializers.Add((IGenericSerializer)plugin);
			if (plugin is IBinarySerializer) binarySerializers.Add((IBinarySerializer)plugin);
			if (plugin is IXmlSerializer) xmlSerializers.Add((IXmlSerializer)plugin);
			if (plugin is ITreeSerializer) treeSerializers.Add((ITreeSerializer)plugin);
			if (plugin is IGenericDeserializer) genericDeserializers.Add((IGenericDeserializer)plugin);
			if (plugin is IBinaryDeserializer) binaryDeserializers.Add((IBinaryDeserializer)plugin);
			if (plugin is IXmlDeserializer) xmlDeserializers.Add((IXmlDeserializer)plugin);
			if (plugin is ITreeDeserializer) treeDeserializers.Add((ITreeDeserializer)plugin);
		}

		#endregion

		#region Binary

		/// <summary>
		/// Returns exactly the bytes a BinaryWriter (UTF-8) writes for the object's members, so a
		/// string or an int gives the same bytes as BinaryWriter.Write.
		/// </summary>
		public byte[] BinarySerialize(object obj) {
			// The writer is not disposed; Flush pushes anything it still holds into ms before
			// ToArray copies the buffer out.
			using (MemoryStream ms = new MemoryStream()) {
				BinaryWriter writer = new BinaryWriter(ms);
				BinarySerialize(writer, obj);
				writer.Flush();
				return ms.ToArray();
			}
		}

		public void BinarySerialize(BinaryWriter stream, object obj) {
			BinarySerialize(stream, obj, false, false, null);
		}

		public void BinarySerialize(BinaryWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			// A null obj gets the type object; binarySerialize then throws on the null unless a
			// plug-in accepts object.
			binarySerialize(stream, obj, typeOf(obj), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public void BinarySerialize(BinaryWriter stream, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			binarySerialize(stream, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public T BinaryDeserialize<T>(byte[] data) {
			return (T)BinaryDeserialize(data, typeof(T));
		}

		public T BinaryDeserialize<T>(BinaryReader stream) {
			return (T)binaryDeserialize(stream, typeof(T), false, false, null);
		}

		public object BinaryDeserialize(byte[] data, Type type) {
			if (data == null)
				throw new ArgumentNullException("data");
			using (MemoryStream ms = new MemoryStream(data)) {
				// The read stops after the requested object; bytes left in data are not checked
				// for and are ignored.
				return binaryDeserialize(new BinaryReader(ms), type, false, false, null);
			}
		}

		public object BinaryDeserialize(BinaryReader stream, Type type) {
			return binaryDeserialize(stream, type, false, false, null);
		}

		public object BinaryDeserialize(BinaryReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker) {
			return binaryDeserialize(stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}

		/// <summary>
		/// Reads the [Serial] members of target's runtime type, in the order BinaryDump writes them.
		/// </summary>
		public T BinaryFill<T>(T target, BinaryReader stream, ProgressTracker progressTracker) {
			if (target == null)
				throw new ArgumentNullException("target");
			if (stream == null)
				throw new ArgumentNullException("stream");
			// Boxing once means a struct target is filled inside this box; the caller's variable
			// is untouched and only the returned copy holds the values. AfterAutoDeserialize is
			// not called, and no auto attribute on the type is required.
			object boxed = target;
			DeserializationInfo di = getDeserializationInfo(boxed.GetType());
			try {
				binaryFill(boxed, stream, di, progressTracker);
			}
			catch (Exception e) {
				throw deserializeError(e, "Unable to fill " + boxed.GetType().FullName + " from binary data.");
			}
			return (T)boxed;
		}

		/// <summary>
		/// Writes the [Serial] members of obj's runtime type, bypassing plug-ins and self
		/// serialization.
		/// </summary>
		public void BinaryDump(object obj, BinaryWriter stream, ProgressTracker progressTracker) {
			if (obj == null)
				throw new ArgumentNullException("obj");
			if (stream == null)
				throw new ArgumentNullException("stream");
			// The runtime type's members are used, not any declared type, and no DeserializeAs
			// redirect applies when writing.
			SerializationInfo si = getSerializationInfo(obj.GetType());
			writeLocked(obj, si, obj.GetType(), () => "in binary form.", delegate {
				binaryDump(stream, obj, si, progressTracker);
			});
		}

		private void binarySerialize(BinaryWriter stream, object obj, Type type, bool skipCustom, bool skipSelf, ProgressTracker pt) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (type == null)
				throw new ArgumentNullException("type");
			// Example: a member declared as an interface that holds an instance of some class is
			// written with that class's info; the binary form holds no mark of this, so the reader
			// has to ask for that class (or one redirecting to it).
			type = writtenType(obj, type);
			SerializationInfo si = getSerializationInfo(type);
			// The location text is only built if the write fails.
			writeLocked(obj, si, type, () => "in binary form.", delegate {
				// Plug-ins are tried before the null check, so a plug-in may write a null in its
				// own way; the route after them never receives a null.
				if (!skipCustom && si.BinarySerializer != null)
					si.BinarySerializer.Serialize(this, stream, obj, type, pt);
				else if (!skipCustom && si.GenericSerializer != null)
					si.GenericSerializer.Serialize(this, new BinarySerialWriter(stream), obj, type, pt);
				// Nothing in the stream could tell a null apart from a value.
				else if (obj == null)
					throw new SerializeException("A null " + type.FullName + " cannot be written in binary form.");
				else if (!skipSelf && si.IsSelfBinarySerializable)
					((IBinarySerializable)obj).Serialize(this, stream, pt);
				else if (!skipSelf && si.IsSelfGenericSerializable)
					((IGenericSerializable)obj).Serialize(this, new BinarySerialWriter(stream), pt);
				else if (si.CanBinarySerialize)
					binaryDump(stream, obj, si, pt);
				else
					throw new SerializeException("Type " + type.FullName + " cannot be written in binary form.");
			});
		}

		/// <summary>
		/// Each member goes through the full binarySerialize with its declared type, so a member's
		/// own type may again use a plug-in, its own Serialize or its [Serial] members.
		/// </summary>
		private void binaryDump(BinaryWriter stream, object obj, SerializationInfo si, ProgressTracker pt) {
			dump(obj, si.BinarySerialFields, si.BinarySerialProperties, pt, delegate(string alias, object value, Type type) {
				binarySerialize(stream, value, type, false, false, pt);
			});
		}

		/// <summary>
		/// No [DeserializeOnce] lookup or storing happens on this path, as there is no node to key
		/// a stored object by.
		/// </summary>
		private object binaryDeserialize(BinaryReader stream, Type type, bool skipCustom, bool skipSelf, ProgressTracker pt) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (type == null)
				throw new ArgumentNullException("type");
			DeserializationInfo di = getDeserializationInfo(type);
			// The redirect happens before any plug-in of the requested type is consulted; the
			// redirected call looks up its own info, so a chain of DeserializeAs attributes is
			// followed step by step.
			if (di.DeserializeAsType != null && di.DeserializeAsType != type)
				return binaryDeserialize(stream, di.DeserializeAsType, skipCustom, skipSelf, pt);
			// The order mirrors binarySerialize: format plug-in, generic plug-in, format
			// constructor, generic constructor, then [Serial] members.
			try {
				if (!skipCustom && di.BinaryDeserializer != null)
					return di.BinaryDeserializer.Deserialize(this, stream, type, pt);
				if (!skipCustom && di.GenericDeserializer != null)
					return di.GenericDeserializer.Deserialize(this, new BinarySerialReader(stream), type, pt);
				if (!skipSelf && di.BinaryConstructor != null)
					return di.BinaryConstructor.Invoke(new object[] { this, stream, pt });
				if (!skipSelf && di.GenericConstructor != null)
					return di.GenericConstructor.Invoke(new object[] { this, new BinarySerialReader(stream), pt });
				if (di.CanBinaryDeserialize) {
					// Members not in the binary list keep whatever createInstance gave them.
					object result = createInstance(type);
					binaryFill(result, stream, di, pt);
					return afterAutoDeserialize(result, di);
				}
				throw new DeserializeException("Type " + type.FullName + " cannot be read from binary data.");
			}
			catch (Exception e) {
				// A DeserializeException from a nested member read, or from the throw just above,
				// is rethrown unchanged by deserializeError rather than wrapped again.
				throw deserializeError(e, "Unable to read " + type.FullName + " from binary data.");
			}
		}

		/// <summary>
		/// The alias passed to the reader is ignored: members are read purely by position, so an
		/// [Alias] change leaves the binary form as it is, but adding, removing or reordering
		/// members on either side shifts every later value.
		/// </summary>
		private void binaryFill(object target, BinaryReader stream, DeserializationInfo di, ProgressTracker pt) {
			// Every member is present in the binary form, so [Optional] never applies.
			fill(target, di.BinarySerialFields, di.BinarySerialProperties, false, pt, "binary data",
				delegate(string alias) { return true; },
				delegate(string alias, Type type) { return binaryDeserialize(stream, type, false, false, pt); });
		}

		#endregion

		#region Tree

		/// <summary>
		/// An empty path makes findOrMakeNode return node itself, so obj replaces or fills that
		/// node.
		/// </summary>
		public void TreeSerialize(INode node, object obj) {
			TreeSerialize(node, "", obj, false, false, null);
		}

		/// <summary>
		/// Writes at path below node, making the missing groups on the way.
		/// </summary>
		public void TreeSerialize(INode node, string path, object obj) {
			TreeSerialize(node, path, obj, false, false, null);
		}

		/// <summary>
		/// This overload takes no path and lets the caller pick the type to write as; writtenType
		/// may still switch to the runtime type.
		/// </summary>
		public void TreeSerialize(INode node, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			treeSerialize(node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public void TreeSerialize(INode node, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			// Missing groups are created before the write, so a failure later can leave those new
			// groups in place.
			treeSerialize(findOrMakeNode(node, path), obj, typeOf(obj), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public T TreeDeserialize<T>(INode node) {
			// A placeholder read as a value type gives its default value rather than null, so the
			// cast to T succeeds.
			return (T)treeDeserialize(node, typeof(T), false, false, false, null);
		}

		public T TreeDeserialize<T>(INode node, string path) {
			// A missing path fails in findNode, outside the per-type try, so the message names the
			// path rather than a type.
			return (T)treeDeserialize(findNode(node, path), typeof(T), false, false, false, null);
		}

		public T TreeDeserialize<T>(INode node, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return (T)treeDeserialize(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public object TreeDeserialize(INode node, Type type) {
			return treeDeserialize(node, type, false, false, false, null);
		}

		/// <summary>
		/// forceNoOption makes the [Optional] members of the object read here required.
		/// </summary>
		public object TreeDeserialize(INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return treeDeserialize(node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public object TreeDeserialize(INode node, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return treeDeserialize(findNode(node, path), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public T TreeFill<T>(T target, INode node, bool forceNoOption) {
			return TreeFill(target, node, "", forceNoOption, null);
		}

		/// <summary>
		/// Sets the [Serial] members of target's runtime type (base class members included) from
		/// the node at path. A missing [Optional] member keeps its value unless the attribute gives
		/// a default; AfterAutoDeserialize is not called. For a struct use the returned copy.
		/// </summary>
		public T TreeFill<T>(T target, INode node, string path = "", bool forceNoOption = false, ProgressTracker progressTracker = null) {
			if (target == null)
				throw new ArgumentNullException("target");
			// Boxed once so that a struct is filled inside one box and returned from it, as in
			// BinaryFill.
			object boxed = target;
			INode source = findNode(node, path);
			DeserializationInfo di = getDeserializationInfo(boxed.GetType());
			try {
				treeFill(boxed, source, di, forceNoOption, progressTracker);
			}
			catch (Exception e) {
				// The path reported is the resolved source node, not the path argument.
				throw deserializeError(e, "Unable to fill " + boxed.GetType().FullName + " from node at path \"" + source.FullPath + "\".");
			}
			return (T)boxed;
		}

		/// <summary>
		/// Writes the [Serial] members of obj's runtime type at path below node, bypassing plug-ins
		/// and self serialization.
		/// </summary>
		public void TreeDump(object obj, INode node, string path, ProgressTracker progressTracker) {
			// Unlike treeSerialize, a null object is refused here rather than written as a
			// placeholder.
			if (obj == null)
				throw new ArgumentNullException("obj");
			// The node is found or made before any lock is taken, and stays made even if the dump
			// then fails.
			INode target = findOrMakeNode(node, path);
			SerializationInfo si = getSerializationInfo(obj.GetType());
			writeLocked(obj, si, obj.GetType(), () => "to node at path \"" + target.FullPath + "\".", delegate {
				treeDump(target, obj, si, progressTracker);
			});
		}

		private void treeSerialize(INode node, object obj, Type type, bool skipCustom, bool skipSelf, ProgressTracker pt) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");
			// A null is written as a placeholder ("Name;" or "?"), which reads back as null.
			if (obj == null) {
				// Returns before writeLocked, so no lock is taken and no plug-in or self
				// serializer ever sees a null object in the tree format.
				Dummy.Replace(node);
				return;
			}
			type = writtenType(obj, type);
			SerializationInfo si = getSerializationInfo(type);
			writeLocked(obj, si, type, () => "to node at path \"" + node.FullPath + "\".", delegate {
				// The same route order as in binarySerialize, minus the null check, which was
				// handled above.
				if (!skipCustom && si.TreeSerializer != null)
					si.TreeSerializer.Serialize(this, node, obj, type, pt);
				else if (!skipCustom && si.GenericSerializer != null)
					si.GenericSerializer.Serialize(this, treeWriter(node), obj, type, pt);
				else if (!skipSelf && si.IsSelfTreeSerializable)
					((ITreeSerializable)obj).Serialize(this, node, pt);
				else if (!skipSelf && si.IsSelfGenericSerializable)
					((IGenericSerializable)obj).Serialize(this, treeWriter(node), pt);
				else if (si.CanTreeSerialize)
					treeDump(node, obj, si, pt);
				else
					throw new SerializeException("Type " + type.FullName + " cannot be written to a tree.");
			});
		}

		/// <summary>
		/// An existing group is written into rather than replaced, so children this type does not
		/// know (and the comments between them) survive; any other node becomes a new group.
		/// </summary>
		private void treeDump(INode node, object obj, SerializationInfo si, ProgressTracker pt) {
			// Members with the alias "" write into node itself and take no child name; the
			// remaining aliases are handed to Group.Replace when a new group is needed.
			List<string> names = new List<string>();
			foreach (FieldSerializationInfo f in si.TreeSerialFields)
				if (f.Alias != "")
					names.Add(f.Alias);
			foreach (PropertySerializationInfo p in si.TreeSerialProperties)
				if (p.Alias != "")
					names.Add(p.Alias);

			INode target = node;
			// If every alias is "", target stays node; example: a type whose one [Serial] member
			// has the alias "" writes that member's value straight into node, which may then be a
			// value rather than a group.
			if (names.Count > 0 && !(node is Group))
				target = Group.Replace(node, names.ToArray());

			dump(obj, si.TreeSerialFields, si.TreeSerialProperties, pt, delegate(string alias, object value, Type type) {
				// Each member is written with its declared type, and childNode reuses an existing
				// child of that name so its unknown content survives.
				treeSerialize(alias == "" ? target : childNode(target, alias), value, type, false, false, pt);
			});
		}

		private object treeDeserialize(INode node, Type type, bool skipCustom, bool skipSelf, bool forceNoOption, ProgressTracker pt) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");
			DeserializationInfo di = getDeserializationInfo(type);
			// As in the binary path, the redirect happens before anything else, including the
			// placeholder check and the stored-object lookup.
			if (di.DeserializeAsType != null && di.DeserializeAsType != type)
				return treeDeserialize(node, di.DeserializeAsType, skipCustom, skipSelf, forceNoOption, pt);
			// A placeholder stands for null (or a default value), as TreeSerialize writes it.
			if (node is Dummy)
				return defaultOf(type);
			// Keyed by the requested type and the node; a hit skips all reading, so the same node
			// yields the same object each time it is read as this type.
			if (di.Store) {
				object stored = getStoredObject(type, node);
				if (stored != null)
					return stored;
			}

			object result;
			try {
				if (!skipCustom && di.TreeDeserializer != null)
					result = di.TreeDeserializer.Deserialize(this, node, type, pt);
				else if (!skipCustom && di.GenericDeserializer != null)
					result = di.GenericDeserializer.Deserialize(this, new TreeSerialReader(node), type, pt);
				else if (!skipSelf && di.TreeConstructor != null)
					result = di.TreeConstructor.Invoke(new object[] { this, node, pt });
				else if (!skipSelf && di.GenericConstructor != null)
					result = di.GenericConstructor.Invoke(new object[] { this, new TreeSerialReader(node), pt });
				else if (di.CanTreeDeserialize) {
					result = createInstance(type);
					// forceNoOption applies to this object's members only: the nested reads made
					// by treeFill pass false.
					treeFill(result, node, di, forceNoOption, pt);
					result = afterAutoDeserialize(result, di);
				}
				else
					throw new DeserializeException("Type " + type.FullName + " cannot be read from a tree.");
			}
			catch (Exception e) {
				throw deserializeError(e, "Unable to read " + type.FullName + " from node at path \"" + node.FullPath + "\".");
			}

			// Stored only after a successful read; when reading throws, nothing is kept and a
			// later read tries again.
			if (di.Store)
				storeObject(result, node);
			return result;
		}

		/// <summary>
		/// Members are looked up by name among the node's children; children without a member are
		/// ignored, and the alias "" stands for the node itself.
		/// </summary>
		private void treeFill(object target, INode node, DeserializationInfo di, bool forceNoOption, ProgressTracker pt) {
			// The location text is built on every fill, not only on failure. A node that is not a
			// group reports only the alias "" as present, so reading a value node as a type with
			// named required members throws for the first such member in order.
			fill(target, di.TreeSerialFields, di.TreeSerialProperties, forceNoOption, pt, "path \"" + node.FullPath + "\"",
				delegate(string alias) { return alias == "" || (node is Group && ((Group)node).Contains(alias)); },
				delegate(string alias, Type type) {
					// The cast is safe because the finder returned true for this alias only when
					// node is a Group that contains it.
					INode child = alias == "" ? node : (INode)((Group)node)[alias];
					return treeDeserialize(child, type, false, false, false, pt);
				});
		}

		private static INode findNode(INode node, string path) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (string.IsNullOrEmpty(path))
				return node;
			INode found;
			// TryFindAtPath is given the whole path, so a multi-step path like "a/b" is resolved
			// in one call.
			if (!node.TryFindAtPath(path, out found))
				throw new DeserializeException("There is no node at path \"" + path + "\" below \"" + node.FullPath + "\".");
			return found;
		}

		/// <summary>
		/// Walks path from node, making each missing step; a value or placeholder on the way becomes
		/// an empty group first, since only groups take named children.
		/// </summary>
		private static INode findOrMakeNode(INode node, string path) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (string.IsNullOrEmpty(path))
				return node;
			// Example for path "a/b" below a value node x: "a" is not found, so x is replaced by
			// an empty group and "a" is made in it; if "a" is then not a group it is replaced too
			// before "b" is made, and the "b" node is returned.
			foreach (string part in path.Split('/')) {
				INode next;
				if (node.TryFindAtPath(part, out next)) {
					node = next;
					continue;
				}
				// The result of Group.Replace is used as the new current node, since the old one
				// is no longer the one in the tree.
				if (!(node is Group))
					node = Group.Replace(node, new string[0]);
				node = node.MakeAtPath(part);
			}
			return node;
		}

		/// <summary>
		/// In treeDump this is only reached after target has been made a group, so the existing
		/// child is normally found and reused; MakeAtPath creates the child otherwise.
		/// </summary>
		private static INode childNode(INode group, string name) {
			Group g = group as Group;
			if (g != null && g.Contains(name))
				return (INode)g[name];
			return group.MakeAtPath(name);
		}

		/// <summary>
		/// A writer that finds its node again through the parent on every write, so it keeps working
		/// after a write has replaced the node (a value turned into a group, for example).
		/// </summary>
		private static TreeSerialWriter treeWriter(INode node) {
			// A node without a parent is addressed by itself with the empty path, since there is
			// nothing above it to look it up in again.
			Parent parent = node.Parent;
			if (parent == null)
				return new TreeSerialWriter(node, "");
			// Items of a list are addressed by their index, found by reference; example: the third
			// item gets the path "2". A node not found this way falls back to its name.
			if (parent is List) {
				for (int i = 0; i < parent.Count; i++)
					if (ReferenceEquals(parent[i], node))
						return new TreeSerialWriter(parent, i.ToString(CultureInfo.InvariantCulture));
			}
			return new TreeSerialWriter(parent, node.Name);
		}

		#endregion

		#region Xml

		public void XmlSerialize(XmlNode node, object obj) {
			XmlSerialize(node, "", obj, false, false, null);
		}

		public void XmlSerialize(XmlNode node, string path, object obj) {
			XmlSerialize(node, path, obj, false, false, null);
		}

		public void XmlSerialize(XmlNode node, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			xmlSerialize(node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public void XmlSerialize(XmlNode node, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			// Missing elements along path are created before the write and remain if it fails.
			xmlSerialize(findOrMakeXmlNode(node, path), obj, typeOf(obj), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public T XmlDeserialize<T>(XmlNode node) {
			return (T)xmlDeserialize(node, typeof(T), false, false, false, null);
		}

		public object XmlDeserialize(XmlNode node, Type type) {
			return xmlDeserialize(node, type, false, false, false, null);
		}

		public object XmlDeserialize(XmlNode node, string path, Type type) {
			return xmlDeserialize(findXmlNode(node, path), type, false, false, false, null);
		}

		public object XmlDeserialize(XmlNode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return xmlDeserialize(node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public object XmlDeserialize(XmlNode node, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			return xmlDeserialize(findXmlNode(node, path), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public T XmlFill<T>(T target, XmlNode node, string path, bool forceNoOption, ProgressTracker progressTracker) {
			if (target == null)
				throw new ArgumentNullException("target");
			object boxed = target;
			// The path is an XPath expression evaluated by SelectSingleNode; a missing node throws
			// before the per-type try.
			XmlNode source = findXmlNode(node, path);
			DeserializationInfo di = getDeserializationInfo(boxed.GetType());
			try {
				xmlFill(boxed, source, di, forceNoOption, progressTracker);
			}
			catch (Exception e) {
				throw deserializeError(e, "Unable to fill " + boxed.GetType().FullName + " from XML node \"" + source.Name + "\".");
			}
			// As in TreeFill, a struct is filled in its box and only the returned copy holds the
			// values; AfterAutoDeserialize is not called.
			return (T)boxed;
		}

		public void XmlDump(object obj, XmlNode node, string path, ProgressTracker progressTracker) {
			if (obj == null)
				throw new ArgumentNullException("obj");
			// The target node is made before locking and stays even if the dump fails.
			XmlNode target = findOrMakeXmlNode(node, path);
			SerializationInfo si = getSerializationInfo(obj.GetType());
			writeLocked(obj, si, obj.GetType(), () => "to XML node \"" + target.Name + "\".", delegate {
				xmlDump(target, obj, si, progressTracker);
			});
		}

		private void xmlSerialize(XmlNode node, object obj, Type type, bool skipCustom, bool skipSelf, ProgressTracker pt) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");
			// A null is written as an empty element.
			if (obj == null) {
				// Only child nodes are removed; attributes are not child nodes in the DOM, so they
				// stay. Nothing on the reading side turns an empty element back into null: it goes
				// through the type's normal read route.
				while (node.FirstChild != null)
					node.RemoveChild(node.FirstChild);
				return;
			}
			type = writtenType(obj, type);
			SerializationInfo si = getSerializationInfo(type);
			writeLocked(obj, si, type, () => "to XML node \"" + node.Name + "\".", delegate {
				// The same route order as treeSerialize, with XML plug-ins, XmlSerialWriter and
				// IXmlSerializable in place of the tree ones.
				if (!skipCustom && si.XmlSerializer != null)
					si.XmlSerializer.Serialize(this, node, obj, type, pt);
				else if (!skipCustom && si.GenericSerializer != null)
					si.GenericSerializer.Serialize(this, new XmlSerialWriter(node), obj, type, pt);
				else if (!skipSelf && si.IsSelfXmlSerializable)
					((IXmlSerializable)obj).Serialize(this, node, pt);
				else if (!skipSelf && si.IsSelfGenericSerializable)
					((IGenericSerializable)obj).Serialize(this, new XmlSerialWriter(node), pt);
				else if (si.CanXmlSerialize)
					xmlDump(node, obj, si, pt);
				else
					throw new SerializeException("Type " + type.FullName + " cannot be written to XML.");
			});
		}

		/// <summary>
		/// Each member goes in a child element named by its alias; old text content is dropped, other
		/// elements are kept.
		/// </summary>
		private void xmlDump(XmlNode node, object obj, SerializationInfo si, ProgressTracker pt) {
			// Only when some member has a child name is the node cleared of non-element children;
			// when every alias is "", nothing is removed and the members write into node itself.
			bool named = false;
			foreach (FieldSerializationInfo f in si.XmlSerialFields)
				named |= f.Alias != "";
			foreach (PropertySerializationInfo p in si.XmlSerialProperties)
				named |= p.Alias != "";
			if (named) {
				// NextSibling is taken before removal, since a removed node no longer has siblings
				// to move on to. Text, whitespace, comments and CDATA all go, being no XmlElement.
				XmlNode child = node.FirstChild;
				while (child != null) {
					XmlNode next = child.NextSibling;
					if (!(child is XmlElement))
						node.RemoveChild(child);
					child = next;
				}
			}

			dump(obj, si.XmlSerialFields, si.XmlSerialProperties, pt, delegate(string alias, object value, Type type) {
				// findOrMakeXmlNode returns node for the alias "" and otherwise the first element
				// matching the alias, creating it when none exists, so an existing element is
				// reused with its own children.
				xmlSerialize(findOrMakeXmlNode(node, alias), value, type, false, false, pt);
			});
		}

		/// <summary>
		/// There is no placeholder check here, unlike the tree path: an empty element is read
		/// through the normal route.
		/// </summary>
		private object xmlDeserialize(XmlNode node, Type type, bool skipCustom, bool skipSelf, bool forceNoOption, ProgressTracker pt) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (type == null)
				throw new ArgumentNullException("type");
			DeserializationInfo di = getDeserializationInfo(type);
			if (di.DeserializeAsType != null && di.DeserializeAsType != type)
				return xmlDeserialize(node, di.DeserializeAsType, skipCustom, skipSelf, forceNoOption, pt);
			// Same lookup as in the tree path, keyed by the XML node; it runs after the
			// DeserializeAs redirect.
			if (di.Store) {
				object stored = getStoredObject(type, node);
				if (stored != null)
					return stored;
			}

			object result;
			try {
				if (!skipCustom && di.XmlDeserializer != null)
					result = di.XmlDeserializer.Deserialize(this, node, type, pt);
				else if (!skipCustom && di.GenericDeserializer != null)
					result = di.GenericDeserializer.Deserialize(this, new XmlSerialReader(node), type, pt);
				else if (!skipSelf && di.XmlConstructor != null)
					result = di.XmlConstructor.Invoke(new object[] { this, node, pt });
				else if (!skipSelf && di.GenericConstructor != null)
					result = di.GenericConstructor.Invoke(new object[] { this, new XmlSerialReader(node), pt });
				else if (di.CanXmlDeserialize) {
					result = createInstance(type);
					xmlFill(result, node, di, forceNoOption, pt);
					// As on the other paths, AfterAutoDeserialize only runs on this
					// [Serial]-member route, never after a plug-in or constructor.
					result = afterAutoDeserialize(result, di);
				}
				else
					throw new DeserializeException("Type " + type.FullName + " cannot be read from XML.");
			}
			catch (Exception e) {
				throw deserializeError(e, "Unable to read " + type.FullName + " from XML node \"" + node.Name + "\".");
			}

			if (di.Store)
				storeObject(result, node);
			return result;
		}

		private void xmlFill(object target, XmlNode node, DeserializationInfo di, bool forceNoOption, ProgressTracker pt) {
			// The alias is evaluated as XPath relative to node, so when several children match,
			// the first one is read and the rest are ignored.
			fill(target, di.XmlSerialFields, di.XmlSerialProperties, forceNoOption, pt, "XML node \"" + node.Name + "\"",
				delegate(string alias) { return alias == "" || node.SelectSingleNode(alias) != null; },
				delegate(string alias, Type type) {
					return xmlDeserialize(alias == "" ? node : node.SelectSingleNode(alias), type, false, false, false, pt);
				});
		}

		private static XmlNode findXmlNode(XmlNode node, string path) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (string.IsNullOrEmpty(path))
				return node;
			// SelectSingleNode returns null when nothing matches, which is turned into a
			// DeserializeException naming the path.
			XmlNode found = node.SelectSingleNode(path);
			if (found == null)
				throw new DeserializeException("There is no XML node at path \"" + path + "\" below \"" + node.Name + "\".");
			return found;
		}

		private static XmlNode findOrMakeXmlNode(XmlNode node, string path) {
			if (node == null)
				throw new ArgumentNullException("node");
			if (string.IsNullOrEmpty(path))
				return node;
			// An XmlDocument has no OwnerDocument, so when node is the document itself it is used
			// to create the new elements.
			XmlDocument document = node as XmlDocument ?? node.OwnerDocument;
			foreach (string part in path.Split('/')) {
				// Each part is looked up as an XPath step and, if missing, created with the part
				// as its element name, so parts that create nodes must be plain element names.
				XmlNode next = node.SelectSingleNode(part);
				if (next == null)
					next = node.AppendChild(document.CreateElement(part));
				node = next;
			}
			return node;
		}

		#endregion

		#region Generic

		/// <summary>
		/// Writes obj through stream at the stream's own location.
		/// </summary>
		public void GenericSerialize(SerialWriter stream, object obj) {
			GenericSerialize(stream, "", obj);
		}

		public void GenericSerialize(SerialWriter stream, string path, object obj) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			// The writer receives this serializer and the path; for a null obj the type given is
			// object.
			stream.Write(this, path, obj, typeOf(obj), false, false, null);
		}

		public void GenericSerialize(SerialWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			stream.Write(this, "", obj, typeOf(obj), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public T GenericDeserialize<T>(SerialReader stream) {
			return GenericDeserialize<T>(stream, "", false, false, false, null);
		}

		public T GenericDeserialize<T>(SerialReader stream, string path) {
			return GenericDeserialize<T>(stream, path, false, false, false, null);
		}

		public T GenericDeserialize<T>(SerialReader stream, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			// The reader receives this serializer with the requested type and flags; the cast
			// gives the result back as T.
			return (T)stream.Read(this, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		public object GenericDeserialize(SerialReader stream, Type type) {
			return GenericDeserialize(stream, "", type);
		}

		public object GenericDeserialize(SerialReader stream, string path, Type type) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			return stream.Read(this, path, type, false, false, false, null);
		}

		#endregion

		#region Members

		/// <summary>
		/// Lets dump and fill stay format-free: the writer puts one member at its alias, the finder
		/// reports whether an alias is present, and the reader reads one alias as a given type.
		/// </summary>
		private delegate void MemberWriter(string alias, object value, Type type);
		private delegate bool MemberFinder(string alias);
		private delegate object MemberReader(string alias, Type type);

		/// <summary>
		/// Writes fields, then properties, each with its declared type. A member with a progress
		/// weight counts as that many steps.
		/// </summary>
		private static void dump(object obj, FieldSerializationInfo[] fields, PropertySerializationInfo[] properties, ProgressTracker pt, MemberWriter write) {
			// Example with one member of weight 3: beginMember pushes a ratio of 1 over 3 steps,
			// the member's own progress runs inside it, and endMember then increments once, pops,
			// and increments the outer ratio by 3.
			int count = fields.Length + properties.Length;
			// With no members, no ratio is pushed, so an empty type leaves the tracker unchanged.
			if (pt != null && count > 0)
				pt.PushRatio(count);
			foreach (FieldSerializationInfo f in fields) {
				beginMember(pt, f.Weight);
				// The declared field type is passed; writtenType later decides whether the runtime
				// type is used instead.
				write(f.Alias, f.Field.GetValue(obj), f.Field.FieldType);
				endMember(pt, f.Weight);
			}
			foreach (PropertySerializationInfo p in properties) {
				beginMember(pt, p.Weight);
				// The getter is invoked by reflection, including a non-public one, and any
				// exception it throws reaches writeLocked.
				write(p.Alias, p.Property.GetValue(obj, null), p.Property.PropertyType);
				endMember(pt, p.Weight);
			}
			if (pt != null && count > 0)
				pt.PopRatio();
		}

		/// <summary>
		/// Sets fields, then properties, in the order dump writes them. A missing member throws
		/// unless it is [Optional] (and forceNoOption is false); then it gets the attribute's default
		/// if one is given and otherwise keeps its value.
		/// </summary>
		private static void fill(object target, FieldDeserializationInfo[] fields, PropertyDeserializationInfo[] properties, bool forceNoOption, ProgressTracker pt, string where, MemberFinder has, MemberReader read) {
			// The ratio and step counts mirror dump, so reading and writing the same object report
			// the same progress shape.
			int count = fields.Length + properties.Length;
			if (pt != null && count > 0)
				pt.PushRatio(count);
			foreach (FieldDeserializationInfo f in fields)
				fillMember(target, f.Field, f.Field.FieldType, f.Alias, f.Optional, f.Weight, forceNoOption, pt, where, has, read);
			foreach (PropertyDeserializationInfo p in properties)
				fillMember(target, p.Property, p.Property.PropertyType, p.Alias, p.Optional, p.Weight, forceNoOption, pt, where, has, read);
			if (pt != null && count > 0)
				pt.PopRatio();
		}

		private static void fillMember(object target, MemberInfo member, Type type, string alias, bool optional, int weight, bool forceNoOption, ProgressTracker pt, string where, MemberFinder has, MemberReader read) {
			if (has(alias)) {
				beginMember(pt, weight);
				// The value is read with the member's declared type and set before endMember, so a
				// failed read leaves this member untouched.
				setMember(target, member, read(alias, type));
				endMember(pt, weight);
				return;
			}
			if (!optional || forceNoOption)
				throw new DeserializeException("The required member \"" + alias + "\" of " + member.DeclaringType.FullName + " is missing at " + where + ".");
			// The attribute is always found here, because optional was set from a check for the
			// same attribute on the same member.
			OptionalAttribute option = (OptionalAttribute)Attribute.GetCustomAttribute(member, typeof(OptionalAttribute));
			// Without a default, the member keeps what it had: field initializers of a
			// parameterless constructor when created here, or the target's existing value when
			// filled.
			if (option.HasDefaultValue)
				setMember(target, member, convertDefault(option.DefaultValue, type));
			// A skipped member was never pushed with its weight, so it counts as one step.
			if (pt != null)
				pt.Increment();
		}

		/// <summary>
		/// For a struct target, target is a box, and setting a field or property by reflection
		/// changes that box, which is why the Fill methods return the box.
		/// </summary>
		private static void setMember(object target, MemberInfo member, object value) {
			if (member is FieldInfo)
				((FieldInfo)member).SetValue(target, value);
			else
				((PropertyInfo)member).SetValue(target, value, null);
		}

		/// <summary>
		/// Lets [Optional(0)] set a double or [Optional(null)] a struct.
		/// </summary>
		private static object convertDefault(object value, Type type) {
			// A null default gives the type's default value; example: [Optional(null)] on an int
			// member sets 0.
			if (value == null)
				return defaultOf(type);
			if (type.IsInstanceOfType(value))
				return value;
			// Example: the default "Red" on an enum member is parsed by name (case-sensitively),
			// while the int 2 is turned into the enum value with that number.
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
			// Invariant culture means a string default like "1.5" becomes 1.5 regardless of the
			// machine's locale; a value that cannot be converted throws, which fill reports as a
			// read failure.
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A weighted member gets a one-step ratio worth weight steps of its parent, so progress
		/// made inside it is scaled to its share.
		/// </summary>
		private static void beginMember(ProgressTracker pt, int weight) {
			// A weight of 1 pushes nothing, so the member's own progress is counted directly at
			// the parent's scale.
			if (pt != null && weight != 1)
				pt.PushRatio(1, weight);
		}

		private static void endMember(ProgressTracker pt, int weight) {
			if (pt == null)
				return;
			// A weighted member first finishes its inner one-step ratio and pops it before its
			// weight is added to the parent.
			if (weight != 1) {
				pt.Increment();
				pt.PopRatio();
			}
			pt.Increment(weight);
		}

		/// <summary>
		/// The cast is safe because the flag is set only when the type implements
		/// IAutoDeserializable.
		/// </summary>
		private object afterAutoDeserialize(object result, DeserializationInfo di) {
			if (di.ImplementsAutoDeserializable)
				((IAutoDeserializable)result).AfterAutoDeserialize(this);
			return result;
		}

		/// <summary>
		/// Runs a parameterless constructor when there is one, so field initializers supply the
		/// values of [Optional] members; other classes are created without a constructor.
		/// </summary>
		private static object createInstance(Type type) {
			// A struct is created zeroed; its members start at their defaults before filling.
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			if (type.IsAbstract || type.IsInterface)
				throw new DeserializeException("Cannot create an instance of abstract type " + type.FullName + ".");
			// Private constructors are included, so a class can hide its parameterless constructor
			// and still be read.
			ConstructorInfo constructor = type.GetConstructor(CONSTRUCTOR_FLAGS, null, Type.EmptyTypes, null);
			if (constructor != null)
				return constructor.Invoke(null);
			// No constructor and no field initializer runs here, so an [Optional] member without a
			// default stays null or zero.
			return FormatterServices.GetUninitializedObject(type);
		}

		private static object defaultOf(Type type) {
			// Gives null for classes and a zeroed instance for structs; used for placeholders and
			// null defaults.
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		private static Type typeOf(object obj) {
			return obj != null ? obj.GetType() : typeof(object);
		}

		/// <summary>
		/// The declared type is written when it fits, so a reader asking for it gets back what was
		/// written; an interface, abstract or object type gives way to the runtime type.
		/// </summary>
		private static Type writtenType(object obj, Type type) {
			// Examples: a value declared as object holding 5 is written as int; a value declared
			// as a base class holding a subclass keeps the base class, so only the base class's
			// members are written; a declared type the object does not fit falls back to the
			// runtime type.
			if (obj != null && (type.IsInterface || type.IsAbstract || type == typeof(object) || !type.IsInstanceOfType(obj)))
				return obj.GetType();
			return type;
		}

		#endregion

		#region Type information

		/// <summary>
		/// The info is built while the lock is held, so plug-in CanSerialize calls run under it.
		/// </summary>
		private SerializationInfo getSerializationInfo(Type type) {
			lock (sync) {
				SerializationInfo si;
				if (!serializationInfos.TryGetValue(type, out si)) {
					si = buildSerializationInfo(type);
					// Added only after a successful build; a build that throws leaves nothing
					// cached and is tried again next time.
					serializationInfos.Add(type, si);
				}
				return si;
			}
		}

		private DeserializationInfo getDeserializationInfo(Type type) {
			lock (sync) {
				DeserializationInfo di;
				if (!deserializationInfos.TryGetValue(type, out di)) {
					di = buildDeserializationInfo(type);
					deserializationInfos.Add(type, di);
				}
				return di;
			}
		}

		/// <summary>
		/// Each format gets at most one plug-in, the first one in its list that accepts the type.
		/// </summary>
		private SerializationInfo buildSerializationInfo(Type type) {
			SerializationInfo si = new SerializationInfo();
			si.GenericSerializer = genericSerializers.Find(x => x.CanSerialize(this, type));
			si.BinarySerializer = binarySerializers.Find(x => x.CanSerialize(this, type));
			si.XmlSerializer = xmlSerializers.Find(x => x.CanSerialize(this, type));
			si.TreeSerializer = treeSerializers.Find(x => x.CanSerialize(this, type));
			si.IsSelfGenericSerializable = typeof(IGenericSerializable).IsAssignableFrom(type);
			si.IsSelfBinarySerializable = typeof(IBinarySerializable).IsAssignableFrom(type);
			si.IsSelfXmlSerializable = typeof(IXmlSerializable).IsAssignableFrom(type);
			si.IsSelfTreeSerializable = typeof(ITreeSerializable).IsAssignableFrom(type);

			// Looked up with inherit set, so an attribute on a base class also counts, as far as
			// that attribute's usage allows.
			bool auto = type.IsDefined(typeof(AutoSerializableAttribute), true);
			si.CanBinarySerialize = auto || type.IsDefined(typeof(AutoBinarySerializableAttribute), true);
			si.CanXmlSerialize = auto || type.IsDefined(typeof(AutoXmlSerializableAttribute), true);
			si.CanTreeSerialize = auto || type.IsDefined(typeof(AutoTreeSerializableAttribute), true);
			// Member lists are built for all three formats up front, whichever format is then
			// used.
			writtenMembers(serialMembers(type, typeof(BinarySerialAttribute)), out si.BinarySerialFields, out si.BinarySerialProperties);
			writtenMembers(serialMembers(type, typeof(XmlSerialAttribute)), out si.XmlSerialFields, out si.XmlSerialProperties);
			writtenMembers(serialMembers(type, typeof(TreeSerialAttribute)), out si.TreeSerialFields, out si.TreeSerialProperties);

			// [Lock] members are collected whether or not they are serialized, from the type and
			// every base class up to object.
			List<FieldInfo> lockFields = new List<FieldInfo>();
			List<PropertyInfo> lockProperties = new List<PropertyInfo>();
			for (Type t = type; t != null; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(MEMBER_FLAGS))
					if (f.IsDefined(typeof(LockAttribute), true))
						lockFields.Add(f);
				foreach (PropertyInfo p in t.GetProperties(MEMBER_FLAGS))
					if (p.IsDefined(typeof(LockAttribute), true) && p.GetGetMethod(true) != null && p.GetIndexParameters().Length == 0)
						lockProperties.Add(p);
			}
			si.LockFields = lockFields.ToArray();
			si.LockProperties = lockProperties.ToArray();
			si.ShouldLockSelf = type.IsDefined(typeof(LockAttribute), true);
			return si;
		}

		private DeserializationInfo buildDeserializationInfo(Type type) {
			DeserializationInfo di = new DeserializationInfo();
			di.GenericDeserializer = genericDeserializers.Find(x => x.CanDeserialize(this, type));
			di.BinaryDeserializer = binaryDeserializers.Find(x => x.CanDeserialize(this, type));
			di.XmlDeserializer = xmlDeserializers.Find(x => x.CanDeserialize(this, type));
			di.TreeDeserializer = treeDeserializers.Find(x => x.CanDeserialize(this, type));
			// Each lookup needs an exact (Serializer, source, ProgressTracker) signature; a type
			// may have several, one per format.
			di.GenericConstructor = selfConstructor(type, typeof(SerialReader));
			di.BinaryConstructor = selfConstructor(type, typeof(BinaryReader));
			di.XmlConstructor = selfConstructor(type, typeof(XmlNode));
			di.TreeConstructor = selfConstructor(type, typeof(INode));

			// Looked up without inheritance, so only the type's own attribute redirects; a
			// subclass of a redirected type is read as itself.
			DeserializeAsAttribute deserializeAs = (DeserializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(DeserializeAsAttribute), false);
			di.DeserializeAsType = deserializeAs != null ? deserializeAs.Type : null;

			bool auto = type.IsDefined(typeof(AutoSerializableAttribute), true);
			di.CanBinaryDeserialize = auto || type.IsDefined(typeof(AutoBinarySerializableAttribute), true);
			di.CanXmlDeserialize = auto || type.IsDefined(typeof(AutoXmlSerializableAttribute), true);
			di.CanTreeDeserialize = auto || type.IsDefined(typeof(AutoTreeSerializableAttribute), true);
			readMembers(serialMembers(type, typeof(BinarySerialAttribute)), out di.BinarySerialFields, out di.BinarySerialProperties);
			readMembers(serialMembers(type, typeof(XmlSerialAttribute)), out di.XmlSerialFields, out di.XmlSerialProperties);
			readMembers(serialMembers(type, typeof(TreeSerialAttribute)), out di.TreeSerialFields, out di.TreeSerialProperties);

			di.ImplementsAutoDeserializable = typeof(IAutoDeserializable).IsAssignableFrom(type);
			// [DeserializeOnce] is looked up with inheritance, unlike DeserializeAs.
			di.Store = type.IsDefined(typeof(DeserializeOnceAttribute), true);
			return di;
		}

		private static ConstructorInfo selfConstructor(Type type, Type source) {
			return type.GetConstructor(CONSTRUCTOR_FLAGS, null, new Type[] { typeof(Serializer), source, typeof(ProgressTracker) }, null);
		}

		/// <summary>
		/// A member as found by serialMembers, before writtenMembers and readMembers split it into
		/// the write and read lists.
		/// </summary>
		private class SerialMember {
			public MemberInfo Member;
			public string Alias;
			public bool Read;
			public bool Write;
			public bool Optional;
			public int Weight;
		}

		/// <summary>
		/// Collects the members marked [Serial] (or the format's own attribute), base classes first
		/// and in declaration order within a class, so the binary order is fixed. A member hidden by
		/// one of the same name in a subclass is left out: the most-derived one wins. Members of one
		/// class may share a name, and each reads the same node.
		/// </summary>
		private static List<SerialMember> serialMembers(Type type, Type formatAttribute) {
			List<SerialMember> result = new List<SerialMember>();
			HashSet<string> seen = new HashSet<string>();
			// object is left out, since it declares no [Serial] members.
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				List<MemberInfo> declared = new List<MemberInfo>(t.GetFields(MEMBER_FLAGS));
				declared.AddRange(t.GetProperties(MEMBER_FLAGS));
				// Sorting by metadata token keeps each class's members in metadata order; fields
				// and properties come from different metadata tables, so all fields of a class
				// sort before its properties, and dump writes fields before properties anyway.
				declared.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));

				List<SerialMember> level = new List<SerialMember>();
				HashSet<string> levelAliases = new HashSet<string>();
				foreach (MemberInfo member in declared) {
					// The format's own attribute is preferred; a member carrying both takes its
					// Read and Write flags from the format attribute.
					Attribute serial = Attribute.GetCustomAttribute(member, formatAttribute) ?? Attribute.GetCustomAttribute(member, typeof(SerialAttribute));
					if (serial == null)
						continue;
					if (member is PropertyInfo && ((PropertyInfo)member).GetIndexParameters().Length > 0)
						continue;
					AliasAttribute alias = (AliasAttribute)Attribute.GetCustomAttribute(member, typeof(AliasAttribute));
					SerialMember m = new SerialMember();
					m.Member = member;
					m.Alias = alias != null ? alias.Alias : member.Name;
					// seen holds the aliases of more-derived classes, walked first, so the match
					// is by alias: a base member with another name but the same alias as a
					// subclass member is dropped too.
					if (seen.Contains(m.Alias))
						continue;
					// Aliases of this class join seen only after the whole class is done, so
					// members of one class that share an alias are all kept.
					levelAliases.Add(m.Alias);
					serialFlags(serial, out m.Read, out m.Write);
					m.Optional = Attribute.IsDefined(member, typeof(OptionalAttribute));
					ProgressWeightAttribute weight = (ProgressWeightAttribute)Attribute.GetCustomAttribute(member, typeof(ProgressWeightAttribute));
					m.Weight = weight != null ? weight.Weight : 1;
					level.Add(m);
				}
				// Example: Derived declares B and derives from Base, which declares A; Derived's
				// walk gives [B], then Base's level is inserted in front, giving [A, B].
				result.InsertRange(0, level);
				seen.UnionWith(levelAliases);
			}
			return result;
		}

		/// <summary>
		/// The final cast holds because the attribute came either from one of the three format
		/// attributes passed by the build methods or from SerialAttribute.
		/// </summary>
		private static void serialFlags(Attribute serial, out bool read, out bool write) {
			if (serial is BinarySerialAttribute) {
				read = ((BinarySerialAttribute)serial).Read;
				write = ((BinarySerialAttribute)serial).Write;
			}
			else if (serial is XmlSerialAttribute) {
				read = ((XmlSerialAttribute)serial).Read;
				write = ((XmlSerialAttribute)serial).Write;
			}
			else if (serial is TreeSerialAttribute) {
				read = ((TreeSerialAttribute)serial).Read;
				write = ((TreeSerialAttribute)serial).Write;
			}
			else {
				read = ((SerialAttribute)serial).Read;
				write = ((SerialAttribute)serial).Write;
			}
		}

		/// <summary>
		/// Only properties with a getter can be written.
		/// </summary>
		private static void writtenMembers(List<SerialMember> members, out FieldSerializationInfo[] fields, out PropertySerializationInfo[] properties) {
			List<FieldSerializationInfo> f = new List<FieldSerializationInfo>();
			List<PropertySerializationInfo> p = new List<PropertySerializationInfo>();
			foreach (SerialMember m in members) {
				// A member whose attribute turns off Write is left out of the written list but may
				// still be read.
				if (!m.Write)
					continue;
				if (m.Member is FieldInfo) {
					FieldSerializationInfo info = new FieldSerializationInfo();
					info.Field = (FieldInfo)m.Member;
					info.Alias = m.Alias;
					info.Weight = m.Weight;
					f.Add(info);
				}
				else if (((PropertyInfo)m.Member).GetGetMethod(true) != null) {
					PropertySerializationInfo info = new PropertySerializationInfo();
					info.Property = (PropertyInfo)m.Member;
					info.Alias = m.Alias;
					info.Weight = m.Weight;
					p.Add(info);
				}
			}
			fields = f.ToArray();
			properties = p.ToArray();
		}

		/// <summary>
		/// Only properties with a setter (of any access) can be read.
		/// </summary>
		private static void readMembers(List<SerialMember> members, out FieldDeserializationInfo[] fields, out PropertyDeserializationInfo[] properties) {
			List<FieldDeserializationInfo> f = new List<FieldDeserializationInfo>();
			List<PropertyDeserializationInfo> p = new List<PropertyDeserializationInfo>();
			foreach (SerialMember m in members) {
				if (!m.Read)
					continue;
				if (m.Member is FieldInfo) {
					FieldDeserializationInfo info = new FieldDeserializationInfo();
					info.Field = (FieldInfo)m.Member;
					info.Alias = m.Alias;
					// Optional is only carried to the read side, since writing always writes every
					// listed member.
					info.Optional = m.Optional;
					info.Weight = m.Weight;
					f.Add(info);
				}
				else if (((PropertyInfo)m.Member).GetSetMethod(true) != null) {
					PropertyDeserializationInfo info = new PropertyDeserializationInfo();
					info.Property = (PropertyInfo)m.Member;
					info.Alias = m.Alias;
					info.Optional = m.Optional;
					info.Weight = m.Weight;
					p.Add(info);
				}
			}
			fields = f.ToArray();
			properties = p.ToArray();
		}

		#endregion

		#region Stored objects, locks and errors

		private object getStoredObject(Type type, object node) {
			lock (sync) {
				// The lookup and the later store are separate lock sections, so the read itself
				// runs without the lock.
				return StoredObject.GetStoredObject(storedObjects, type, node);
			}
		}

		private void storeObject(object obj, object node) {
			lock (sync) {
				StoredObject.SaveStoredObject(storedObjects, obj, node);
			}
		}

		/// <summary>
		/// Locks the object (if its type is [Lock]) and the values of its [Lock] members while it is
		/// written; exitLocks releases them in reverse order.
		/// </summary>
		private static List<object> enterLocks(object obj, SerializationInfo si) {
			List<object> locked = new List<object>();
			if (obj == null)
				return locked;
			// A value type is never locked: Monitor would lock a fresh box each time, which holds
			// nothing.
			if (si.ShouldLockSelf && !obj.GetType().IsValueType)
				enterLock(locked, obj);
			foreach (FieldInfo f in si.LockFields)
				enterLock(locked, f.GetValue(obj));
			foreach (PropertyInfo p in si.LockProperties)
				enterLock(locked, p.GetValue(obj, null));
			return locked;
		}

		private static void enterLock(List<object> locked, object value) {
			if (value == null || value.GetType().IsValueType)
				return;
			// The value is recorded only after Monitor.Enter returns, so exitLocks only releases
			// locks actually held.
			Monitor.Enter(value);
			locked.Add(value);
		}

		private static void exitLocks(List<object> locked) {
			// Released in reverse order of taking.
			for (int i = locked.Count - 1; i >= 0; i--)
				Monitor.Exit(locked[i]);
		}

		/// <summary>
		/// Runs write holding the object's locks; a failure is reported as "Unable to write
		/// (type) (where)", where being asked for only then.
		/// </summary>
		private static void writeLocked(object obj, SerializationInfo si, Type type, Func<string> where, Action write) {
			List<object> locked = enterLocks(obj, si);
			try {
				write();
			}
			catch (Exception e) {
				// where is evaluated only here, so its text is built only on failure.
				throw serializeError(e, "Unable to write " + type.FullName + " " + where());
			}
			finally {
				exitLocks(locked);
			}
		}

		/// <summary>
		/// An exception of the right kind from deeper down is rethrown as it is, so the innermost
		/// message (with its path) reaches the caller; anything else is wrapped once.
		/// </summary>
		private static Exception deserializeError(Exception e, string message) {
			// Reflection calls (constructors, getters, setters) wrap exceptions in
			// TargetInvocationException; example: a reading constructor that throws a
			// FormatException reaches the caller as one DeserializeException with this message and
			// the FormatException as inner exception.
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			// Rethrowing through ExceptionDispatchInfo keeps the original stack trace; the method
			// does not return in that case, and the returned exception lets callers write throw
			// deserializeError(...).
			if (e is DeserializeException)
				ExceptionDispatchInfo.Capture(e).Throw();
			return new DeserializeException(message, e);
		}

		private static Exception serializeError(Exception e, string message) {
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			// The same handling as deserializeError, for SerializeException on the writing side.
			if (e is SerializeException)
				ExceptionDispatchInfo.Capture(e).Throw();
			return new SerializeException(message, e);
		}

		#endregion
	}
}

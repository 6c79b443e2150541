/*
 * Computes hash codes from chosen content of an object, choosing a strategy per Type and caching
 * that choice in _hashingInfos. GetPortableHash tries these in order: a registered custom hasher,
 * the base hasher if one was given, IPortableHashable, the attributed fields and properties of a
 * type marked AutoPortableHashable, and element-wise hashing of an IEnumerable; otherwise it
 * throws. The hasher that started the call is passed down as h, so nested values are hashed with
 * it even inside custom hashers and the base hasher. Failures surface as PortableHashException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.PortableHashing
{
	public class PortableHasher : IPortableHasher
	{
		#region Static and consts

		/// <summary>
		/// Includes non-public members so private fields can carry PortableHashAttribute; static
		/// members are excluded.
		/// </summary>
		private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public PortableHasher () : this (true) {}

		#endregion

		#region Members

		/// <summary>
		/// When set, every type not claimed by a custom hasher at this level is handed to it.
		/// </summary>
		private readonly PortableHasher         _baseHasher;
		/// <summary>
		/// Searched in registration order; the first that accepts a type wins.
		/// </summary>
		private readonly List<IPortableHasher>  _customHashers  = new List<IPortableHasher>  ();

		private readonly Dictionary<Type, HashingInfo> _hashingInfos = new Dictionary<Type, HashingInfo> ();

		#endregion

		#region Constructor

		/// <summary>
		/// Does not chain to the bool constructor, so no default custom hashers are registered on
		/// this instance.
		/// </summary>
		public PortableHasher (PortableHasher baseHasher)
		{
			_baseHasher = baseHasher;
		}

		public static PortableHasher MakeWithoutDefaults ()
		{
			return new PortableHasher (false);
		}

		protected PortableHasher (bool registerDefaults)
		{
			if (registerDefaults)
			{
				RegisterCustomHasher (CPH_String.Instance);

				RegisterCustomHasher (CPH_Byte  .Instance);
				RegisterCustomHasher (CPH_SByte .Instance);
				RegisterCustomHasher (CPH_Int16 .Instance);
				RegisterCustomHasher (CPH_UInt16.Instance);
				RegisterCustomHasher (CPH_Int32 .Instance);
				RegisterCustomHasher (CPH_UInt32.Instance);
				RegisterCustomHasher (CPH_Int64 .Instance);
				RegisterCustomHasher (CPH_UInt64.Instance);

				RegisterCustomHasher (CPH_Char   .Instance);
				RegisterCustomHasher (CPH_Single .Instance);
				RegisterCustomHasher (CPH_Double .Instance);
				RegisterCustomHasher (CPH_Decimal.Instance);

				RegisterCustomHasher (CPH_Boolean.Instance);

				RegisterCustomHasher (CPH_Color .Instance);
				RegisterCustomHasher (CPH_Enum  .Instance);
				RegisterCustomHasher (CPH_Point .Instance);
				RegisterCustomHasher (CPH_PointF.Instance);
				RegisterCustomHasher (CPH_Size  .Instance);
				RegisterCustomHasher (CPH_SizeF .Instance);

				RegisterCustomHasher (CPH_KeyValuePair.Instance);
			}
		}

		#endregion

		#region IPortableHasher members

		public bool CanPortableHash (Type type)
		{
			HashingInfo hi = GetHashingInfo (type);

			return hi.CustomHasher != null || hi.IsSelfHashable || hi.CanAutoHash ||
				(_baseHasher != null && _baseHasher.CanPortableHash (type));
		}

		bool IPortableHasher.CanPortableHash (PortableHasher hasher, Type type)
		{
			return CanPortableHash (type);
		}

		/// <summary>
		/// Uses the runtime type, so obj must not be null; the overloads taking a Type can reach a
		/// hasher for null values.
		/// </summary>
		public int GetPortableHash (object obj)
		{
			return GetPortableHash (this, obj, obj.GetType (), false, false);
		}

		public int GetPortableHash (object obj, Type type)
		{
			return GetPortableHash (this, obj, type, false, false);
		}

		/// <summary>
		/// The skip flags bypass the custom hasher or IPortableHashable step for this object,
		/// letting such an implementation call back for the same object without re-entering itself;
		/// nested values are hashed with both flags false.
		/// </summary>
		public int GetPortableHash (object obj, bool skipCustomHasher, bool skipSelfHasher)
		{
			return GetPortableHash (this, obj, obj.GetType (), skipCustomHasher, skipSelfHasher);
		}

		public int GetPortableHash (object obj, Type type, bool skipCustomHasher, bool skipSelfHasher)
		{
			return GetPortableHash (this, obj, type, skipCustomHasher, skipSelfHasher);
		}

		int IPortableHasher.GetPortableHash (PortableHasher hasher, object obj, Type type)
		{
			return GetPortableHash (obj, type);
		}

		#endregion

		#region AutoHash

		/// <summary>
		/// Hashes the attributed fields and properties without checking the AutoPortableHashable
		/// attribute.
		/// </summary>
		public int AutoHash (object obj)
		{
			return AutoHash (this, obj, GetHashingInfo (obj.GetType ()));
		}

		#endregion

		#region Custom hashers

		/// <summary>
		/// Also attaches the new hasher to already cached types that have none, leaving earlier
		/// matches in place, so registration order sets priority.
		/// </summary>
		public void RegisterCustomHasher (IPortableHasher customHasher)
		{
			_customHashers.Add (customHasher);

			foreach (Type type in _hashingInfos.Keys)
			{
				HashingInfo hi = _hashingInfos [type];

				if (hi.CustomHasher == null && customHasher.CanPortableHash (this, type))
					hi.CustomHasher = customHasher;
			}
		}

		#endregion

		#region Private

		private int GetPortableHash (PortableHasher h, object obj, Type type, bool skipCustomHasher, bool skipSelfHasher)
		{
			HashingInfo hi = GetHashingInfo (type);

			try
			{
				if (hi.CustomHasher != null && !skipCustomHasher)
					return hi.CustomHasher.GetPortableHash (h, obj, type);

				// Once a base exists, the remaining steps run there with h forwarded unchanged;
				// this level's own self and auto checks are not reached.
				if (_baseHasher != null)
					return _baseHasher.GetPortableHash (h, obj, type, skipCustomHasher, skipSelfHasher);

				if (hi.IsSelfHashable && !skipSelfHasher)
					return ((IPortableHashable) obj).GetPortableHash (h);

				if (hi.CanAutoHash)
					return AutoHash (h, obj, hi);

				if (typeof (IEnumerable).IsAssignableFrom (type))
					return GetPortableEnumerableHash (h, (IEnumerable) obj);

				throw new PortableHashException ("Hashing of objects of type "+ type.FullName +" is not supported.");
			}
			catch (PortableHashException)
			{
				// Rethrown as is so a failure deep in nested values is not wrapped again at every
				// level.
				throw;
			}
			catch (Exception e)
			{
				throw new PortableHashException ("Hashing failed.", e);
			}
		}

		private static int AutoHash (PortableHasher h, object obj, HashingInfo hi)
		{
			if (obj == null)
				throw new ArgumentNullException ("obj");

			try
			{
				int hash = 0;
				FieldHashingInfo[] fields = hi.HashableFields;

				// Each step computes (hash + 1) ^ valueHash, since + binds tighter than ^; with
				// field hashes 3 then 6: (0+1)^3 = 2, then (2+1)^6 = 5, so field order matters.
				for (int index = 0; index < fields.Length; index++)
				{
					FieldHashingInfo fni = fields [index];
					object value = fni.Field.GetValue (obj);

					// Hashes by the runtime type of the value; a null value falls back to the
					// declared field type so it reaches the handler for that type instead of
					// failing on GetType.
					hash = hash + 1 ^ h.GetPortableHash (h, value, value != null ? value.GetType () : fni.Field.FieldType, false, false);
				}

				// Properties fold into the same running hash after all fields.
				PropertyHashingInfo[] properties = hi.HashableProperties;

				for (int index = 0; index < properties.Length; index++)
				{
					PropertyHashingInfo pni = properties [index];
					object value = pni.Property.GetValue (obj, null);

					hash = hash + 1 ^ h.GetPortableHash (h, value, value != null ? value.GetType () : pni.Property.PropertyType, false, false);
				}

				return hash;
			}
			catch (PortableHashException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new PortableHashException ("Hashing failed.", e);
			}
		}

		private static int GetPortableEnumerableHash (PortableHasher h, IEnumerable enumerable)
		{
			int hash = 0;

			// Combined in enumeration order as in AutoHash. A null element makes
			// GetPortableHash(obj) throw on GetType, and the calling GetPortableHash wraps that in
			// PortableHashException.
			foreach (object obj in enumerable)
				hash = hash + 1 ^ h.GetPortableHash (obj);

			return hash;
		}

		private class HashingInfo
		{
			public IPortableHasher        CustomHasher;

			public bool                   IsSelfHashable;
			public bool                   CanAutoHash;
			public FieldHashingInfo []    HashableFields;
			public PropertyHashingInfo[]  HashableProperties;
		}

		private class FieldHashingInfo
		{
			public FieldInfo Field;
		}

		private class PropertyHashingInfo
		{
			public PropertyInfo Property;
		}

		/// <summary>
		/// Built once per Type and kept for the hasher's lifetime, so later lookups skip
		/// reflection.
		/// </summary>
		private HashingInfo GetHashingInfo (Type type)
		{
			if (_hashingInfos.ContainsKey (type))
				return _hashingInfos [type];

			HashingInfo hi = new HashingInfo ();

			hi.CustomHasher   = GetCustomHasher (type);

			hi.IsSelfHashable = typeof (IPortableHashable).IsAssignableFrom (type);
			// Attribute lookup passes inherit false, so a subclass of a marked type is not
			// auto-hashed unless it is marked itself.
			hi.CanAutoHash    = HasAttribute (type, typeof (AutoPortableHashableAttribute));

			List<FieldHashingInfo> hashableFields = new List<FieldHashingInfo> ();

			foreach (FieldInfo fi in type.GetFields (BINDING_FLAGS))
			{
				if (HasAttribute (fi, typeof (PortableHashAttribute)))
				{
					FieldHashingInfo fni = new FieldHashingInfo ();

					fni.Field = fi;

					hashableFields.Add (fni);
				}
			}

			hi.HashableFields = hashableFields.ToArray ();

			List<PropertyHashingInfo> hashableProperties = new List<PropertyHashingInfo> ();

			foreach (PropertyInfo pi in type.GetProperties (BINDING_FLAGS))
			{
				if (HasAttribute (pi, typeof (PortableHashAttribute)))
				{
					PropertyHashingInfo pni = new PropertyHashingInfo ();

					pni.Property = pi;

					hashableProperties.Add (pni);
				}
			}

			hi.HashableProperties = hashableProperties.ToArray ();

			_hashingInfos.Add (type, hi);

			return hi;
		}

		private IPortableHasher GetCustomHasher (Type type)
		{
			foreach (IPortableHasher ih in _customHashers)
				if (ih.CanPortableHash (this, type))
					return ih;

			return null;
		}

		private static bool HasAttribute (ICustomAttributeProvider objectType, Type attribute)
		{
			return objectType.GetCustomAttributes (attribute, false).Length > 0;
		}

		#endregion
	}

	/// <summary>
	/// Thrown for unsupported types, and wraps any other exception raised while hashing.
	/// </summary>
	public class PortableHashException : ApplicationException
	{
		public PortableHashException () {}
		public PortableHashException (string message) : base (message) {}
		public PortableHashException (string message, Exception innerException) : base (message, innerException) {}
	}
}

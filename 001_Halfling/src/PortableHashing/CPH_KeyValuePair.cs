/*
 * Lets PortableHasher hash any closed KeyValuePair<,> by reading Key and Value through reflection
 * and hashing each with the calling hasher.
 */
using System;
using System.Collections.Generic;

namespace Halfling.PortableHashing
{
	public class CPH_KeyValuePair : IPortableHasher
	{
		#region Static and consts

		public static readonly CPH_KeyValuePair Instance = new CPH_KeyValuePair ();

		#endregion

		private CPH_KeyValuePair () {}

		#region IPortableHasher members

		public bool CanPortableHash (PortableHasher h, Type type)
		{
			return type.IsGenericType &&
				!type.ContainsGenericParameters &&
				!type.IsGenericTypeDefinition &&
				type.GetGenericTypeDefinition () == typeof (KeyValuePair<,>);
		}

		public int GetPortableHash (PortableHasher h, object obj, Type type)
		{
			object key   = type.GetProperty ("Key"  ).GetValue (obj, null);
			object value = type.GetProperty ("Value").GetValue (obj, null);

			// Parsed as (keyHash + 1) ^ valueHash; key 4, value 1 gives 5 ^ 1 = 4, and swapping
			// key and value changes the result.
			return h.GetPortableHash (key) + 1 ^ h.GetPortableHash (value);
		}

		#endregion
	}
}

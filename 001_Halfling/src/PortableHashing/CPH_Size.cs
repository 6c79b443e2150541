/*
 * Combines the hasher's hashes of a Size's Width and Height.
 */
using System;
using System.Drawing;

namespace Halfling.PortableHashing
{
	public class CPH_Size : IPortableHasher
	{
		private CPH_Size() { }
		public static readonly CPH_Size Instance = new CPH_Size();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(Size);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			Size v = (Size)obj;
			// Parses as (hash(Width) + 1) ^ hash(Height), so equal sides don't cancel to zero.
			return h.GetPortableHash(v.Width) + 1 ^ h.GetPortableHash(v.Height);
		}
	}
}

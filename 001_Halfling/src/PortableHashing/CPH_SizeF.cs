/*
 * Combines the hasher's hashes of a SizeF's Width and Height.
 */
using System;
using System.Drawing;

namespace Halfling.PortableHashing
{
	public class CPH_SizeF : IPortableHasher
	{
		private CPH_SizeF() { }
		public static readonly CPH_SizeF Instance = new CPH_SizeF();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(SizeF);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			SizeF v = (SizeF)obj;
			// Parses as (hash(Width) + 1) ^ hash(Height), so equal sides don't cancel to zero.
			return h.GetPortableHash(v.Width) + 1 ^ h.GetPortableHash(v.Height);
		}
	}
}

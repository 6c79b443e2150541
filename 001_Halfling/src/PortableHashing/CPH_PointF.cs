/*
 * Combines the hasher's hashes of a PointF's X and Y.
 */
using System;
using System.Drawing;

namespace Halfling.PortableHashing
{
	public class CPH_PointF : IPortableHasher
	{
		private CPH_PointF() { }
		public static readonly CPH_PointF Instance = new CPH_PointF();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(PointF);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			PointF p = (PointF)obj;
			// Parses as (hash(X) + 1) ^ hash(Y), so equal coordinates don't cancel to zero.
			return h.GetPortableHash(p.X) + 1 ^ h.GetPortableHash(p.Y);
		}
	}
}

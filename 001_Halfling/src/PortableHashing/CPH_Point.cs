/*
 * Combines the hasher's hashes of a Point's X and Y.
 */
using System;
using System.Drawing;

namespace Halfling.PortableHashing
{
	public class CPH_Point : IPortableHasher
	{
		private CPH_Point() { }
		public static readonly CPH_Point Instance = new CPH_Point();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(Point);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			Point p = (Point)obj;
			// Parses as (hash(X) + 1) ^ hash(Y), so equal coordinates don't cancel to zero.
			return h.GetPortableHash(p.X) + 1 ^ h.GetPortableHash(p.Y);
		}
	}
}

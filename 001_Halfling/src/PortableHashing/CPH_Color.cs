/*
 * Hashes a System.Drawing.Color by passing its packed ARGB int back to the hasher, so it hashes
 * exactly like that int.
 */
using System;
using System.Drawing;

namespace Halfling.PortableHashing
{
	public class CPH_Color : IPortableHasher
	{
		private CPH_Color() { }
		public static readonly CPH_Color Instance = new CPH_Color();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(Color);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			Color c = (Color)obj;
			return h.GetPortableHash(c.ToArgb());
		}
	}
}

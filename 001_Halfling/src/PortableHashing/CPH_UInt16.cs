/*
 * Hashes a ushort as its value, 0 to 65535, zero-extended to int, through one shared Instance.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_UInt16 : IPortableHasher
	{
		private CPH_UInt16() { }
		public static readonly CPH_UInt16 Instance = new CPH_UInt16();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(ushort);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			return (int)(ushort)obj;
		}
	}
}

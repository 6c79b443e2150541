/*
 * Hashes a short by copying its 16 bits into both halves of the int.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Int16 : IPortableHasher
	{
		private CPH_Int16() { }
		public static readonly CPH_Int16 Instance = new CPH_Int16();
		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(short);
		}
		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			short n = (short)obj;
			// For -1 this yields 0xFFFFFFFF; for 2, 0x00020002.
			return (int)(ushort)n | n << 16;
		}
	}
}

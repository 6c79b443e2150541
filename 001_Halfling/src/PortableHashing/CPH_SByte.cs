/*
 * XORs an sbyte's sign-extended value with itself shifted left 8 bits.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_SByte : IPortableHasher
	{
		private CPH_SByte() { }
		public static readonly CPH_SByte Instance = new CPH_SByte();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(sbyte);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			sbyte n = (sbyte)obj;
			// For 1 this gives 257; for -1, 255.
			return (int)(n ^ n << 8);
		}
	}
}

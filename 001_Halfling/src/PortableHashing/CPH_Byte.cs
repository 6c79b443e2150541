/*
 * Hashes a byte as its own value, 0 to 255, widened to int; the private constructor leaves one
 * shared Instance.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Byte : IPortableHasher
	{
		private CPH_Byte() { }
		public static readonly CPH_Byte Instance = new CPH_Byte();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(byte);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			return (int)(byte)obj;
		}
	}
}

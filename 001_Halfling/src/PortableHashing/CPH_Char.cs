/*
 * Hashes a char by copying its 16-bit code into both halves of the int.
 */
using System;

namespace Halfling.PortableHashing
{
	public class CPH_Char : IPortableHasher
	{
		private CPH_Char() { }
		public static readonly CPH_Char Instance = new CPH_Char();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(char);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			char c = (char)obj;
			// For 'A', code 0x41, this gives 0x00410041.
			return (int)c | (int)c << 16;
		}
	}
}

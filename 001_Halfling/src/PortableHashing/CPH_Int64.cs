/*
 * Hashes a long by XOR-ing its low 32 bits with its high 32 bits; for example, 0x100000002 hashes
 * to 3.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Int64 : IPortableHasher
	{
		private CPH_Int64() { }
		public static readonly CPH_Int64 Instance = new CPH_Int64();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(long);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			long n = (long)obj;
			return (int)n ^ (int)(n >> 32);
		}
	}
}

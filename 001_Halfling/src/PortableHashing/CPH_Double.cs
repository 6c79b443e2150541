/*
 * Hashes a double by XOR-folding the upper and lower halves of its 64-bit IEEE-754 pattern, read
 * through a pointer; zeros of either sign hash to 0.
 */
using System;
namespace Halfling.PortableHashing
{
	public unsafe class CPH_Double : IPortableHasher
	{
		private CPH_Double() { }
		public static readonly CPH_Double Instance = new CPH_Double();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(double);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			double d = (double)obj;
			if (d == 0.0) return 0; // 0 or -0
			long bits = *(long*)&d;
			return (int)bits ^ (int)(bits >> 32);
		}
	}
}

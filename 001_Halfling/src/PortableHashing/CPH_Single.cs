/*
 * Hashes a float as its raw 32-bit IEEE-754 pattern, read through a pointer, except that both
 * signed zeros hash to 0.
 */
using System;
namespace Halfling.PortableHashing
{
	public unsafe class CPH_Single : IPortableHasher
	{
		private CPH_Single() { }
		public static readonly CPH_Single Instance = new CPH_Single();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(float);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			float f = (float)obj;
			if (f == 0f) return 0; // 0 or -0
			return *(int*)&f;
		}
	}
}

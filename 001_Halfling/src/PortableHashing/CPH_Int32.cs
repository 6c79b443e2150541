/*
 * Hashes an int as its own value, unchanged; the private constructor leaves one shared Instance
 * for all callers.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Int32 : IPortableHasher
	{
		private CPH_Int32() { }
		public static readonly CPH_Int32 Instance = new CPH_Int32();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(int);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			return (int)obj;
		}
	}
}

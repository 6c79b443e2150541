/*
 * Hashes a bool portably as 1 for true and 0 for false, through one shared Instance.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Boolean : IPortableHasher
	{
		private CPH_Boolean() { }
		public static readonly CPH_Boolean Instance = new CPH_Boolean();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(bool);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			return (bool)obj ? 1 : 0;
		}
	}
}

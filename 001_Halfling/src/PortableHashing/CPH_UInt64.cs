/*
 * Accepts only ulong in CanPortableHash and exposes a single Instance, the constructor being
 * private.
 */
using System;
namespace Halfling.PortableHashing
{
	public partial class CPH_UInt64 : IPortableHasher
	{
		private CPH_UInt64() { }
		public static readonly CPH_UInt64 Instance = new CPH_UInt64();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(ulong);
		}
	}
}

/*
 * Matches only the uint type and exposes a single shared Instance through a private constructor.
 */
using System;
namespace Halfling.PortableHashing
{
	public partial class CPH_UInt32 : IPortableHasher
	{
		private CPH_UInt32() { }
		public static readonly CPH_UInt32 Instance = new CPH_UInt32();
		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(uint);
		}
	}
}

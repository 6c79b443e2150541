/*
 * Hashes any enum value by converting it to its underlying integer type and rehashing that, so a
 * member hashes like its numeric value of that type.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Enum : IPortableHasher
	{
		private CPH_Enum() { }
		public static readonly CPH_Enum Instance = new CPH_Enum();
		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type.IsSubclassOf(typeof(System.Enum));
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			object uVal = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
			return h.GetPortableHash(uVal);
		}
	}
}

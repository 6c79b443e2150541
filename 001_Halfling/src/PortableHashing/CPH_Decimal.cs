/*
 * Hashes a decimal by converting it to double and rehashing through the hasher, so decimals equal
 * after that conversion hash alike.
 */
using System;
namespace Halfling.PortableHashing
{
	public class CPH_Decimal : IPortableHasher
	{
		private CPH_Decimal() { }
		public static readonly CPH_Decimal Instance = new CPH_Decimal();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(decimal);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			return h.GetPortableHash((double)(decimal)obj);
		}
	}
}

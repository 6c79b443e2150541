/*
 * Feeds char pairs alternately into two rolling accumulators and merges them with a multiply-add.
 */
using System;

namespace Halfling.PortableHashing
{
	public class CPH_String : IPortableHasher
	{
		private CPH_String() { }
		public static readonly CPH_String Instance = new CPH_String();

		public bool CanPortableHash(PortableHasher h, Type type)
		{
			return type == typeof(string);
		}

		public int GetPortableHash(PortableHasher h, object obj, Type type)
		{
			string str = (string)obj;
			int hs1 = 352654597;
			int hs2 = hs1;

			int offset = 0;
			for (int len = str.Length; len > 0; len -= 4)
			{
				// Each step packs chars as first | second << 16, with 0 in the high half when no
				// second char remains.
				hs1 = (hs1 << 5) + hs1 + (hs1 >> 27) ^ (str[offset] | (offset < str.Length - 1 ? str[offset + 1] << 16 : 0));
				// With two or fewer chars left, nothing remains for hs2.
				if (len <= 2)
					break;
				offset += 2;
				hs2 = (hs2 << 5) + hs2 + (hs2 >> 27) ^ (str[offset] | (offset < str.Length - 1 ? str[offset + 1] << 16 : 0));
				offset += 2;
			}
			return hs1 + hs2 * 1566083941;
		}
	}
}

namespace Halfling.PortableHashing
{
	public partial class CPH_UInt64
	{
		public int GetPortableHash(PortableHasher h, object obj, System.Type type)
		{
			ulong n = (ulong)obj;
			// XOR of the low and high 32-bit halves, as for long.
			return unchecked((int)n ^ (int)(n >> 32));
		}
	}
}

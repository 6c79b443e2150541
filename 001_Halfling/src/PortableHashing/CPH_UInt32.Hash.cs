namespace Halfling.PortableHashing
{
	public partial class CPH_UInt32
	{
		public int GetPortableHash(PortableHasher h, object obj, System.Type type)
		{
			// The same 32 bits read as an int, so 4294967295 hashes to -1.
			return unchecked((int)(uint)obj);
		}
	}
}

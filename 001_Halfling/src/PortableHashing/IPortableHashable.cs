namespace Halfling.PortableHashing
{
	/// <summary>
	/// A type that computes its own portable hash, using the hasher for its parts.
	/// </summary>
	public interface IPortableHashable
	{
		int GetPortableHash(PortableHasher hasher);
	}
}

using System;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Computes hashes of some types that are the same on every machine and in every process.
	/// </summary>
	public interface IPortableHasher
	{
		bool CanPortableHash(PortableHasher hasher, Type type);
		int GetPortableHash(PortableHasher hasher, object obj, Type type);
	}
}

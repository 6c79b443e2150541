using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A sequence with no items. Instance is a shared one.
	/// </summary>
	public class EmptyEnumerable<T> : IEnumerable<T>
	{
		public static readonly EmptyEnumerable<T> Instance = new EmptyEnumerable<T>();

		public IEnumerator<T> GetEnumerator()
		{
			yield break;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

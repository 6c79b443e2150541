/*
 * Yields its one stored item each time it is enumerated; the iterator makes a fresh enumerator per
 * call, so the sequence can be walked repeatedly.
 */
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A sequence of exactly one item.
	/// </summary>
	public class SingleEnumerable<T> : IEnumerable<T>
	{
		private readonly T _item;

		public SingleEnumerable(T item)
		{
			_item = item;
		}

		public IEnumerator<T> GetEnumerator()
		{
			yield return _item;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

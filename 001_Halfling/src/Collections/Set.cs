using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// An unordered collection that holds each item at most once.
	/// </summary>
	public class Set<T> : CollectionBase<T>
	{
		private readonly HashSet<T> _items = new HashSet<T>();

		public override int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Adds the item unless it is already in the set.
		/// </summary>
		public override void Add(T item)
		{
			_items.Add(item);
		}

		public override bool Remove(T item)
		{
			return _items.Remove(item);
		}

		public override void Clear()
		{
			_items.Clear();
		}

		public override bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public override IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}

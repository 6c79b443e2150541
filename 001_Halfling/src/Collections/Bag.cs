using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// An unordered collection that may hold the same item several times. Removing an item
	/// moves the last item into its place, so the order changes.
	/// </summary>
	public class Bag<T> : CollectionBase<T>
	{
		private readonly List<T> _items;

		public Bag(IEnumerable<T> items)
		{
			_items = new List<T>(items);
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override void Add(T item)
		{
			_items.Add(item);
		}

		/// <summary>
		/// Removes one occurrence of the item.
		/// </summary>
		public override bool Remove(T item)
		{
			int index = _items.IndexOf(item);
			if (index < 0)
				return false;
			int last = _items.Count - 1;
			_items[index] = _items[last];
			_items.RemoveAt(last);
			return true;
		}

		public override void Clear()
		{
			_items.Clear();
		}

		public override IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}

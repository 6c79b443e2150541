using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A priority queue that always dequeues its smallest item by the given comparer. Items that
	/// compare equal come out in no particular order.
	/// </summary>
	public class MinQueue<T>
	{
		private readonly List<T> _heap = new List<T>();
		private readonly IComparer<T> _comparer;

		public MinQueue(IComparer<T> comparer)
		{
			if (comparer == null)
				throw new ArgumentNullException("comparer");
			_comparer = comparer;
		}

		public int Count
		{
			get { return _heap.Count; }
		}

		public void Enqueue(T item)
		{
			_heap.Add(item);
			SiftUp(_heap.Count - 1);
		}

		/// <summary>
		/// Removes and returns the smallest item.
		/// </summary>
		public T Dequeue()
		{
			if (_heap.Count == 0)
				throw new InvalidOperationException("The queue is empty.");
			T min = _heap[0];
			int last = _heap.Count - 1;
			_heap[0] = _heap[last];
			_heap.RemoveAt(last);
			if (_heap.Count > 0)
				SiftDown(0);
			return min;
		}

		public void Clear()
		{
			_heap.Clear();
		}

		/// <summary>
		/// Removes every item that matches and returns how many went.
		/// </summary>
		public int RemoveWhere(Predicate<T> match)
		{
			int removed = _heap.RemoveAll(match);
			if (removed > 0)
			{
				// Rebuild the heap bottom-up from the remaining items.
				for (int i = _heap.Count / 2 - 1; i >= 0; i--)
					SiftDown(i);
			}
			return removed;
		}

		private void SiftUp(int index)
		{
			T item = _heap[index];
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (_comparer.Compare(item, _heap[parent]) >= 0)
					break;
				_heap[index] = _heap[parent];
				index = parent;
			}
			_heap[index] = item;
		}

		private void SiftDown(int index)
		{
			T item = _heap[index];
			int count = _heap.Count;
			while (true)
			{
				int child = index * 2 + 1;
				if (child >= count)
					break;
				if (child + 1 < count && _comparer.Compare(_heap[child + 1], _heap[child]) < 0)
					child++;
				if (_comparer.Compare(_heap[child], item) >= 0)
					break;
				_heap[index] = _heap[child];
				index = child;
			}
			_heap[index] = item;
		}
	}
}

using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Base for lists that only need to supply Count, the indexer, Insert, RemoveAt and Clear.
	/// </summary>
	public abstract class ListBase<T> : IList<T>
	{
		public abstract int Count { get; }

		public abstract T this[int index] { get; set; }

		public abstract void Insert(int index, T item);

		public abstract void RemoveAt(int index);

		public abstract void Clear();

		/// <summary>
		/// Appends at the end.
		/// </summary>
		public virtual void Add(T item)
		{
			Insert(Count, item);
		}

		public virtual int IndexOf(T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				if (comparer.Equals(this[i], item))
					return i;
			}
			return -1;
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Removes the first occurrence; returns false if the item is not in the list.
		/// </summary>
		public virtual bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			int count = Count;
			for (int i = 0; i < count; i++)
				array[arrayIndex + i] = this[i];
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Walks by index.
		/// </summary>
		public virtual IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

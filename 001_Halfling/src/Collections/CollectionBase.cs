using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Base for collections that only need to supply Count, Add, Remove, Clear and enumeration.
	/// </summary>
	public abstract class CollectionBase<T> : ICollection<T>
	{
		public abstract int Count { get; }

		public abstract void Add(T item);

		public abstract bool Remove(T item);

		public abstract void Clear();

		public abstract IEnumerator<T> GetEnumerator();

		/// <summary>
		/// Linear search with the default equality comparer; subclasses with faster lookup override it.
		/// </summary>
		public virtual bool Contains(T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			foreach (T t in this)
			{
				if (comparer.Equals(t, item))
					return true;
			}
			return false;
		}

		public virtual void CopyTo(T[] array, int arrayIndex)
		{
			foreach (T t in this)
				array[arrayIndex++] = t;
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (T t in items)
				Add(t);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

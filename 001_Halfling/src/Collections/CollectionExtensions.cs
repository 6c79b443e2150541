using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Extension methods for sequences and lists.
	/// </summary>
	public static class CollectionExtensions
	{
		/// <summary>
		/// True if the sequence has no items; reads at most one.
		/// </summary>
		public static bool IsEmpty<T>(this IEnumerable<T> items)
		{
			using (IEnumerator<T> e = items.GetEnumerator())
				return !e.MoveNext();
		}

		/// <summary>
		/// Walks a list from its last item to its first.
		/// </summary>
		public static IEnumerable<T> Backwards<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i >= 0; i--)
				yield return list[i];
		}

		/// <summary>
		/// The first item that matches, or the default value if none does.
		/// </summary>
		public static T Find<T>(this IEnumerable<T> items, Predicate<T> match)
		{
			foreach (T item in items)
			{
				if (match(item))
					return item;
			}
			return default(T);
		}
	}
}

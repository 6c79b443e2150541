using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Small search helpers.
	/// </summary>
	public static class Algorithms
	{
		/// <summary>
		/// Index of the first element equal to the item by the default equality comparer, or -1.
		/// </summary>
		public static int IndexOf<T>(IList<T> list, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < list.Count; i++)
			{
				if (comparer.Equals(list[i], item))
					return i;
			}
			return -1;
		}
	}
}

using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A table of flags by integer index (such as packet ids already seen); unset indices are
	/// false.
	/// </summary>
	public class BoolTable
	{
		private readonly HashSet<int> _set = new HashSet<int>();

		public bool this[int index]
		{
			get { return _set.Contains(index); }
			set
			{
				if (value)
					_set.Add(index);
				else
					_set.Remove(index);
			}
		}
	}
}

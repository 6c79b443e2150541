using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Halfling.Collections
{
	/// <summary>
	/// A dictionary of value lists. Each key's values are kept in insertion order; if duplicate
	/// values are not allowed, adding a value already under a key does nothing.
	/// </summary>
	public class MultiDictionary<TKey, TValue> : MultiDictionaryBase<TKey, TValue>
	{
		private readonly Dictionary<TKey, List<TValue>> _lists = new Dictionary<TKey, List<TValue>>();
		private readonly bool _allowDuplicateValues;

		public MultiDictionary(bool allowDuplicateValues)
		{
			_allowDuplicateValues = allowDuplicateValues;
		}

		public override int Count
		{
			get { return _lists.Count; }
		}

		public override void Add(TKey key, TValue value)
		{
			List<TValue> list;
			if (!_lists.TryGetValue(key, out list))
			{
				list = new List<TValue>();
				_lists.Add(key, list);
			}
			else if (!_allowDuplicateValues && list.Contains(value))
			{
				return;
			}
			list.Add(value);
		}

		public override bool Remove(TKey key, TValue value)
		{
			List<TValue> list;
			if (!_lists.TryGetValue(key, out list) || !list.Remove(value))
				return false;
			if (list.Count == 0)
				_lists.Remove(key);
			return true;
		}

		public override bool Remove(TKey key)
		{
			return _lists.Remove(key);
		}

		public override void Clear()
		{
			_lists.Clear();
		}

		public override bool ContainsKey(TKey key)
		{
			return _lists.ContainsKey(key);
		}

		/// <summary>
		/// Gives a read-only view of the key's values.
		/// </summary>
		public override bool TryGetValue(TKey key, out ICollection<TValue> values)
		{
			List<TValue> list;
			if (_lists.TryGetValue(key, out list))
			{
				values = new ReadOnlyCollection<TValue>(list);
				return true;
			}
			values = null;
			return false;
		}

		public override IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
		{
			foreach (KeyValuePair<TKey, List<TValue>> pair in _lists)
				yield return new KeyValuePair<TKey, ICollection<TValue>>(pair.Key, new ReadOnlyCollection<TValue>(pair.Value));
		}

		/// <summary>
		/// Copies the keys and value lists; the values themselves are shared.
		/// </summary>
		public MultiDictionary<TKey, TValue> Clone()
		{
			MultiDictionary<TKey, TValue> clone = new MultiDictionary<TKey, TValue>(_allowDuplicateValues);
			foreach (KeyValuePair<TKey, List<TValue>> pair in _lists)
				clone._lists.Add(pair.Key, new List<TValue>(pair.Value));
			return clone;
		}
	}
}

using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Base for dictionaries that only need to supply Count, TryGetValue, Add, Remove, Clear, the
	/// indexer's setter and enumeration. Keys and Values are live read-only views.
	/// </summary>
	public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
	{
		/// <summary>
		/// Created once in the constructor and handed out by every Keys and Values call. They read
		/// the dictionary live, so they never go stale.
		/// </summary>
		private readonly KeysCollection _keys;
		private readonly ValuesCollection _values;

		protected DictionaryBase()
		{
			// The views only keep the reference and read nothing here, so passing this before a
			// derived constructor has run reads no unset state.
			_keys = new KeysCollection(this);
			_values = new ValuesCollection(this);
		}

		public abstract int Count { get; }

		public abstract bool TryGetValue(TKey key, out TValue value);

		public abstract void Add(TKey key, TValue value);

		public abstract bool Remove(TKey key);

		public abstract void Clear();

		public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

		protected abstract void SetValue(TKey key, TValue value);

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				// A missing key throws rather than returning a default. Use TryGetValue where
				// absence is expected.
				if (!TryGetValue(key, out value))
					throw new KeyNotFoundException("The key '" + key + "' is not in the dictionary.");
				return value;
			}
			set { SetValue(key, value); }
		}

		/// <summary>
		/// Virtual so a subclass can answer without fetching the value.
		/// </summary>
		public virtual bool ContainsKey(TKey key)
		{
			TValue value;
			return TryGetValue(key, out value);
		}

		public ICollection<TKey> Keys
		{
			get { return _keys; }
		}

		public ICollection<TValue> Values
		{
			get { return _values; }
		}

		/// <summary>
		/// Always false: the dictionary accepts changes, even though its Keys and Values views
		/// report read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		/// <summary>
		/// A pair counts as present only when the key is found and its value is equal under the
		/// default comparer.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			TValue value;
			return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			// Removes only when the value matches too. A key holding another value is left in
			// place and false is returned.
			return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
		}

		/// <summary>
		/// Writes pairs in enumeration order from arrayIndex onward. An array too short throws at
		/// the first write past its end.
		/// </summary>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (KeyValuePair<TKey, TValue> pair in this)
				array[arrayIndex++] = pair;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Live read-only view of a dictionary's keys. It reads the dictionary through its pairs,
		/// so a dictionary may return it from its own Keys property.
		/// </summary>
		public sealed class KeysCollection : ICollection<TKey>
		{
			private readonly IDictionary<TKey, TValue> _dictionary;

			public KeysCollection(IDictionary<TKey, TValue> dictionary)
			{
				if (dictionary == null)
					throw new ArgumentNullException("dictionary");
				_dictionary = dictionary;
			}

			public int Count
			{
				get { return _dictionary.Count; }
			}

			public bool IsReadOnly
			{
				get { return true; }
			}

			/// <summary>
			/// Goes through ContainsKey, so it costs a key lookup rather than a scan.
			/// </summary>
			public bool Contains(TKey key)
			{
				return _dictionary.ContainsKey(key);
			}

			public void CopyTo(TKey[] array, int arrayIndex)
			{
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
					array[arrayIndex++] = pair.Key;
			}

			public IEnumerator<TKey> GetEnumerator()
			{
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
					yield return pair.Key;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Changes through the view always throw; change the dictionary instead.
			/// </summary>
			void ICollection<TKey>.Add(TKey item)
			{
				throw new NotSupportedException("The key collection is read-only.");
			}

			bool ICollection<TKey>.Remove(TKey item)
			{
				throw new NotSupportedException("The key collection is read-only.");
			}

			void ICollection<TKey>.Clear()
			{
				throw new NotSupportedException("The key collection is read-only.");
			}
		}

		/// <summary>
		/// Live read-only view of a dictionary's values, read through its pairs.
		/// </summary>
		public sealed class ValuesCollection : ICollection<TValue>
		{
			private readonly IDictionary<TKey, TValue> _dictionary;

			public ValuesCollection(IDictionary<TKey, TValue> dictionary)
			{
				if (dictionary == null)
					throw new ArgumentNullException("dictionary");
				_dictionary = dictionary;
			}

			public int Count
			{
				get { return _dictionary.Count; }
			}

			public bool IsReadOnly
			{
				get { return true; }
			}

			/// <summary>
			/// Values are not indexed, so this scans every pair. The default comparer handles null
			/// values.
			/// </summary>
			public bool Contains(TValue value)
			{
				EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
				{
					if (comparer.Equals(pair.Value, value))
						return true;
				}
				return false;
			}

			public void CopyTo(TValue[] array, int arrayIndex)
			{
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
					array[arrayIndex++] = pair.Value;
			}

			public IEnumerator<TValue> GetEnumerator()
			{
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
					yield return pair.Value;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			void ICollection<TValue>.Add(TValue item)
			{
				throw new NotSupportedException("The value collection is read-only.");
			}

			bool ICollection<TValue>.Remove(TValue item)
			{
				throw new NotSupportedException("The value collection is read-only.");
			}

			void ICollection<TValue>.Clear()
			{
				throw new NotSupportedException("The value collection is read-only.");
			}
		}
	}
}

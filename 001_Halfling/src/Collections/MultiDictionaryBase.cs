using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A dictionary that maps each key to a collection of values.
	/// </summary>
	public abstract class MultiDictionaryBase<TKey, TValue> : DictionaryBase<TKey, ICollection<TValue>>
	{
		/// <summary>
		/// Adds one value under the key, creating the key if needed.
		/// </summary>
		public abstract void Add(TKey key, TValue value);

		/// <summary>
		/// Removes one value from under the key; the key goes when its last value goes.
		/// </summary>
		public abstract bool Remove(TKey key, TValue value);

		/// <summary>
		/// Adds every value of the collection under the key.
		/// </summary>
		public override void Add(TKey key, ICollection<TValue> values)
		{
			foreach (TValue value in values)
				Add(key, value);
		}

		protected override void SetValue(TKey key, ICollection<TValue> values)
		{
			Remove(key);
			Add(key, values);
		}
	}
}

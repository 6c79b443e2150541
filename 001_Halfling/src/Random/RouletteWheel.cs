using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Random
{
	/// <summary>
	/// Represents a list of weighted objects. Objects can be randomly selected based on their weights.
	/// </summary>
	/// <typeparam name="T">The type of the objects in the list.</typeparam>
	/// <example>
	/// <code>
	///	RouletteWheel&lt;string&gt; wheel = new RouletteWheel&lt;string&gt; ();
	///	wheel.Add(new WeightedObject&lt;string&gt; ("cheese", 50));
	///	wheel.Add(new WeightedObject&lt;string&gt; ("rotten chicken", 25));
	///	wheel.Add(new WeightedObject&lt;string&gt; ("unicorns", 15));
	///	wheel.Add(new WeightedObject&lt;string&gt; ("man that is a rabbit", 10));
	///	IRand rand = new CurranRand ();
	///	Console.WriteLine (wheel.PickRandom(rand).Object);
	/// </code>
	/// </example>
	public class RouletteWheel<T> : CollectionBase<WeightedObject<T>>
	{
		#region Overrides

		/// <summary>
		/// Gets the number of elements contained in the RouletteWheel.
		/// </summary>
		public override int Count
		{
			get
			{
				return _objects.Count;
			}
		}

		#region IEnumerable

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public override IEnumerator<WeightedObject<T>> GetEnumerator()
		{
			return _objects.GetEnumerator();
		}

		#endregion

		#region ICollection<WeightedObject<T>>

		/// <summary>
		/// Adds a weighted object to the RouletteWheel.
		/// </summary>
		/// <param name="obj">A weighted object.</param>
		public override void Add(WeightedObject<T> obj)
		{
			// Items with weight 0 are dropped silently, so Count may not grow after an Add.
			if (obj.Weight > 0.0)
			{
				_totalWeight += obj.Weight;
				_objects.Add(obj);
			}
		}

		/// <summary>
		/// Adds an object and its weight to the RouletteWheel.
		/// </summary>
		/// <param name="obj">An object.</param>
		/// <param name="weight">A weight.</param>
		public void Add(T obj, double weight)
		{
			Add(new WeightedObject<T>(obj, weight));
		}

		/// <summary>
		/// Removes all elements from the RouletteWheel.
		/// </summary>
		public override void Clear()
		{
			_objects.Clear();
			_totalWeight = 0.0;
		}

		/// <summary>
		/// Determines whether an element is in the RouletteWheel.
		/// </summary>
		/// <param name="obj">The object to locate in the RouletteWheel.</param>
		/// <param name="weight">The weight of the object to locate in the RouletteWheel.</param>
		/// <returns><strong>true</strong> if obj with weight is found in the RouletteWheel; otherwise, <strong>false</strong>.</returns>
		public bool Contains(T obj, double weight)
		{
			return Contains(new WeightedObject<T>(obj, weight));
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the RouletteWheel.
		/// </summary>
		/// <param name="obj">The weighted object to remove from the RouletteWheel.</param>
		/// <returns><strong>true</strong> if obj is successfully removed; otherwise, <strong>false</strong>.
		/// This method also returns <strong>false</strong> if obj was not found in the RouletteWheel.</returns>
		public override bool Remove(WeightedObject<T> obj)
		{
			if (!_objects.Remove(obj)) return false;
			// Subtracts only after a successful removal, so the total stays the sum of the stored
			// weights.
			_totalWeight -= obj.Weight;
			return true;
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the RouletteWheel.
		/// </summary>
		/// <param name="obj">The object to remove from the RouletteWheel.</param>
		/// <param name="weight">The weight of the object to remove from the RouletteWheel.</param>
		/// <returns><strong>true</strong> if obj is successfully removed; otherwise, <strong>false</strong>.
		/// This method also returns <strong>false</strong> if obj was not found in the RouletteWheel.</returns>
		public bool Remove(T obj, double weight)
		{
			return Remove(new WeightedObject<T>(obj, weight));
		}

		#endregion

		#endregion

		#region GOOD STUFF HAPPENS

		#region Constructors

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public RouletteWheel()
		{
			_objects = new List<WeightedObject<T>>();
		}

		/// <summary>
		/// Constructs a new instance with initial objects.
		/// </summary>
		/// <param name="objects">The initial objects.</param>
		public RouletteWheel(IEnumerable<WeightedObject<T>> objects)
		{
			if (objects == null) throw new ArgumentNullException("objects");
			_objects = new List<WeightedObject<T>>(objects);
			// Unlike Add, this constructor keeps zero-weight items; they add nothing to the total.
			foreach (WeightedObject<T> o in _objects) _totalWeight += o.Weight;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Retrieves a weighted object from the RouletteWheel at random and based on its weight.
		/// </summary>
		/// <param name="rand">A random number generator.</param>
		/// <returns>An object from the RouletteWheel.</returns>
		/// <exception cref="InvalidOperationException">Thrown when the RouletteWheel is empty.</exception>
		public WeightedObject<T> PickRandom(IRand rand)
		{
			if (_objects.Count == 0) throw new InvalidOperationException("The specified RouletteWheel is empty.");
			// Draws a point on [0, total) and walks the cumulative weights. For weights 50, 25,
			// 25, a draw of 60 skips the first item (60 - 50 = 10) and picks the second.
			double roulette = rand.Double(0.0, _totalWeight);
			for (int i = 0; i < _objects.Count; i++)
			{
				// Uses <= so that a draw landing exactly on a boundary goes to the earlier item.
				if (roulette <= _objects[i].Weight) return _objects[i];
				else roulette -= _objects[i].Weight;
			}
			throw new Exception("Internal error: chance not found.");
		}
		#endregion

		#endregion

		#region INTERNAL IMPLEMENTATION

		/// <summary>
		/// Every change to _objects must also update _totalWeight; PickRandom relies on the two
		/// agreeing.
		/// </summary>
		private readonly IList<WeightedObject<T>> _objects;

		private double _totalWeight;

		#endregion
	}
}

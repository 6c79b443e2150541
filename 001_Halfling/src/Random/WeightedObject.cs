using System;

namespace Halfling.Random
{
	/// <summary>
	/// Represents an object paired with a non-negative weight.
	/// </summary>
	/// <typeparam name="T">The type of the object.</typeparam>
	public struct WeightedObject<T>
	{
		/// <summary>
		/// The object.
		/// </summary>
		public readonly T Object;

		/// <summary>
		/// The weight of the object.
		/// </summary>
		public readonly double Weight;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="weight">The weight of the object.</param>
		public WeightedObject(T obj, double weight)
		{
			// A negative weight would make PickRandom's cumulative walk go backwards, so it is
			// rejected here; zero is allowed.
			if (weight < 0.0) throw new ArgumentException("The weight of a WeightedObject may not be negative.");
			Object = obj;
			Weight = weight;
		}
	}
}

namespace Halfling.Geometry
{
	/// <summary>
	/// A shape that can be tested against any other shape. Shapes are closed sets: touching
	/// counts as intersecting, and the distance between intersecting shapes is zero.
	/// </summary>
	public interface IShape
	{
		bool Contains(IShape s);

		bool IntersectsWith(IShape s);

		/// <summary>
		/// Returns the common part of both shapes, or null when they do not meet.
		/// </summary>
		IShape FindIntersection(IShape s);

		double DistanceTo(IShape s);

		double DistanceSquaredTo(IShape s);
	}
}

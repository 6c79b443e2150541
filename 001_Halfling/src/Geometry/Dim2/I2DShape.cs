namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A shape in the plane. Each test is true only when every point of the shape lies strictly
	/// on that side (Y grows downward, so "above" means a smaller Y).
	/// </summary>
	public interface I2DShape : IShape
	{
		bool IsLeftOf(double x);

		bool IsRightOf(double x);

		bool IsAbove(double y);

		bool IsBelow(double y);
	}
}

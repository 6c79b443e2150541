namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// Tests a shape against a rectangle, e.g. for containment or intersection.
	/// </summary>
	public delegate bool ShapeRelationTester(IShape pos, Rect rect);
}

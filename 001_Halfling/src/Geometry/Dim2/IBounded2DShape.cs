namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A plane shape of finite extent.
	/// </summary>
	public interface IBounded2DShape : I2DShape
	{
		/// <summary>
		/// The smallest axis-aligned rectangle holding the whole shape.
		/// </summary>
		Rect BoundingRect { get; }
	}
}

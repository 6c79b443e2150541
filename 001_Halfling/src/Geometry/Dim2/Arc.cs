using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A range of headings: from NearEdge, turning toward increasing radians by Width.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Arc
	{
		[Serial]
		[PortableHash]
		public Direction NearEdge;

		/// <summary>
		/// The span in radians.
		/// </summary>
		[Serial]
		[PortableHash]
		public double Width;

		public Arc(Direction nearEdge, double width)
		{
			NearEdge = nearEdge;
			Width = width;
		}
	}
}

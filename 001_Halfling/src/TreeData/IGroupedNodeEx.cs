namespace Halfling.TreeData
{
	/// <summary>
	/// A grouped node that may end with an optional ';'.
	/// </summary>
	public interface IGroupedNodeEx : IGroupedNode
	{
		bool HasTerminatingSemicolon { get; set; }
	}
}

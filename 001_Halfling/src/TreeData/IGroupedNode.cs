namespace Halfling.TreeData
{
	/// <summary>
	/// A node held by name in a group.
	/// </summary>
	public interface IGroupedNode : INode
	{
	}
}

namespace Halfling.TreeData
{
	/// <summary>
	/// A node held by position in a list.
	/// </summary>
	public interface IListedNode : INode
	{
	}
}

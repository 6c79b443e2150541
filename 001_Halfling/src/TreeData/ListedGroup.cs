namespace Halfling.TreeData
{
	/// <summary>
	/// A { } group as an item of a list.
	/// </summary>
	public class ListedGroup : GroupEx, IListedNode
	{
		internal ListedGroup(List parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
			: base(parent, colon, inheritenceList, beginBracket, tok)
		{
		}
	}
}

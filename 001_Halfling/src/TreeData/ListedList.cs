namespace Halfling.TreeData
{
	/// <summary>
	/// A list as an item of a list.
	/// </summary>
	public class ListedList : List, IListedNode
	{
		internal ListedList(List parent, Token beginBracket, Tokenizer tok)
			: base(parent, beginBracket, tok)
		{
		}
	}
}

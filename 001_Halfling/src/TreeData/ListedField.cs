namespace Halfling.TreeData
{
	/// <summary>
	/// A value as an item of a list.
	/// </summary>
	public class ListedField : Field, IListedNode
	{
		internal ListedField(List parent, Token value)
			: base(parent, value)
		{
		}

		public override void Format(IFormatter formatter)
		{
			// A listed value has no spacing of its own: the list formats the spacing around it.
		}
	}
}

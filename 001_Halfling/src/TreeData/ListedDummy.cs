using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// A placeholder item of a list, written '?'.
	/// </summary>
	public class ListedDummy : Dummy, IListedNode
	{
		private Token questionMark;

		internal ListedDummy(List parent, Token questionMark)
			: base(parent)
		{
			this.questionMark = questionMark;
		}

		public override string GetDefiningText()
		{
			return questionMark;
		}

		public override string GetSignificantText()
		{
			return questionMark;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write((string)questionMark);
		}

		public override void Format(IFormatter formatter)
		{
			// A placeholder item has no spacing of its own: the list formats the spacing around it.
		}
	}
}

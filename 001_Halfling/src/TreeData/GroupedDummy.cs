/*
 * Keeps a group's placeholder child as its name, the spacing after it and the ';', and rebuilds
 * its text by joining the three tokens.
 */
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// A named placeholder, "Name;": the name is taken but holds nothing.
	/// </summary>
	public class GroupedDummy : Dummy, IGroupedNode
	{
		private Token name;
		/// <summary>
		/// Spacing or comments before the ';'. It is left out of the significant text, so "A ;" and
		/// "A;" match, and it is the only token a formatter changes.
		/// </summary>
		private Token insignificant1;
		private Token semicolon;

		internal GroupedDummy(Group parent, Token name, Token insignificant1, Token semicolon)
			: base(parent)
		{
			this.name = name;
			this.insignificant1 = insignificant1;
			this.semicolon = semicolon;
		}

		public new string Name
		{
			get { return name; }
		}

		public override string GetDefiningText()
		{
			return (string)name + (string)insignificant1 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			return (string)name + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			formatter.Format(this, ref insignificant1);
		}
	}
}

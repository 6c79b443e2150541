/*
 * Keeps a named field of a group as the tokens around its value: name, spacing, '=', spacing, then
 * trailing spacing and an optional ';'. Text is rebuilt by joining them around the value Field
 * holds.
 */
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// A named field: "Name = value", with an optional ';'.
	/// </summary>
	public class GroupedField : Field, IGroupedNodeEx
	{
		private Token name;
		private Token insignificant1;
		private Token equals;
		private Token insignificant2;
		private Token insignificant3;
		private Token semicolon;

		internal GroupedField(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2,
			Token value, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, value)
		{
			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;
			// Reads the trailing spacing and ';' after the value. Any pair read ahead comes back
			// in out1 and out2, and parseMembers resumes from it when out2 is not null.
			readSemicolon(tok, out insignificant3, out semicolon, out out1, out out2);
		}

		public new string Name
		{
			get { return name; }
		}

		bool IGroupedNodeEx.HasTerminatingSemicolon { get { return ((string)semicolon == ";"); } set { semicolon = value ? ";" : ""; } }

		public override string GetDefiningText()
		{
			return (string)name + (string)insignificant1 + (string)equals + (string)insignificant2
				+ base.GetDefiningText() + (string)insignificant3 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			return (string)name + (string)equals + base.GetSignificantText() + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write(GetDefiningText());
		}

		public override void Format(IFormatter formatter)
		{
			// The formatter sees the ';' only as a flag, so it can add or drop it but never put
			// other text there.
			bool includeSemicolon = ((string)semicolon == ";");
			formatter.Format(this, ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref includeSemicolon);
			semicolon = includeSemicolon ? ";" : "";
		}
	}
}

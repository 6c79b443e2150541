using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// A named group that keeps every token of its source text (name, surrounding insignificant
	/// tokens, optional "=", the body held by the base class, and an optional trailing semicolon),
	/// so the text can be written back unchanged.
	/// </summary>
	public class GroupedGroup : GroupEx, IGroupedNodeEx
	{
		private Group parent;
		private Token name;
		private Token insignificant1;
		private Token equals;
		private Token insignificant2;
		private Token insignificant3;
		private Token semicolon;

		public event EventHandler<EventArgs> NameChanged;

		/// <summary>
		/// Internal. Do not use.
		/// </summary>
		internal GroupedGroup(Group parent, Token name, Token insignificant1, Token equals,
			Token insignificant2, Token colon, InheritenceList inheritenceList, Token beginBracket,
			Tokenizer tok, out Token out1, out Token out2)
			: base(parent, colon, inheritenceList, beginBracket, tok)
		{
			this.parent = parent;

			if (!name.IsIdentifier)
				throw new Exception("Internal error: The specified name token is not an identifier.");
			if (!insignificant1.IsInsignificant)
				throw new Exception("Internal error: The specified insignificant1 token is not insignificant.");
			// An empty equals token means the source had no "=" between the name and the body.
			if ((string)equals != "=" && (string)equals != "")
				throw new Exception("Internal error: The specified equals token is not an equals sign or an empty string.");
			if (!insignificant2.IsInsignificant)
				throw new Exception("Internal error: The specified insignificant2 token is not insignificant.");

			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;
			// readSemicolon fills insignificant3 and semicolon from the tokenizer after the body
			// and also sets the caller's out1 and out2.
			readSemicolon(tok, out insignificant3, out semicolon, out out1, out out2);
		}

		/// <summary>
		/// Internal. Do not use.
		/// </summary>
		internal GroupedGroup(Group parent, BinaryReader reader)
			: base(parent, reader)
		{
			this.parent = parent;
			// The strings are read in the order writeToCache writes them, after the base data, so
			// the two methods must stay in step.
			name = reader.ReadString();
			insignificant1 = reader.ReadString();
			equals = reader.ReadString();
			insignificant2 = reader.ReadString();
			insignificant3 = reader.ReadString();
			semicolon = reader.ReadString();
		}

		public override string GetDefiningText()
		{
			// The pieces are concatenated in source order, so parsed text comes back exactly as
			// read.
			return (string)name + (string)insignificant1 + (string)equals + (string)insignificant2
				+ base.GetDefiningText() + (string)insignificant3 + (string)semicolon;
		}

		public override string GetSignificantText()
		{
			// Only the insignificant tokens are dropped, so the name, "=" and semicolon still
			// appear when present.
			return (string)name + (string)equals + base.GetSignificantText() + (string)semicolon;
		}

		public override void WriteTo(TextWriter stream)
		{
			stream.Write((string)name);
			stream.Write((string)insignificant1);
			stream.Write((string)equals);
			stream.Write((string)insignificant2);
			base.WriteTo(stream);
			stream.Write((string)insignificant3);
			stream.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			base.Format(formatter);
			// The formatter receives the semicolon as a flag and may change it along with the
			// three insignificant tokens; the flag is turned back into ";" or "".
			bool includeSemicolon = ((string)semicolon == ";");
			formatter.Format(this, ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref includeSemicolon);
			semicolon = includeSemicolon ? ";" : "";
		}

		public string Name
		{
			get { return (string)name; }
			set
			{
				// The name is checked first, then the parent is told; only after both succeed is
				// the field replaced and NameChanged raised.
				if (value != (string)name)
				{
					Token t = value;
					if (!t.IsIdentifier)
						throw new ArgumentException("The specified name \"" + (string)t + "\" is not a valid identifier.");
					parent.renameChild((string)name, value);
					name = t;
					invokeNameChanged();
				}
			}
		}

		public Group Parent { get { return parent; } }

		bool IGroupedNodeEx.HasTerminatingSemicolon { get { return ((string)semicolon == ";"); } set { semicolon = value ? ";" : ""; } }

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			// The cast throws if the new parent is not a Group.
			this.parent = (Group)parent;
		}

		internal override void writeToCache(BinaryWriter writer)
		{
			// The base data goes first, matching the reading constructor.
			base.writeToCache(writer);
			writer.Write((string)name);
			writer.Write((string)insignificant1);
			writer.Write((string)equals);
			writer.Write((string)insignificant2);
			writer.Write((string)insignificant3);
			writer.Write((string)semicolon);
		}

		private void invokeNameChanged()
		{
			if (NameChanged != null)
				NameChanged(this, EventArgs.Empty);
		}
	}
}

using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halfling.TreeData
{
	/// <summary>
	/// A group written as "{ ... }", optionally after ": Base1, Base2" naming the groups whose
	/// children it inherits.
	/// </summary>
	public abstract class GroupEx : Group
	{
		private Token colon;
		private InheritenceList inheritenceList;
		private Token beginBracket;

		/// <summary>
		/// Reads the members after the '{' up to and including the '}'.
		/// </summary>
		internal GroupEx(Parent parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
			: base(parent)
		{
			init(colon, inheritenceList, beginBracket, tok);
		}

		/// <summary>
		/// Reads a group that writeToCache wrote.
		/// </summary>
		internal GroupEx(Parent parent, BinaryReader reader)
			: base(parent)
		{
			Tokenizer tok = textTokenizer(reader.ReadString());
			Token insignificant, t;
			readPair(tok, out insignificant, out t);
			if ((string)t == ":")
			{
				Token bracket;
				InheritenceList list = new InheritenceList(this, tok, out bracket);
				init(t, list, bracket, tok);
			}
			else if ((string)t == "{")
				init("", new InheritenceList(), t, tok);
			else
				throw parseError(t);
		}

		public override string GetDefiningText()
		{
			StringWriter writer = new StringWriter();
			writeGroup(writer);
			return writer.ToString();
		}

		public override string GetSignificantText()
		{
			return (string)colon + inheritenceList.getSignificantText() + (string)beginBracket + base.GetSignificantText() + "}";
		}

		public override void WriteTo(TextWriter stream)
		{
			writeGroup(stream);
		}

		public override void Format(IFormatter formatter)
		{
			base.Format(formatter);
			inheritenceList.format(formatter);
		}

		internal override void writeToCache(BinaryWriter writer)
		{
			StringWriter text = new StringWriter();
			writeGroup(text);
			writer.Write(text.ToString());
		}

		internal override IList<Group> getBases()
		{
			IList<string> paths = inheritenceList.paths;
			if (paths.Count == 0)
				return base.getBases();
			List<Group> bases = new List<Group>(paths.Count);
			foreach (string path in paths)
				bases.Add(findBase(path));
			return bases;
		}

		private void init(Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
		{
			this.colon = colon;
			this.inheritenceList = inheritenceList;
			this.beginBracket = beginBracket;

			List<Token> befores = new List<Token>();
			Token parsedTail;
			List<Node> nodes = parseMembers(tok, false, befores, new HashSet<string>(), out parsedTail);
			insertLocal(0, nodes, befores);
			tail = parsedTail;
		}

		private void writeGroup(TextWriter stream)
		{
			stream.Write((string)colon);
			inheritenceList.writeTo(stream);
			stream.Write((string)beginBracket);
			writeBody(stream);
			stream.Write("}");
		}

		/// <summary>
		/// Looks a base up by its path from the enclosing parent outwards, so the nearest
		/// group of that name wins; a path starting with '/' is taken from the root.
		/// </summary>
		private Group findBase(string path)
		{
			INode found;
			if (path.StartsWith("/"))
			{
				if (root.TryFindAtPath(path, out found) && found != this && found is Group)
					return (Group)found;
			}
			else
			{
				for (Parent scope = Parent; scope != null; scope = scope.Parent)
					if (scope.TryFindAtPath(path, out found) && found != this && found is Group)
						return (Group)found;
			}
			throw new TreeNavigateException("The group \"" + path + "\" that the group at path \"" + FullPath + "\" inherits from was not found.");
		}
	}
}

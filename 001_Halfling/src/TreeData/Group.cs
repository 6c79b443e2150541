using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Halfling.Parsing;

namespace Halfling.TreeData
{
	/// <summary>
	/// A node whose children have names: a { } group or a whole file. A group may inherit the
	/// children of other groups (see GroupEx); a child of its own with the same name hides them.
	/// </summary>
	public abstract class Group : Parent
	{
		private static readonly IList<Group> noBases = new Group[0];

		/// <summary>
		/// The groups whose inherited children this thread is looking through, to stop cycles.
		/// </summary>
		[ThreadStatic]
		private static List<Group> resolving;

		private readonly Dictionary<string, Node> names = new Dictionary<string, Node>();

		internal Group(Parent parent)
			: base(parent)
		{
		}

		public bool Contains(string name)
		{
			INode child;
			return tryGetChild(name, out child);
		}

		public new IGroupedNode this[string name]
		{
			get { return (IGroupedNode)base[name]; }
		}

		/// <summary>
		/// Puts a group with placeholders ("Name;") for the given children in the place of the node.
		/// A group without a parent (such as a file) is emptied and filled in place instead.
		/// </summary>
		public static Group Replace(INode node, string[] childNames)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (childNames == null)
				throw new ArgumentNullException("childNames");

			if (node.Parent == null)
			{
				Group group = node as Group;
				if (group == null)
					throw new ArgumentException("A node without a parent can only be refilled if it is a group.", "node");
				group.resetLocal(childNames);
				return group;
			}

			string body = childNames.Length == 0 ? "{}" : "{ " + placeholders(childNames, " ") + " }";
			string text = node is IGroupedNode ? node.Name + " " + body + terminator(node) : body;
			return (Group)node.Parent.LocalChildren.Replace(node, text)[0];
		}

		internal void renameChild(string oldName, string newName)
		{
			if (names.ContainsKey(newName))
				throw new ArgumentException("There is already a node named \"" + newName + "\" at path \"" + FullPath + "\".");
			Node node = names[oldName];
			names.Remove(oldName);
			names.Add(newName, node);
		}

		public override string GetDefiningText()
		{
			StringWriter writer = new StringWriter();
			writeBody(writer);
			return writer.ToString();
		}

		public override string GetSignificantText()
		{
			StringBuilder text = new StringBuilder();
			foreach (Node child in local)
				text.Append(child.GetSignificantText());
			return text.ToString();
		}

		public override void WriteTo(TextWriter stream)
		{
			writeBody(stream);
		}

		public override void Format(IFormatter formatter)
		{
			formatter.Format(this, before, ref tail);
			foreach (Node child in local)
				child.Format(formatter);
		}

		/// <summary>
		/// Writes the children with their spacing, without brackets.
		/// </summary>
		internal void writeBody(TextWriter stream)
		{
			for (int i = 0; i < local.Count; i++)
			{
				stream.Write((string)before[i]);
				local[i].WriteTo(stream);
			}
			stream.Write((string)tail);
		}

		/// <summary>
		/// The groups this one inherits from, in the order they are listed.
		/// </summary>
		internal virtual IList<Group> getBases()
		{
			return noBases;
		}

		internal override bool tryGetChild(string key, out INode child)
		{
			Node node;
			if (names.TryGetValue(key, out node))
			{
				child = node;
				return true;
			}

			child = null;
			IList<Group> bases = getBases();
			if (bases.Count == 0)
				return false;

			enterBases();
			try
			{
				foreach (Group baseGroup in bases)
					if (baseGroup.tryGetChild(key, out child))
						return true;
				return false;
			}
			finally
			{
				leaveBases();
			}
		}

		internal override int childCount
		{
			get { return getBases().Count == 0 ? local.Count : allChildren().Count; }
		}

		internal override INode childAt(int index)
		{
			return getBases().Count == 0 ? local[index] : allChildren()[index];
		}

		internal override INode makeChild(string key)
		{
			if (!((Token)key).IsIdentifier)
				return null;
			return addText(key + " {}")[0];
		}

		internal override IList<INode> addText(string text)
		{
			List<Token> befores = new List<Token>();
			Token parsedTail;
			List<Node> nodes = parseText(text, befores, new HashSet<string>(names.Keys), out parsedTail);

			if (nodes.Count > 0 && ((string)befores[0]).Length == 0 && local.Count > 0)
				befores[0] = separator();
			insertLocal(local.Count, nodes, befores);
			if (!isPlainSpace(parsedTail))
				tail = joinSpacing(parsedTail, tail);
			return nodes.ConvertAll<INode>(n => n);
		}

		internal override IList<INode> replaceText(Node old, string text)
		{
			int index = local.IndexOf(old);
			string oldName = old.Name;
			HashSet<string> taken = new HashSet<string>(names.Keys);
			taken.Remove(oldName);

			List<Token> befores = new List<Token>();
			Token parsedTail;
			List<Node> nodes = parseText(text, befores, taken, out parsedTail);

			Token oldBefore = before[index];
			local.RemoveAt(index);
			before.RemoveAt(index);
			names.Remove(oldName);
			old.setParent(null);

			if (nodes.Count > 0)
				befores[0] = joinSpacing(oldBefore, befores[0]);
			else
				parsedTail = joinSpacing(oldBefore, parsedTail);
			insertLocal(index, nodes, befores);

			int next = index + nodes.Count;
			if (next < local.Count)
				before[next] = joinSpacing(parsedTail, before[next]);
			else
				tail = joinSpacing(parsedTail, tail);
			return nodes.ConvertAll<INode>(n => n);
		}

		/// <summary>
		/// Reads grouped members up to the closing '}' (which it takes) or, with toEnd, to the end
		/// of the text. The names in taken are in use; each new name is added to it.
		/// </summary>
		internal List<Node> parseMembers(Tokenizer tok, bool toEnd, List<Token> befores, HashSet<string> taken, out Token parsedTail)
		{
			List<Node> nodes = new List<Node>();
			Token insignificant, t;
			readPair(tok, out insignificant, out t);
			while (true)
			{
				if (toEnd ? t.IsEndOfFile : (string)t == "}")
				{
					parsedTail = insignificant;
					return nodes;
				}
				if (!t.IsIdentifier)
					throw parseError(t);
				if (!taken.Add(t))
					throw parseError("The name \"" + (string)t + "\" is used twice", t);

				Token out1, out2;
				nodes.Add(parseMember(t, tok, out out1, out out2));
				befores.Add(insignificant);
				if (out2 != null)
				{
					insignificant = out1;
					t = out2;
				}
				else
				{
					readPair(tok, out insignificant, out t);
				}
			}
		}

		/// <summary>
		/// Adds parsed nodes to this group's own children.
		/// </summary>
		internal void insertLocal(int index, List<Node> nodes, List<Token> befores)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				local.Insert(index + i, nodes[i]);
				before.Insert(index + i, befores[i]);
				names.Add(nodes[i].Name, nodes[i]);
			}
		}

		private Node parseMember(Token name, Tokenizer tok, out Token out1, out Token out2)
		{
			Token insignificant1, t;
			readPair(tok, out insignificant1, out t);
			if ((string)t == ";")
			{
				out1 = null;
				out2 = null;
				return new GroupedDummy(this, name, insignificant1, t);
			}

			Token equals = "", insignificant2 = "";
			if ((string)t == "=")
			{
				equals = t;
				readPair(tok, out insignificant2, out t);
			}

			if ((string)t == ":")
			{
				Token beginBracket;
				InheritenceList inheritenceList = new InheritenceList(this, tok, out beginBracket);
				return new GroupedGroup(this, name, insignificant1, equals, insignificant2, t, inheritenceList, beginBracket, tok, out out1, out out2);
			}
			if ((string)t == "{")
				return new GroupedGroup(this, name, insignificant1, equals, insignificant2, "", new InheritenceList(), t, tok, out out1, out out2);
			if ((string)t == "[")
				return new GroupedList(this, name, insignificant1, equals, insignificant2, t, tok, out out1, out out2);
			if ((string)equals == "=" && isValue(t))
				return new GroupedField(this, name, insignificant1, equals, insignificant2, t, tok, out out1, out out2);
			throw parseError(t);
		}

		private List<Node> parseText(string text, List<Token> befores, HashSet<string> taken, out Token parsedTail)
		{
			try
			{
				return parseMembers(textTokenizer(text), true, befores, taken, out parsedTail);
			}
			catch (TokenizeException e)
			{
				throw parseError(e);
			}
		}

		/// <summary>
		/// Spacing for a child appended after the others: the spacing the last one has, if that is
		/// plain, else a line break in a file and a space in a { } group.
		/// </summary>
		private Token separator()
		{
			Token last = before[local.Count - 1];
			if (((string)last).Length > 0 && isPlainSpace(last))
				return last;
			return this is TreeFile ? "\n" : " ";
		}

		private void resetLocal(string[] childNames)
		{
			Token leading = local.Count > 0 ? before[0] : new Token("");
			foreach (Node child in local)
				child.setParent(null);
			local.Clear();
			before.Clear();
			names.Clear();

			if (childNames.Length > 0)
			{
				addText(placeholders(childNames, this is TreeFile ? "\n" : " "));
				before[0] = joinSpacing(leading, before[0]);
			}
		}

		private static string placeholders(string[] childNames, string separator)
		{
			StringBuilder text = new StringBuilder();
			foreach (string childName in childNames)
			{
				if (text.Length > 0)
					text.Append(separator);
				text.Append(childName).Append(';');
			}
			return text.ToString();
		}

		/// <summary>
		/// Own children in order, then each inherited child whose name is not taken yet.
		/// </summary>
		private List<INode> allChildren()
		{
			List<INode> result = new List<INode>(local);
			HashSet<string> seen = new HashSet<string>(names.Keys);
			enterBases();
			try
			{
				foreach (Group baseGroup in getBases())
				{
					int count = baseGroup.childCount;
					for (int i = 0; i < count; i++)
					{
						INode child = baseGroup.childAt(i);
						if (seen.Add(child.Name))
							result.Add(child);
					}
				}
			}
			finally
			{
				leaveBases();
			}
			return result;
		}

		private void enterBases()
		{
			if (resolving == null)
				resolving = new List<Group>();
			if (resolving.Contains(this))
				throw new TreeNavigateException("The group at path \"" + FullPath + "\" inherits from itself.");
			resolving.Add(this);
		}

		private void leaveBases()
		{
			resolving.Remove(this);
		}
	}
}

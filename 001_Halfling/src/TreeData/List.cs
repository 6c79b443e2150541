using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Halfling.Parsing;

namespace Halfling.TreeData
{
	/// <summary>
	/// A node whose children have positions: "[ item, item ]". Items are fields, { } groups,
	/// lists and '?' placeholders; a comma after the last item is allowed.
	/// </summary>
	public abstract class List : Parent
	{
		/// <summary>
		/// The '[' token, kept so the list writes back with the bracket exactly as it was read.
		/// </summary>
		private Token beginBracket;

		/// <summary>
		/// The spacing between each item and its comma, and the comma ("" after the last item).
		/// </summary>
		internal readonly List<Token> after = new List<Token>();
		/// <summary>
		/// Parallel to local and the inherited before list: index i of each belongs to item i, so
		/// the four lists must always change together and keep the same length.
		/// </summary>
		internal readonly List<Token> comma = new List<Token>();

		/// <summary>
		/// Reads the items after the '[' up to and including the ']'.
		/// </summary>
		internal List(Parent parent, Token beginBracket, Tokenizer tok)
			: base(parent)
		{
			this.beginBracket = beginBracket;
			List<Token> befores = new List<Token>(), afters = new List<Token>(), commas = new List<Token>();
			Token parsedTail;
			// An empty "[ ]" gives no items; its inner spacing becomes the tail.
			List<Node> nodes = parseItems(tok, false, befores, afters, commas, out parsedTail);
			insertLocal(0, nodes, befores, afters, commas);
			// The tail is the spacing between the last item (or its comma) and the ']'.
			tail = parsedTail;
		}

		public new IListedNode this[int index]
		{
			get { return (IListedNode)local[index]; }
		}

		/// <summary>
		/// Puts a list of count placeholders ('?') in the place of the node.
		/// </summary>
		public static List Replace(INode node, int count)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (node.Parent == null)
				throw new ArgumentException("A node without a parent cannot be replaced by a list.", "node");

			StringBuilder items = new StringBuilder();
			for (int i = 0; i < count; i++)
				items.Append(i == 0 ? "?" : ", ?");
			// For example, count 0 gives "[]" and count 3 gives "[ ?, ?, ? ]".
			string body = count == 0 ? "[]" : "[ " + items + " ]";
			// Inside a group an item is written as a named field with its terminator; inside a
			// list it stands bare.
			string text = node is IGroupedNode ? node.Name + " = " + body + terminator(node) : body;
			// The text holds exactly one item, so the first node returned is the new list.
			return (List)node.Parent.LocalChildren.Replace(node, text)[0];
		}

		public override string GetDefiningText()
		{
			StringWriter writer = new StringWriter();
			writeList(writer);
			return writer.ToString();
		}

		public override string GetSignificantText()
		{
			StringBuilder text = new StringBuilder((string)beginBracket);
			for (int i = 0; i < local.Count; i++)
				text.Append(local[i].GetSignificantText()).Append((string)comma[i]);
			return text.Append("]").ToString();
		}

		public override void WriteTo(TextWriter stream)
		{
			writeList(stream);
		}

		public override void Format(IFormatter formatter)
		{
			formatter.Format(this, before, after, ref tail);
			foreach (Node child in local)
				child.Format(formatter);
		}

		internal override bool tryGetChild(string key, out INode child)
		{
			int index;
			if (isIndex(key, out index) && index < local.Count)
			{
				child = local[index];
				return true;
			}
			child = null;
			return false;
		}

		/// <summary>
		/// Only the index right after the last item can be made: it appends an empty group.
		/// </summary>
		internal override INode makeChild(string key)
		{
			int index;
			// Only the key equal to the item count, such as "3" for three items, can be created.
			if (!isIndex(key, out index) || index != local.Count)
				return null;
			return addText("{}")[0];
		}

		internal override IList<INode> addText(string text)
		{
			List<Token> befores = new List<Token>(), afters = new List<Token>(), commas = new List<Token>();
			Token parsedTail;
			List<Node> nodes = parseText(text, befores, afters, commas, out parsedTail);

			// When the last item has no comma, one is added, and a space is put before the first
			// new item. For example, adding "b" to "[a]" gives "[a, b]" instead of "[ab]".
			if (nodes.Count > 0 && local.Count > 0)
			{
				int last = local.Count - 1;
				if (((string)comma[last]).Length == 0)
					comma[last] = ",";
				if (((string)befores[0]).Length == 0)
					befores[0] = " ";
			}
			insertLocal(local.Count, nodes, befores, afters, commas);
			// Plain spacing read after the new items is dropped so the existing tail stays;
			// anything else is kept ahead of it.
			if (!isPlainSpace(parsedTail))
				tail = joinSpacing(parsedTail, tail);
			return nodes.ConvertAll<INode>(n => n);
		}

		internal override IList<INode> replaceText(Node old, string text)
		{
			// old must be one of this list's items; otherwise the index is -1 and the lookups
			// below throw.
			int index = local.IndexOf(old);
			List<Token> befores = new List<Token>(), afters = new List<Token>(), commas = new List<Token>();
			Token parsedTail;
			List<Node> nodes = parseText(text, befores, afters, commas, out parsedTail);

			// Read before the removal, because the new items or their neighbours take over this
			// spacing.
			Token oldBefore = before[index], oldAfter = after[index], oldComma = comma[index];
			local.RemoveAt(index);
			before.RemoveAt(index);
			after.RemoveAt(index);
			comma.RemoveAt(index);
			old.setParent(null);

			if (nodes.Count > 0)
			{
				// The new items take the old item's spacing and comma at their ends.
				int last = nodes.Count - 1;
				befores[0] = joinSpacing(oldBefore, befores[0]);
				afters[last] = joinSpacing(joinSpacing(afters[last], parsedTail), oldAfter);
				commas[last] = oldComma;
				insertLocal(index, nodes, befores, afters, commas);
			}
			else if (index < local.Count)
				before[index] = joinSpacing(joinSpacing(oldBefore, parsedTail), before[index]);
			else
				tail = joinSpacing(joinSpacing(oldBefore, parsedTail), tail);
			return nodes.ConvertAll<INode>(n => n);
		}

		/// <summary>
		/// Reads comma separated items up to the closing ']' (which it takes) or, with toEnd, to
		/// the end of the text.
		/// </summary>
		private List<Node> parseItems(Tokenizer tok, bool toEnd, List<Token> befores, List<Token> afters, List<Token> commas, out Token parsedTail)
		{
			List<Node> nodes = new List<Node>();
			Token insignificant, t;
			readPair(tok, out insignificant, out t);
			while (true)
			{
				// This check comes first so that an empty list and a comma after the last item
				// both end here.
				if (toEnd ? t.IsEndOfFile : (string)t == "]")
				{
					parsedTail = insignificant;
					return nodes;
				}

				befores.Add(insignificant);
				nodes.Add(parseItem(t, tok));

				readPair(tok, out insignificant, out t);
				if ((string)t == ",")
				{
					afters.Add(insignificant);
					commas.Add(t);
					readPair(tok, out insignificant, out t);
					continue;
				}

				// With no comma the item must be the last one; for example, "[a b]" fails on "b".
				afters.Add("");
				commas.Add("");
				if (toEnd ? t.IsEndOfFile : (string)t == "]")
				{
					parsedTail = insignificant;
					return nodes;
				}
				throw parseError(t);
			}
		}

		private Node parseItem(Token t, Tokenizer tok)
		{
			if ((string)t == "?")
				return new ListedDummy(this, t);
			// ':' starts a group whose inheritance list comes before its '{'.
			if ((string)t == ":")
			{
				Token beginBracket;
				InheritenceList inheritenceList = new InheritenceList(this, tok, out beginBracket);
				return new ListedGroup(this, t, inheritenceList, beginBracket, tok);
			}
			if ((string)t == "{")
				return new ListedGroup(this, "", new InheritenceList(), t, tok);
			if ((string)t == "[")
				return new ListedList(this, t, tok);
			if (isValue(t))
				return new ListedField(this, t);
			throw parseError(t);
		}

		private List<Node> parseText(string text, List<Token> befores, List<Token> afters, List<Token> commas, out Token parsedTail)
		{
			try
			{
				return parseItems(textTokenizer(text), true, befores, afters, commas, out parsedTail);
			}
			catch (TokenizeException e)
			{
				// Tokenizer failures are reported like any other parse error in the added text.
				throw parseError(e);
			}
		}

		private void insertLocal(int index, List<Node> nodes, List<Token> befores, List<Token> afters, List<Token> commas)
		{
			local.InsertRange(index, nodes);
			before.InsertRange(index, befores);
			after.InsertRange(index, afters);
			comma.InsertRange(index, commas);
		}

		private void writeList(TextWriter stream)
		{
			stream.Write((string)beginBracket);
			for (int i = 0; i < local.Count; i++)
			{
				stream.Write((string)before[i]);
				local[i].WriteTo(stream);
				stream.Write((string)after[i]);
				stream.Write((string)comma[i]);
			}
			stream.Write((string)tail);
			stream.Write("]");
		}

		private static bool isIndex(string key, out int index)
		{
			index = -1;
			// Only digits are allowed, so "+1", "-1" and " 1" are refused even though int.TryParse
			// takes them; digit strings too large for int fail TryParse.
			foreach (char c in key)
				if (c < '0' || c > '9')
					return false;
			return key.Length > 0 && int.TryParse(key, out index);
		}
	}
}

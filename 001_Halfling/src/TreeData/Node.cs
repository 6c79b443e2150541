using System;
using System.IO;
using System.Text;
using Halfling.Parsing;

namespace Halfling.TreeData
{
	/// <summary>
	/// Base of every node kind. Holds the parent link, path navigation and the parsing helpers.
	/// </summary>
	public abstract class Node : INode
	{
		private Parent parent;

		internal Node(Parent parent)
		{
			this.parent = parent;
		}

		public string Name
		{
			get
			{
				// Every grouped kind declares its own Name, which this reaches through the interface.
				IGroupedNode grouped = this as IGroupedNode;
				if (grouped != null)
					return grouped.Name;
				if (parent != null)
					return parent.indexOfLocal(this).ToString();
				return "";
			}
		}

		public string FullPath
		{
			get
			{
				if (parent == null)
					return "";
				string parentPath = parent.FullPath;
				return parentPath.Length == 0 ? Name : parentPath + "/" + Name;
			}
		}

		public Parent Parent
		{
			get { return parent; }
		}

		public INode FindAtPath(string path)
		{
			INode node;
			string error;
			if (!navigate(path, false, out node, out error))
				throw new TreeNavigateException(error);
			return node;
		}

		public bool TryFindAtPath(string path, out INode node)
		{
			string error;
			return navigate(path, false, out node, out error);
		}

		public INode MakeAtPath(string path)
		{
			INode node;
			string error;
			if (!navigate(path, true, out node, out error))
				throw new TreeNavigateException(error);
			return node;
		}

		public abstract string GetDefiningText();

		public abstract string GetSignificantText();

		public abstract void WriteTo(TextWriter stream);

		public abstract void Format(IFormatter formatter);

		internal virtual void setParent(Parent parent)
		{
			this.parent = parent;
		}

		internal virtual void writeToCache(BinaryWriter writer)
		{
			writer.Write(GetDefiningText());
		}

		/// <summary>
		/// The top of the tree this node is in.
		/// </summary>
		internal Node root
		{
			get
			{
				Node node = this;
				while (node.parent != null)
					node = node.parent;
				return node;
			}
		}

		/// <summary>
		/// The file the tree was loaded from, or null for a tree built in memory.
		/// </summary>
		internal AbsolutePath sourceFile
		{
			get
			{
				TreeFile file = root as TreeFile;
				return file != null ? file.FilePath : null;
			}
		}

		private string inFile
		{
			get
			{
				AbsolutePath file = sourceFile;
				return file != null ? " in file \"" + (string)file + "\"" : "";
			}
		}

		/// <summary>
		/// Walks the '/' separated path from this node; a leading '/' starts at the root. With make
		/// set, missing groups are added and placeholders on the way become groups.
		/// </summary>
		private bool navigate(string path, bool make, out INode result, out string error)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			INode current = this;
			string rest = path;
			if (rest.StartsWith("/"))
			{
				current = root;
				rest = rest.Substring(1);
			}

			result = null;
			error = null;
			if (rest.Length == 0)
			{
				result = current;
				return true;
			}

			foreach (string part in rest.Split('/'))
			{
				Parent currentParent = current as Parent;
				if (currentParent == null && make && current is Dummy)
					currentParent = Group.Replace(current, new string[0]);
				if (currentParent == null)
				{
					error = "The node at path \"" + current.FullPath + "\"" + inFile + " has no children, so the path \"" + path + "\" does not exist.";
					return false;
				}

				INode child;
				if (!currentParent.tryGetChild(part, out child) && (!make || (child = currentParent.makeChild(part)) == null))
				{
					error = "There is no node \"" + part + "\" at path \"" + currentParent.FullPath + "\"" + inFile + ".";
					return false;
				}
				current = child;
			}

			result = current;
			return true;
		}

		/// <summary>
		/// Reads one significant token and the spacing before it (empty if there is none).
		/// </summary>
		internal static void readPair(Tokenizer tok, out Token insignificant, out Token significant)
		{
			Token t = tok.Read();
			if (!t.IsEndOfFile && t.IsInsignificant)
			{
				insignificant = t;
				significant = tok.Read();
			}
			else
			{
				insignificant = "";
				significant = t;
			}
		}

		/// <summary>
		/// Reads the optional ';' after a grouped node: when the next token is no ';', it and its
		/// spacing belong to whatever follows and go back to the caller through out1 and out2.
		/// </summary>
		internal static void readSemicolon(Tokenizer tok, out Token insignificant3, out Token semicolon, out Token out1, out Token out2)
		{
			Token insignificant, t;
			readPair(tok, out insignificant, out t);
			if ((string)t == ";")
			{
				insignificant3 = insignificant;
				semicolon = t;
				out1 = null;
				out2 = null;
			}
			else
			{
				insignificant3 = "";
				semicolon = "";
				out1 = insignificant;
				out2 = t;
			}
		}

		/// <summary>
		/// A run of letters, digits and underscores, as the tokenizer reads names and numbers.
		/// </summary>
		internal static bool isWord(string text)
		{
			if (text.Length == 0)
				return false;
			foreach (char c in text)
				if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'))
					return false;
			return true;
		}

		/// <summary>
		/// A token that can be a field value: a quoted string, an @-string or a word.
		/// </summary>
		internal static bool isValue(Token t)
		{
			return t.IsQuotedString || isWord(t);
		}

		/// <summary>
		/// Whether the token holds only spaces and line breaks (or nothing), so no comment.
		/// </summary>
		internal static bool isPlainSpace(Token t)
		{
			foreach (char c in (string)t)
				if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
					return false;
			return true;
		}

		/// <summary>
		/// Joins two spacing tokens, ending a line comment in the first so it cannot swallow the second.
		/// </summary>
		internal static Token joinSpacing(Token first, Token second)
		{
			string a = first, b = second;
			if (a.Length == 0)
				return second;
			if (b.Length == 0)
				return first;
			if (a.Contains("//") && !a.EndsWith("\n"))
				a += "\n";
			return new Token(a + b, first.Position);
		}

		/// <summary>
		/// ";" if the node ends with a semicolon, so text that replaces it keeps one.
		/// </summary>
		internal static string terminator(INode node)
		{
			IGroupedNodeEx ex = node as IGroupedNodeEx;
			if (ex != null)
				return ex.HasTerminatingSemicolon ? ";" : "";
			return node is Dummy && node is IGroupedNode ? ";" : "";
		}

		internal static Tokenizer textTokenizer(string text)
		{
			return new Tokenizer(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8));
		}

		internal TreeParseException parseError(Token token)
		{
			AbsolutePath file = sourceFile;
			if (file != null && !token.IsEndOfFile)
				return new TreeParseException(token, file);
			return parseError(token.IsEndOfFile ? "Unexpected end of text" : "Unexpected token " + StringTools.FormatString((string)token, true), token);
		}

		internal TreeParseException parseError(string message, Token token)
		{
			return new TreeParseException(message + " at position " + token.Position + inFile + ".", token, sourceFile);
		}

		internal TreeParseException parseError(TokenizeException e)
		{
			Token token = new Token(e.Input >= 0 ? ((char)e.Input).ToString() : "", e.Position);
			string what = e.Input >= 0 ? "Unexpected character " + StringTools.FormatString(token, true) : "Unexpected end of text";
			return new TreeParseException(what + " at position " + e.Position + inFile + ".", e, token, sourceFile);
		}
	}
}

using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halfling.TreeData
{
	/// <summary>
	/// The "Base1, Base2" after the ':' of a group: comma separated paths, with the spacing around
	/// each, up to the '{'.
	/// </summary>
	public class InheritenceList
	{
		private readonly List<Token> before = new List<Token>();
		private readonly List<Token> pathTokens = new List<Token>();
		private readonly List<Token> after = new List<Token>();
		private readonly List<Token> separators = new List<Token>();
		internal readonly List<string> paths = new List<string>();

		/// <summary>
		/// An empty list, for a group without ':'.
		/// </summary>
		internal InheritenceList()
		{
		}

		/// <summary>
		/// Reads the paths after a ':' up to and including the '{'.
		/// </summary>
		internal InheritenceList(Node context, Tokenizer tok, out Token beginBracket)
		{
			while (true)
			{
				Token insignificant, t;
				Node.readPair(tok, out insignificant, out t);

				// A path is a run of words and slashes with no spacing inside.
				StringBuilder path = new StringBuilder();
				Token first = t;
				while (Node.isWord(t) || (string)t == "/")
				{
					path.Append((string)t);
					t = tok.Read();
				}
				if (path.Length == 0)
					throw context.parseError(t);
				if (!isPath(path.ToString()))
					throw context.parseError("Invalid path \"" + path + "\"", first);

				Token spacing = "";
				if (!t.IsEndOfFile && t.IsInsignificant)
				{
					spacing = t;
					t = tok.Read();
				}

				before.Add(insignificant);
				pathTokens.Add(new Token(path.ToString(), first.Position));
				paths.Add(path.ToString());
				after.Add(spacing);
				if ((string)t == ",")
				{
					separators.Add(t);
					continue;
				}
				if ((string)t == "{")
				{
					separators.Add("");
					beginBracket = t;
					return;
				}
				throw context.parseError(t);
			}
		}

		internal void writeTo(TextWriter stream)
		{
			for (int i = 0; i < paths.Count; i++)
			{
				stream.Write((string)before[i]);
				stream.Write((string)pathTokens[i]);
				stream.Write((string)after[i]);
				stream.Write((string)separators[i]);
			}
		}

		internal string getSignificantText()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < paths.Count; i++)
				text.Append(paths[i]).Append((string)separators[i]);
			return text.ToString();
		}

		internal void format(IFormatter formatter)
		{
			formatter.Format(this, before, after);
		}

		/// <summary>
		/// Words joined by single slashes, optionally after a leading slash for the root.
		/// </summary>
		private static bool isPath(string path)
		{
			if (path.StartsWith("/"))
				path = path.Substring(1);
			foreach (string part in path.Split('/'))
				if (!Node.isWord(part))
					return false;
			return true;
		}
	}
}

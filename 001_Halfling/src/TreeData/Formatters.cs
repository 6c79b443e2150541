using System.Collections.Generic;

namespace Halfling.TreeData
{
	/// <summary>
	/// The built-in formatters.
	/// </summary>
	public static class Formatters
	{
		/// <summary>
		/// One member per line, indented by tabs: "Name {" ... "}" for groups, "Name = value;" for
		/// fields, "Name = [ a, b ];" for lists (one item per line if an item is a group or list)
		/// and "Name;" for placeholders. Comments are kept.
		/// </summary>
		public static readonly IFormatter Normal = new NormalFormatter();

		private class NormalFormatter : IFormatter
		{
			public void Format(Group group, IList<Token> before, ref Token tail)
			{
				bool file = group is TreeFile;
				int depth = depthOf(group);
				for (int i = 0; i < before.Count; i++)
					before[i] = space(before[i], file && i == 0 ? "" : "\n" + indent(depth));
				if (before.Count == 0)
					tail = space(tail, "");
				else
					tail = space(tail, file ? "\n" : "\n" + indent(depth - 1));
			}

			public void Format(List list, IList<Token> before, IList<Token> after, ref Token tail)
			{
				bool inline = true;
				foreach (INode item in list)
					if (item is Parent)
						inline = false;

				int depth = depthOf(list);
				for (int i = 0; i < before.Count; i++)
				{
					before[i] = space(before[i], inline ? " " : "\n" + indent(depth));
					after[i] = space(after[i], "");
				}
				if (before.Count == 0)
					tail = space(tail, "");
				else
					tail = space(tail, inline ? " " : "\n" + indent(depth - 1));
			}

			public void Format(InheritenceList list, IList<Token> before, IList<Token> after)
			{
				for (int i = 0; i < before.Count; i++)
				{
					before[i] = space(before[i], " ");
					after[i] = space(after[i], i == after.Count - 1 ? " " : "");
				}
			}

			public void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon)
			{
				insignificant1 = space(insignificant1, " ");
				equals = "";
				insignificant2 = space(insignificant2, "");
				insignificant3 = space(insignificant3, "");
				includeSemicolon = false;
			}

			public void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon)
			{
				formatAssignment(ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref includeSemicolon);
			}

			public void Format(GroupedField node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon)
			{
				formatAssignment(ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref includeSemicolon);
			}

			public void Format(GroupedDummy node, ref Token insignificant1)
			{
				insignificant1 = space(insignificant1, "");
			}

			private static void formatAssignment(ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon)
			{
				insignificant1 = space(insignificant1, " ");
				equals = "=";
				insignificant2 = space(insignificant2, " ");
				insignificant3 = space(insignificant3, "");
				includeSemicolon = true;
			}

			/// <summary>
			/// The new spacing. Spacing that holds a comment keeps everything up to the end of the
			/// comment; after a line break only the new indentation follows it.
			/// </summary>
			private static Token space(Token old, string spacing)
			{
				if (Node.isPlainSpace(old))
					return spacing;
				string kept = ((string)old).TrimEnd(' ', '\t');
				if (kept.EndsWith("\n"))
					return kept + spacing.Substring(spacing.LastIndexOf('\n') + 1);
				return kept + spacing;
			}

			private static string indent(int depth)
			{
				return new string('\t', depth > 0 ? depth : 0);
			}

			/// <summary>
			/// The number of parents above the node; children of a node at depth d are indented d tabs.
			/// </summary>
			private static int depthOf(Node node)
			{
				int depth = 0;
				for (Parent parent = node.Parent; parent != null; parent = parent.Parent)
					depth++;
				return depth;
			}
		}
	}
}

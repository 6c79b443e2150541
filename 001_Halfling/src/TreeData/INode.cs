using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	/// A node of a tree file: a group, a list, a field or a placeholder.
	/// </summary>
	public interface INode
	{
		/// <summary>
		/// The name of a grouped node, or the index of a listed node as a string.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The path from the root, with names joined by '/'; empty for the root.
		/// </summary>
		string FullPath { get; }

		/// <summary>
		/// The group or list holding this node, or null for the root.
		/// </summary>
		Parent Parent { get; }

		/// <summary>
		/// Finds the node at the given '/' path below this one. Throws TreeNavigateException if it is missing.
		/// </summary>
		INode FindAtPath(string path);

		bool TryFindAtPath(string path, out INode node);

		/// <summary>
		/// Finds the node at the given path, creating empty groups for the missing parts.
		/// </summary>
		INode MakeAtPath(string path);

		/// <summary>
		/// The source text of this node, with its spacing and comments.
		/// </summary>
		string GetDefiningText();

		/// <summary>
		/// The source text of this node without spacing and comments.
		/// </summary>
		string GetSignificantText();

		void WriteTo(TextWriter stream);

		/// <summary>
		/// Rewrites the spacing of this node and its children with the given formatter.
		/// </summary>
		void Format(IFormatter formatter);
	}
}

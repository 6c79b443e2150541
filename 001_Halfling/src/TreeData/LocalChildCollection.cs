using System;
using System.Collections.Generic;

namespace Halfling.TreeData
{
	/// <summary>
	/// The children written in a parent's own text. Changes are made as source text, which is
	/// parsed in the parent's syntax: grouped members in a group, comma separated items in a list.
	/// </summary>
	public class LocalChildCollection
	{
		private readonly Parent parent;

		internal LocalChildCollection(Parent parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Parses the text and appends the nodes it defines.
		/// </summary>
		/// <returns>The new nodes.</returns>
		public IList<INode> Add(string sourceText)
		{
			if (sourceText == null)
				throw new ArgumentNullException("sourceText");
			return parent.addText(sourceText);
		}

		/// <summary>
		/// Parses the text and puts the nodes it defines in the place of the old node, which is
		/// detached from the tree.
		/// </summary>
		/// <returns>The new nodes.</returns>
		public IList<INode> Replace(INode oldNode, string sourceText)
		{
			if (sourceText == null)
				throw new ArgumentNullException("sourceText");
			Node old = oldNode as Node;
			if (old == null || old.Parent != parent)
				throw new ArgumentException("The node is not a local child of the node at path \"" + parent.FullPath + "\".", "oldNode");
			return parent.replaceText(old, sourceText);
		}
	}
}

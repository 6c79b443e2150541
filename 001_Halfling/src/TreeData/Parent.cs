using System.Collections;
using System.Collections.Generic;

namespace Halfling.TreeData
{
	/// <summary>
	/// A node with children: a group or a list. Its own (local) children are kept in source order,
	/// each with the spacing before it.
	/// </summary>
	public abstract class Parent : Node, IEnumerable<INode>
	{
		internal readonly List<Node> local = new List<Node>();
		internal readonly List<Token> before = new List<Token>();

		/// <summary>
		/// The spacing after the last child, up to the closing bracket or the end of the file.
		/// </summary>
		internal Token tail = "";

		private readonly LocalChildCollection localChildren;

		internal Parent(Parent parent)
			: base(parent)
		{
			localChildren = new LocalChildCollection(this);
		}

		/// <summary>
		/// The number of children, inherited ones included.
		/// </summary>
		public int Count
		{
			get { return childCount; }
		}

		public INode this[int index]
		{
			get { return childAt(index); }
		}

		/// <summary>
		/// The child with the given name (in a group) or index (in a list).
		/// </summary>
		public INode this[string key]
		{
			get
			{
				INode child;
				if (!tryGetChild(key, out child))
					throw new TreeNavigateException("There is no node \"" + key + "\" at path \"" + FullPath + "\".");
				return child;
			}
		}

		/// <summary>
		/// The children written in this node's own text, which can be added to and replaced.
		/// </summary>
		public LocalChildCollection LocalChildren
		{
			get { return localChildren; }
		}

		public IEnumerator<INode> GetEnumerator()
		{
			for (int i = 0; i < childCount; i++)
				yield return childAt(i);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal virtual int childCount
		{
			get { return local.Count; }
		}

		internal virtual INode childAt(int index)
		{
			return local[index];
		}

		internal int indexOfLocal(Node node)
		{
			return local.IndexOf(node);
		}

		internal abstract bool tryGetChild(string key, out INode child);

		/// <summary>
		/// Adds an empty group for the key, or returns null if this parent cannot hold one there.
		/// </summary>
		internal abstract INode makeChild(string key);

		/// <summary>
		/// Parses the text as children and appends them.
		/// </summary>
		internal abstract IList<INode> addText(string text);

		/// <summary>
		/// Parses the text as children and puts them in the place of the old child.
		/// </summary>
		internal abstract IList<INode> replaceText(Node old, string text);
	}
}

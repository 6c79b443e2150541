using System;

namespace Halfling.TreeData
{
	/// <summary>
	/// A node with a single value: a quoted string, an @-string or a bare word such as a number.
	/// </summary>
	public abstract class Field : Node
	{
		private readonly Token value;

		internal Field(Parent parent, Token value)
			: base(parent)
		{
			this.value = value;
		}

		/// <summary>
		/// The value with quotes removed and escapes resolved.
		/// </summary>
		public string Value
		{
			get
			{
				string text = value;
				if (text.StartsWith("@\""))
					return text.Substring(2, text.Length - 3).Replace("\"\"", "\"");
				if (text.StartsWith("\""))
					return StringTools.DeformatString(text);
				return text;
			}
		}

		/// <summary>
		/// Puts a field holding the value, as a quoted string, in the place of the node.
		/// </summary>
		public static Field Replace(INode node, string value)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (value == null)
				throw new ArgumentNullException("value");
			if (node.Parent == null)
				throw new ArgumentException("A node without a parent cannot be replaced by a field.", "node");

			string quoted = StringTools.FormatString(value, true);
			string text = node is IGroupedNode ? node.Name + " = " + quoted + terminator(node) : quoted;
			return (Field)node.Parent.LocalChildren.Replace(node, text)[0];
		}

		public override string GetDefiningText()
		{
			return value;
		}

		public override string GetSignificantText()
		{
			return value;
		}

		public override void WriteTo(System.IO.TextWriter stream)
		{
			stream.Write((string)value);
		}
	}
}

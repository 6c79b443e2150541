using System.Collections.Generic;

namespace Halfling.TreeData
{
	/// <summary>
	/// Rewrites the spacing tokens of nodes (see INode.Format). Each method receives the spacing
	/// of one node kind; a token may only be set to spacing or comments, and equals to "=" or "".
	/// A field keeps its "=".
	/// </summary>
	public interface IFormatter
	{
		/// <summary>
		/// The spacing before each child of a group or file, and after the last one.
		/// </summary>
		void Format(Group group, IList<Token> before, ref Token tail);

		/// <summary>
		/// The spacing before each item of a list, between each item and its comma, and after the last one.
		/// </summary>
		void Format(List list, IList<Token> before, IList<Token> after, ref Token tail);

		/// <summary>
		/// The spacing before and after each path of an inheritence list.
		/// </summary>
		void Format(InheritenceList list, IList<Token> before, IList<Token> after);

		void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon);

		void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon);

		void Format(GroupedField node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool includeSemicolon);

		/// <summary>
		/// The spacing between the name and the ';' of a placeholder.
		/// </summary>
		void Format(GroupedDummy node, ref Token insignificant1);
	}
}

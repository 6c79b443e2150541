using System;

namespace Halfling
{
	/// <summary>
	/// Extension methods for Type.
	/// </summary>
	public static class TypeExtensions
	{
		/// <summary>
		/// True if the type, or one of its base types, is a construction of the given open generic
		/// type, e.g. a class derived from List&lt;int&gt; for typeof(List&lt;&gt;).
		/// </summary>
		public static bool IsSubclassOfRawGeneric(this Type type, Type openGeneric)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == openGeneric)
					return true;
			}
			return false;
		}
	}
}

using System.Text;

namespace Halfling
{
	/// <summary>
	/// Escaping of strings for text files: a backslash goes before '\', '"' and the control
	/// characters \n, \r, \t and \0.
	/// </summary>
	public static class StringTools
	{
		/// <summary>
		/// Escapes the string, and puts it in double quotes if quote is set.
		/// </summary>
		public static string FormatString(string str, bool quote)
		{
			StringBuilder sb = new StringBuilder(str.Length + 2);
			if (quote)
				sb.Append('"');
			foreach (char c in str)
			{
				switch (c)
				{
				case '\\': sb.Append("\\\\"); break;
				case '"': sb.Append("\\\""); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\0': sb.Append("\\0"); break;
				default: sb.Append(c); break;
				}
			}
			if (quote)
				sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// Undoes FormatString: drops surrounding double quotes if there are any, then resolves
		/// the escapes. A backslash before any other character keeps that character.
		/// </summary>
		public static string DeformatString(string str)
		{
			int start = 0, end = str.Length;
			if (str.Length >= 2 && str[0] == '"' && str[end - 1] == '"' && !IsEscaped(str, end - 1))
			{
				start = 1;
				end--;
			}
			StringBuilder sb = new StringBuilder(end - start);
			for (int i = start; i < end; i++)
			{
				char c = str[i];
				if (c == '\\' && i + 1 < end)
				{
					c = str[++i];
					switch (c)
					{
					case 'n': c = '\n'; break;
					case 'r': c = '\r'; break;
					case 't': c = '\t'; break;
					case '0': c = '\0'; break;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		// True if an odd number of backslashes stands right before the index.
		private static bool IsEscaped(string str, int index)
		{
			int count = 0;
			for (int i = index - 1; i >= 0 && str[i] == '\\'; i--)
				count++;
			return count % 2 == 1;
		}
	}
}

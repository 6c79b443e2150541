
namespace Halfling
{
	/// <summary>
	/// A path made absolute when it is built: relative parts are resolved against the directory
	/// the program started in, and "." and ".." are resolved away.
	/// </summary>
	public class AbsolutePath : Path
	{
		/// <summary>
		/// The working directory when the type was first used, normally at start-up.
		/// </summary>
		private static readonly string StartDirectory = System.IO.Directory.GetCurrentDirectory();

		/// <summary>
		/// Joins the parts; a rooted part replaces everything before it.
		/// </summary>
		public AbsolutePath(params string[] parts)
			: base(MakeAbsolute(parts))
		{
		}

		private static string MakeAbsolute(string[] parts)
		{
			string path = System.IO.Path.Combine(parts);
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(StartDirectory, path));
		}

		public static explicit operator AbsolutePath(string path)
		{
			return path == null ? null : new AbsolutePath(path);
		}

		/// <summary>
		/// Appends a relative part, e.g. (AbsolutePath)"Data" / "terrain.png".
		/// </summary>
		public static AbsolutePath operator /(AbsolutePath path, string part)
		{
			return new AbsolutePath(path, part);
		}
	}
}

using System;

namespace Halfling
{
	/// <summary>
	/// A file or directory path as written, possibly relative. Converts to and from string.
	/// </summary>
	public class Path : IEquatable<Path>
	{
		private readonly string _path;

		public Path(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			_path = path;
		}

		/// <summary>
		/// The directory that holds this path, made absolute.
		/// </summary>
		public AbsolutePath Directory
		{
			get
			{
				string full = new AbsolutePath(_path).ToString();
				return new AbsolutePath(System.IO.Path.GetDirectoryName(full) ?? full);
			}
		}

		/// <summary>
		/// The last part of the path, with its extension.
		/// </summary>
		public string Filename
		{
			get { return System.IO.Path.GetFileName(_path); }
		}

		public string FilenameWithoutExtension
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(_path); }
		}

		public static implicit operator Path(string path)
		{
			return path == null ? null : new Path(path);
		}

		public static implicit operator string(Path path)
		{
			return path == null ? null : path._path;
		}

		public static bool operator ==(Path a, Path b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);
			return a.Equals(b);
		}

		public static bool operator !=(Path a, Path b)
		{
			return !(a == b);
		}

		public bool Equals(Path other)
		{
			return !ReferenceEquals(other, null) && string.Equals(_path, other._path, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Path);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(_path);
		}

		public override string ToString()
		{
			return _path;
		}
	}
}

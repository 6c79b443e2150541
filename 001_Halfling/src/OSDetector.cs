using System;
using System.IO;

namespace Halfling
{
	/// <summary>
	/// Finds out which operating system the program runs on.
	/// </summary>
	public static class OSDetector
	{
		private static readonly OSPlatform _currentOS = Detect();

		public static OSPlatform CurrentOS
		{
			get { return _currentOS; }
		}

		private static OSPlatform Detect()
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
			case PlatformID.Win32S:
			case PlatformID.Win32Windows:
			case PlatformID.WinCE:
				return OSPlatform.Windows;
			case PlatformID.MacOSX:
				return OSPlatform.MacOSX;
			case PlatformID.Unix:
				// Mono reports Unix on macOS too; its system folders tell the two apart.
				if (Directory.Exists("/System/Library/CoreServices"))
					return OSPlatform.MacOSX;
				return OSPlatform.Linux;
			default:
				return OSPlatform.Unknown;
			}
		}
	}
}

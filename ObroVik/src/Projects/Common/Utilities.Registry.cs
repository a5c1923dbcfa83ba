using System;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>The members that the registry wrapper (OBDELIXRegistry, OBDELIXRegistryKey) calls.</summary>
	internal static partial class Utilities
	{
		public static bool IsNullOrEmpty(string str)
		{
			return string.IsNullOrEmpty(str);
		}

		/// <summary>
		/// Windows XP (5.1) and later know the registry views (KEY_WOW64_32KEY, KEY_WOW64_64KEY).
		/// </summary>
		public static bool IsXPAndAbove()
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version >= new Version(5, 1);
		}

		/// <summary>
		/// Tells whether the system has WOW64 (a 64-bit Windows), and in x86Process whether the
		/// current process runs under it. x86Process stays true when the system has no WOW64 directory.
		/// </summary>
		public static bool CheckSystemWow64Support(ref bool x86Process)
		{
			x86Process = true;
			StringBuilder winPath = new StringBuilder(256);
			bool supported = WinAPI.GetSystemWow64Directory(winPath, (uint)winPath.Capacity) != 0;
			if (supported) WinAPI.IsWow64Process(WinAPI.GetCurrentProcess(), ref x86Process);
			return supported;
		}
	}
}

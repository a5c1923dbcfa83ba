using System;
using System.Diagnostics;

namespace ObroVik.Projects.Common
{
	/// <summary>Finds the main window of a process.</summary>
	internal static class MainWindowFinder
	{
		public static IntPtr Find(int pid)
		{
			return Process.GetProcessById(pid).MainWindowHandle;
		}
	}
}

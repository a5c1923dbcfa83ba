using System.IO;

namespace ObroVik.Installer.Prerequisites
{
	/// <summary>The folders of the bootstrapper package being looked at.</summary>
	internal static class Paths
	{
		/// <summary>The folder of one package; its subfolders are its cultures.</summary>
		public static DirectoryInfo Binaries;
	}
}

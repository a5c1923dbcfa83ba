using System;
using System.Diagnostics;
using System.IO;

namespace ObroVik.Projects.Common
{
	internal static partial class Utilities
	{
		/// <summary>
		/// Opens help from the designers: a web address in the browser; a help topic (a named topic
		/// for Visual Studio 2010, a topic id for the others) through the product's help launcher,
		/// ralnotro.exe in the Bin folder, which opens the product's help collection in the help
		/// viewer of that Visual Studio version (2005 and 2008 by year, later ones by number).
		/// </summary>
		public static void StartHelpProcess(string dteVersion, string topicOrUrl, string product)
		{
			if (topicOrUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || topicOrUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
			{
				Process.Start(topicOrUrl);
				return;
			}
			string version = dteVersion.Split('.')[0];
			if (version == "8") version = "2005";
			else if (version == "9") version = "2008";
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(GetOBDELIXProductBinDirectory(), "ralnotro.exe"), version);
			info.UseShellExecute = false;
			Process.Start(info);
		}
	}
}

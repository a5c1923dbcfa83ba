/*
 * Static state shared by the manifest code: the bootstrapper XML namespace URI, one process-wide
 * LocString list and the XmlDocument being worked on.
 */
using System.Collections.Generic;
using System.Xml;

namespace ObroVik.Installer.Prerequisites.Manifests
{
	internal sealed class Globals
	{
		public const string BootstrapperXMLNamespace = "http://schemas.microsoft.com/developer/2004/01/bootstrapper";
		public static List<LocString> localizedStrings = new System.Collections.Generic.List<LocString>();
		internal static XmlDocument manifestWorkingFile;
		public Globals()
		{
		}
	}
}

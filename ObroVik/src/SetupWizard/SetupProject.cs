namespace ObroVik.IE.SetupWizard
{
	using System;
	using System.Drawing;
	using System.IO;
	using ObroVik.Projects.Common;

	/// <summary>
	/// The templates of the setup projects the wizard writes, embedded from the Templates folder
	/// ("ObroVik.IE.SetupWizard.Templates.&lt;file&gt;"). The "_PO_free" kinds list the add-in's output
	/// as a plain file instead of a project output (Oxygene projects). Every InstallShield version
	/// from 2010 on takes the same project file.
	/// </summary>
	internal static class SetupProject
	{
		private static byte[] GetData(string fileName)
		{
			// A template file renamed or moved out of Templates no longer matches this resource
			// name.
			return Utilities.GetEmbeddedStream("ObroVik.IE.SetupWizard.Templates." + fileName);
		}

		private static string GetText(string fileName)
		{
			return Utilities.GetEmbeddedText("ObroVik.IE.SetupWizard.Templates." + fileName);
		}

		/// <summary>
		/// Each read makes a new Image that the caller owns and should dispose. The MemoryStream is
		/// left open because GDI+ needs the stream of a FromStream image for as long as the image
		/// lives.
		/// </summary>
		internal static Image SetupWizard { get { return Image.FromStream(new MemoryStream(GetData("SetupWizard.bmp"))); } }
		internal static byte[] WiXDefBannerBitmap { get { return GetData("SetupWizard.bmp"); } }
		internal static byte[] WiXNewFolderBtn { get { return GetData("Blank.ico"); } }
		internal static byte[] WiXUpFolderBtn { get { return GetData("Blank.ico"); } }

		internal static string Setup { get { return GetText("Setup.vdproj"); } }
		internal static string Setup_PO_free { get { return GetText("Setup_PO_free.vdproj"); } }

		/// <summary>
		/// Every InstallShield property reads one of the same two templates; only the _PO_free
		/// choice differs.
		/// </summary>
		internal static string SetupIs10 { get { return GetText("SetupIs.ism"); } }
		internal static string SetupIs10_PO_free { get { return GetText("SetupIs_PO_free.ism"); } }
		internal static string SetupIs2010 { get { return GetText("SetupIs.ism"); } }
		internal static string SetupIs2010_PO_free { get { return GetText("SetupIs_PO_free.ism"); } }
		internal static string SetupIs2011 { get { return GetText("SetupIs.ism"); } }
		internal static string SetupIs2011_PO_free { get { return GetText("SetupIs_PO_free.ism"); } }
		internal static string SetupIs2012 { get { return GetText("SetupIs.ism"); } }
		internal static string SetupIs2012_PO_free { get { return GetText("SetupIs_PO_free.ism"); } }
		internal static string SetupIs2013 { get { return GetText("SetupIs.ism"); } }
		internal static string SetupIs2013_PO_free { get { return GetText("SetupIs_PO_free.ism"); } }
		internal static string SetupIs2010_prj { get { return GetText("SetupIs.isproj"); } }

		internal static string Setup_vdw { get { return GetText("Setup.wixproj"); } }
		/// <summary>
		/// Only the exact text \WiX\v3.x\ is replaced, e.g. \WiX\v3.x\Wix.targets becomes
		/// \WiX\v4.x\Wix.targets; a path spelled otherwise stays on v3 in the v4 project.
		/// </summary>
		internal static string Setup_vdw_v4 { get { return GetText("Setup.wixproj").Replace("\\WiX\\v3.x\\", "\\WiX\\v4.x\\"); } }
		internal static string Setup_wix { get { return Setup_vdw; } }
		internal static string Setup_wix_v4 { get { return Setup_vdw_v4; } }
		internal static string Product_vdw { get { return GetText("Product.wxs"); } }
		internal static string Product_vdw_multilang { get { return GetText("Product_multilang.wxs"); } }
		internal static string Product_wix { get { return Product_vdw; } }

		internal static string XSLTRef_vdw { get { return GetText("XSLTRef.xml"); } }
		internal static string readme_vdw { get { return GetText("readme.txt"); } }
		internal static string RegisterForCOM { get { return GetText("RegisterForCOM.xml"); } }
		internal static string XslFile { get { return GetText("XslFile.xslt"); } }
		internal static string XslProjectOutput { get { return GetText("XslProjectOutput.xslt"); } }
		internal static string XslRegisterForCOM { get { return GetText("XslRegisterForCOM.xslt"); } }

		/// <summary>
		/// An MSBuild project whose default target runs GenerateBootstrapper; the $...$ fields are
		/// filled by the caller ($Items$ with BootstrapperFile items).
		/// </summary>
		internal static string bootstrapper
		{
			get
			{
				// $ToolsVersion$ and $XmlNS$ stand in the tag without a name, so each takes a
				// whole attribute or nothing. $Items$ has no line break after it, so its text must
				// end its own lines with CRLF. Values go in as is and must be XML-escaped.
				return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
					"<Project $ToolsVersion$ $XmlNS$>\r\n" +
					"    <ItemGroup>\r\n" +
					"$Items$" +
					"    </ItemGroup>\r\n" +
					"    <Target Name=\"Bootstrapper\">\r\n" +
					"        <GenerateBootstrapper ApplicationFile=\"$ApplicationFile$\" ApplicationName=\"$ApplicationName$\" ApplicationUrl=\"$ApplicationUrl$\"\r\n" +
					"            BootstrapperItems=\"@(BootstrapperFile)\" ComponentsLocation=\"$ComponentsLocation$\" ComponentsUrl=\"$ComponentsUrl$\"\r\n" +
					"            CopyComponents=\"$CopyComponents$\" Culture=\"$Culture$\" OutputPath=\"$OutputPath$\" Path=\"$Path$\" SupportUrl=\"$SupportUrl$\" />\r\n" +
					"    </Target>\r\n" +
					"</Project>\r\n";
			}
		}
	}
}

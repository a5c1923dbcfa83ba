namespace ObroVik.IE.SetupWizard
{
	/// <summary>The project templates of the setup wizard and the publish dialog.</summary>
	internal class SetupProject
	{
		/// <summary>
		/// An MSBuild project whose default target runs GenerateBootstrapper; the $...$ fields are
		/// filled by the caller ($Items$ with BootstrapperFile items).
		/// </summary>
		internal static string bootstrapper
		{
			get
			{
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

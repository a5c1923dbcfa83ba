namespace ObroVik.SetupWizard
{
	using System;
	using EnvDTE;

	/// <summary>The installer kinds the Setup Project Wizard writes.</summary>
	internal enum OBDELIXSetupType
	{
		MSI,
		InstallShield,
		InstallShieldLE,
		WiX
	}

	/// <summary>
	/// The target framework code that Visual Studio hands over with a project: the major version
	/// in the high word, the minor one in the low word (2.0 = 0x20000, 3.5 = 0x30005).
	/// </summary>
	internal enum VSProjectTargetFramework : uint
	{
		NETFramework20 = 0x20000,
		NETFramework30 = 0x30000,
		NETFramework35 = 0x30005,
		NETFramework40 = 0x40000,
		NETFramework45 = 0x40005,
		NETFramework451 = 0x40033
	}

	internal static class Registrator
	{
		/// <summary>The full path of the project's built output in its active configuration.</summary>
		public static string GetPrimaryOutput(Project project, out string msg)
		{
			string primary = SetupWizardForm.GetPrimaryOutput(project);
			msg = string.IsNullOrEmpty(primary) ? "The project's output is unknown." : string.Empty;
			return primary;
		}
	}
}

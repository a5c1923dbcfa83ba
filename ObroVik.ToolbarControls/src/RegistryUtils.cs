using System;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// Registry clean-up that the installer runs before it installs or removes the product
	/// ("RemoveRegistryKeys"): the Forms Manager commands under the installed ObroVik .NET entries.
	/// </summary>
	internal class RegistryUtils
	{
		/// <summary>
		/// For each ObroVik .NET version that is installed, refuses one older than the product needs
		/// and removes the commands an earlier installation left under it.
		/// </summary>
		internal static void CheckBeforeInstall()
		{
			if (InstallerUtils.AddADXMSO_2003_LastInstalledVersionFull() != string.Empty)
			{
				if (!InstallerUtils.CheckObroVikMSO_2003_CompatibleVersion())
					throw new Exception(Consts.msgNotCompatibleVersion_ADXMSO2003);
				InstallerUtils.DeleteADXMSO_2003_OL_Command();
				InstallerUtils.DeleteADXMSO_2003_XL_Command();
			}

			if (InstallerUtils.AddADXMSO_2005_LastInstalledVersionFull() != string.Empty)
			{
				if (!InstallerUtils.CheckObroVikMSO_2005_CompatibleVersion())
					throw new Exception(Consts.msgNotCompatibleVersion_ADXMSO2005);
				InstallerUtils.DeleteADXMSO_2005_OL_Command();
				InstallerUtils.DeleteADXMSO_2005_XL_Command();
			}
		}

		/// <summary>
		/// Removes the product's commands under every installed ObroVik .NET version, whatever its
		/// version.
		/// </summary>
		internal static void CheckBeforeUninstall()
		{
			if (InstallerUtils.AddADXMSO_2003_LastInstalledVersionFull() != string.Empty)
			{
				InstallerUtils.DeleteADXMSO_2003_OL_Command();
				InstallerUtils.DeleteADXMSO_2003_XL_Command();
			}

			if (InstallerUtils.AddADXMSO_2005_LastInstalledVersionFull() != string.Empty)
			{
				InstallerUtils.DeleteADXMSO_2005_OL_Command();
				InstallerUtils.DeleteADXMSO_2005_XL_Command();
			}
		}
	}
}

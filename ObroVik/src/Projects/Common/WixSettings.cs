using System;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Which WiX schema the setup wizard writes. WiX 3 unless the user settings key holds a
	/// "WiXVersion" value of 4 or more.
	/// </summary>
	internal class WixSettings
	{
		private static readonly WixSettings instance = new WixSettings();

		public static WixSettings Instance
		{
			get { return instance; }
		}

		public bool IsUsingWix3()
		{
			using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.OpenKey(OBDELIXConstants.obdelixProductSettingsRegKey.TrimEnd('\\'), false))
			{
				if (key.CurrentKey != null)
				{
					string version = Convert.ToString(key.CurrentKey.GetValue("WiXVersion", "3"));
					int major;
					if (int.TryParse(version.Split('.')[0], out major)) return major < 4;
				}
			}
			return true;
		}
	}
}

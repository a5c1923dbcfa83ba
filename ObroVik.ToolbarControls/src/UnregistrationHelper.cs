using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// Undoes InstallerUtils.AssemblyRegistration inside the AppDomain that AssemblyUninstall
	/// creates for it, so the assembly it loads goes away with that domain.
	/// </summary>
	public class UnregistrationHelper : MarshalByRefObject
	{
		/// <summary>
		/// The reverse of the registration: takes the assembly out of the GAC (the reference its
		/// installing path holds), then removes its COM registration.
		/// </summary>
		public void AssemblyUnregister(string assemblyFile)
		{
			string strPath = Path.GetFullPath(assemblyFile);
			AssemblyName assemblyName = AssemblyName.GetAssemblyName(strPath);

			if (GACInstall.IsInstalled(assemblyName.FullName))
				GACInstall.RemoveAssemblyFromCache(assemblyName.FullName, assemblyFile);

			Assembly assembly = Assembly.LoadFrom(strPath);
			new RegistrationServices().UnregisterAssembly(assembly);
		}
	}
}

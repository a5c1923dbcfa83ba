using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The global assembly cache: fusion's assembly cache on Windows; elsewhere (Mono) the gacutil
	/// tool, in the GAC of the first MONO_GAC_PREFIX folder when that is set.
	/// </summary>
	internal class GACInstall
	{
		// FUSION_REFCOUNT_FILEPATH_GUID: the reference is the path of the installing file.
		private static Guid FilePathScheme = new Guid("b02f9d65-fb77-4f7a-afa5-b391309f11c9");

		internal static bool IsInstalled(string assemblyFullName)
		{
			if (!IsWindows)
			{
				// gacutil lists the assemblies of that simple name, one display name per line. A
				// line counts only when it equals the whole full name, case aside, so the name
				// must be in the same form.
				string strOutput = RunGacutil("-l \"" + new AssemblyName(assemblyFullName).Name + "\"");
				foreach (string strLine in strOutput.Split('\n'))
					if (string.Compare(strLine.Trim(), assemblyFullName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						return true;
				return false;
			}

			ASSEMBLY_INFO info = new ASSEMBLY_INFO();
			// cbAssemblyInfo must hold the struct size before the call. Any failing HRESULT, not
			// found included, returns false.
			info.cbAssemblyInfo = Marshal.SizeOf(typeof(ASSEMBLY_INFO));
			return CreateCache().QueryAssemblyInfo(0, assemblyFullName, ref info) == 0;
		}

		/// <summary>
		/// Installs the assembly file, replacing the copy in the cache, with the given file path as
		/// the reference that holds it there.
		/// </summary>
		internal static void AddAssemblyToCache(string assemblyPath, string referenceId)
		{
			// On Mono, referenceId is not used: gacutil installs without a reference.
			if (!IsWindows)
			{
				RunGacutil("-i \"" + assemblyPath + "\"");
				return;
			}

			// IASSEMBLYCACHE_INSTALL_FLAG_FORCE_REFRESH
			Marshal.ThrowExceptionForHR(CreateCache().InstallAssembly(2, assemblyPath, Reference(referenceId)));
		}

		/// <summary>
		/// Releases the reference that AddAssemblyToCache took, which removes the assembly when no
		/// other reference holds it.
		/// </summary>
		internal static void RemoveAssemblyFromCache(string assemblyFullName, string referenceId)
		{
			if (!IsWindows)
			{
				// gacutil -u takes no reference here, so the removal ignores referenceId.
				RunGacutil("-u \"" + assemblyFullName + "\"");
				return;
			}

			int disposition;
			// The disposition is not read. Only a failing HRESULT throws.
			Marshal.ThrowExceptionForHR(CreateCache().UninstallAssembly(0, assemblyFullName, Reference(referenceId), out disposition));
		}

		private static bool IsWindows
		{
			// Any platform other than Win32NT takes the gacutil path.
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		private static string RunGacutil(string arguments)
		{
			string strPrefix = Environment.GetEnvironmentVariable("MONO_GAC_PREFIX");
			if (!string.IsNullOrEmpty(strPrefix))
				arguments += " -root \"" + Path.Combine(strPrefix.Split(Path.PathSeparator)[0], "lib") + "\"";

			ProcessStartInfo info = new ProcessStartInfo("gacutil", arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				// Stderr is read in the background while stdout is read to the end. Reading one
				// after the other could block when the tool fills the stderr pipe.
				var errorRead = process.StandardError.ReadToEndAsync();
				string strOutput = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// A non-zero exit throws with both outputs. IsInstalled therefore needs gacutil -l
				// to exit with 0 when nothing matches.
				if (process.ExitCode != 0)
					throw new ApplicationException("gacutil " + arguments + ": " + strOutput + errorRead.Result);
				return strOutput;
			}
		}

		private static FUSION_INSTALL_REFERENCE[] Reference(string referenceId)
		{
			FUSION_INSTALL_REFERENCE reference = new FUSION_INSTALL_REFERENCE();
			reference.cbSize = Marshal.SizeOf(typeof(FUSION_INSTALL_REFERENCE));
			reference.guidScheme = FilePathScheme;
			reference.szIdentifier = referenceId;
			// Both fields carry the same path.
			reference.szNonCannonicalData = referenceId;
			return new FUSION_INSTALL_REFERENCE[] { reference };
		}

		private static IAssemblyCache CreateCache()
		{
			IAssemblyCache cache;
			Marshal.ThrowExceptionForHR(CreateAssemblyCache(out cache, 0));
			return cache;
		}

		[DllImport("fusion.dll")]
		private static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, int dwReserved);

		/// <summary>
		/// The methods keep the order of the native interface's vtable. The members not called here
		/// still hold their slots.
		/// </summary>
		[ComImport, Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IAssemblyCache
		{
			[PreserveSig]
			int UninstallAssembly(int dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, [MarshalAs(UnmanagedType.LPArray)] FUSION_INSTALL_REFERENCE[] pRefData, out int pulDisposition);
			[PreserveSig]
			int QueryAssemblyInfo(int dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, ref ASSEMBLY_INFO pAsmInfo);
			[PreserveSig]
			int CreateAssemblyCacheItem(int dwFlags, IntPtr pvReserved, out IntPtr ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);
			[PreserveSig]
			int CreateAssemblyScavenger(out IntPtr ppAsmScavenger);
			[PreserveSig]
			int InstallAssembly(int dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, [MarshalAs(UnmanagedType.LPArray)] FUSION_INSTALL_REFERENCE[] pRefData);
		}

		/// <summary>
		/// Field order and Unicode strings follow the native struct. cbSize comes from
		/// Marshal.SizeOf of this layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct FUSION_INSTALL_REFERENCE
		{
			public int cbSize;
			public int dwFlags;
			public Guid guidScheme;
			public string szIdentifier;
			public string szNonCannonicalData;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct ASSEMBLY_INFO
		{
			public int cbAssemblyInfo;
			public int dwAssemblyFlags;
			public long uliAssemblySizeInKB;
			public string pszCurrentAssemblyPathBuf;
			public int cchBuf;
		}
	}
}

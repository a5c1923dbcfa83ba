using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

// Minimal working versions of members that other parts of the work own (the message box, the
// deployment helpers, the exception dialog, the registry declarations and the package), written so
// that the publish dialog builds and runs; they are folded into their owners' files.

namespace ObroVik.Projects.Common
{
	internal enum MessageBoxExButtons { Ok }

	internal enum MessageBoxExIcon { Error, Information, Warning }

	internal static partial class Utilities
	{
		internal enum PublishType { Unknown, Local, Server, Ftp, WebSite }

		public static DialogResult MessageBox(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			MessageBoxIcon boxIcon = icon == MessageBoxExIcon.Error ? MessageBoxIcon.Error : icon == MessageBoxExIcon.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
			Form form = owner as Form;
			return form != null ? System.Windows.Forms.MessageBox.Show(form, text, caption, MessageBoxButtons.OK, boxIcon)
				: System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, boxIcon);
		}

		/// <summary>
		/// Tells what kind of place a publishing location or URL names: ftp:// is Ftp, http(s):// a
		/// Web site, \\server\share a Server, file:// or a path Local. A relative path starting with
		/// "." is resolved against baseDir.
		/// </summary>
		public static PublishType ParseTargetLocation(ref string location, string baseDir)
		{
			string loc = (location ?? String.Empty).Trim();
			if (loc.Length == 0)
				return PublishType.Unknown;
			if (loc.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
				return PublishType.Ftp;
			if (loc.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || loc.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				return PublishType.WebSite;
			if (loc.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				loc = new Uri(loc).LocalPath;
			if (loc.StartsWith(@"\\") || loc.StartsWith("//"))
			{
				location = loc;
				return PublishType.Server;
			}
			if (loc.IndexOf("://", StringComparison.Ordinal) >= 0 || loc.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return PublishType.Unknown;
			if (loc.StartsWith(".") && !String.IsNullOrEmpty(baseDir))
				loc = Path.GetFullPath(Path.Combine(baseDir, loc));
			location = loc;
			return PublishType.Local;
		}

		/// <summary>
		/// Lists, ';'-separated, the public classes of an assembly that derive from the named base
		/// type. False when the assembly can't be read.
		/// </summary>
		public static bool CollectAssemblyPublicTypes(string path, string baseTypeFullName, out string types)
		{
			types = String.Empty;
			try
			{
				Assembly assembly = Assembly.LoadFrom(path);
				foreach (Type type in assembly.GetExportedTypes())
					for (Type b = type.BaseType; b != null; b = b.BaseType)
						if (b.FullName == baseTypeFullName)
						{
							types += (types.Length > 0 ? ";" : String.Empty) + type.FullName;
							break;
						}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool IsNullOrEmpty(string value)
		{
			return String.IsNullOrEmpty(value);
		}

		public static bool IsXPAndAbove()
		{
			Version v = Environment.OSVersion.Version;
			return Environment.OSVersion.Platform != PlatformID.Win32NT || v.Major > 5 || (v.Major == 5 && v.Minor >= 1);
		}

		public static bool CheckSystemWow64Support(ref bool x86Process)
		{
			x86Process = !Environment.Is64BitProcess;
			return Environment.Is64BitOperatingSystem;
		}
	}

	/// <summary>Shows an error to the user.</summary>
	internal static class OBDELIXExceptionManager
	{
		public enum UserErrorDefaultButton { Default, Button1, Button2, Button3 }

		public static DialogResult ShowDialog(IWin32Window owner, Exception e)
		{
			return ShowDialog(owner, e, MessageBoxButtons.OK, MessageBoxIcon.Error, UserErrorDefaultButton.Default);
		}

		public static DialogResult ShowDialog(IWin32Window owner, Exception e, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return ShowDialog(owner, e, buttons, icon, UserErrorDefaultButton.Default);
		}

		public static DialogResult ShowDialog(IWin32Window owner, Exception e, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			MessageBoxDefaultButton button = defaultButton == UserErrorDefaultButton.Button2 ? MessageBoxDefaultButton.Button2
				: defaultButton == UserErrorDefaultButton.Button3 ? MessageBoxDefaultButton.Button3 : MessageBoxDefaultButton.Button1;
			Form form = owner as Form;
			return form != null ? MessageBox.Show(form, e.Message, "ObroVik for Internet Explorer and .NET", buttons, icon, button)
				: MessageBox.Show(e.Message, "ObroVik for Internet Explorer and .NET", buttons, icon, button);
		}
	}

	internal enum OBDELIXRegistryRootKeys : int
	{
		rrkClassesRoot = unchecked((int)0x80000000),
		rrkCurrentUser = unchecked((int)0x80000001),
		rrkLocalMachine = unchecked((int)0x80000002),
		rrkUsers = unchecked((int)0x80000003),
		rrkPerformanceData = unchecked((int)0x80000004),
		rrkCurrentConfig = unchecked((int)0x80000005),
		rrkDynData = unchecked((int)0x80000006)
	}

	internal enum OBDELIXTargetRegistryHive { Key32Bit, Key64Bit }

	internal static class WinAPI
	{
		public const int KEY_WOW64_32KEY = 0x200, KEY_WOW64_64KEY = 0x100, KEY_READ = 0x20019, KEY_CREATE_SUB_KEY = 4,
			KEY_SET_VALUE = 2, KEY_ENUMERATE_SUB_KEYS = 8, KEY_QUERY_VALUE = 1, REG_OPTION_NON_VOLATILE = 0,
			ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, REG_NONE = 0, REG_SZ = 1, REG_EXPAND_SZ = 2, REG_BINARY = 3,
			REG_DWORD = 4, REG_DWORD_LITTLE_ENDIAN = 4, REG_MULTI_SZ = 7, REG_QWORD = 11, REG_QWORD_LITTLE_ENDIAN = 11;

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
		public static extern int RegOpenKeyEx(int hKey, ref string subKey, int options, int sam, ref int result);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegCreateKeyExW")]
		public static extern int RegCreateKeyEx(int hKey, ref string subKey, int reserved, IntPtr cls, int options, int sam, IntPtr sa, ref int result, ref int disposition);
		[DllImport("advapi32.dll")]
		public static extern int RegCloseKey(int hKey);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryInfoKeyW")]
		public static extern int RegQueryInfoKey(int hKey, IntPtr cls, IntPtr cchClass, IntPtr reserved, ref int subKeys, ref int maxSubKeyLen, IntPtr maxClassLen, ref int values, ref int maxValueNameLen, ref int maxValueLen, IntPtr securityDescriptor, IntPtr lastWriteTime);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegEnumKeyExW")]
		public static extern int RegEnumKeyEx(int hKey, int index, IntPtr name, ref int cchName, IntPtr reserved, IntPtr cls, IntPtr cchClass, ref System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegEnumValueW")]
		public static extern int RegEnumValue(int hKey, int index, IntPtr name, ref int cchName, IntPtr reserved, IntPtr type, IntPtr data, IntPtr cbData);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteKeyW")]
		public static extern int RegDeleteKey(int hKey, ref string subKey);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteKeyExW")]
		public static extern int RegDeleteKeyEx(int hKey, ref string subKey, int sam, int reserved);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteValueW")]
		public static extern int RegDeleteValue(int hKey, ref string valueName);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegSetValueExW")]
		public static extern int RegSetValueEx(int hKey, ref string valueName, int reserved, int type, IntPtr data, int cbData);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
		public static extern int RegQueryValueEx(int hKey, ref string valueName, int reserved, ref int type, IntPtr data, ref int cbData);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetSystemWow64DirectoryW")]
		public static extern uint GetSystemWow64Directory(StringBuilder buffer, uint size);
		[DllImport("kernel32.dll")]
		public static extern bool IsWow64Process(IntPtr process, ref bool wow64Process);
		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
	}
}

namespace ObroVik.IE.Wizard
{
	/// <summary>The add-in's package: hands out the host's services.</summary>
	public class ADXIEPackage
	{
		private readonly System.IServiceProvider host;

		public ADXIEPackage(System.IServiceProvider host)
		{
			this.host = host;
		}

		public object GetServiceObject(Type serviceType)
		{
			return host != null ? host.GetService(serviceType) : null;
		}
	}
}

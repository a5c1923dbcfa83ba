using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	// Minimal versions of what other issues provide (registry wrapper's root keys, views and
	// advapi32 declarations; the error dialog), kept here so that the project wizard builds
	// on its own. They are to be folded into the fuller versions at merge.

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

	internal enum OBDELIXTargetRegistryHive
	{
		Key32Bit,
		Key64Bit
	}

	internal static class WinAPI
	{
		public const int KEY_QUERY_VALUE = 0x1;
		public const int KEY_SET_VALUE = 0x2;
		public const int KEY_CREATE_SUB_KEY = 0x4;
		public const int KEY_ENUMERATE_SUB_KEYS = 0x8;
		public const int KEY_WOW64_64KEY = 0x100;
		public const int KEY_WOW64_32KEY = 0x200;
		public const int KEY_READ = 0x20019;
		public const int REG_OPTION_NON_VOLATILE = 0;
		public const int ERROR_SUCCESS = 0;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int REG_NONE = 0;
		public const int REG_SZ = 1;
		public const int REG_EXPAND_SZ = 2;
		public const int REG_BINARY = 3;
		public const int REG_DWORD = 4;
		public const int REG_DWORD_LITTLE_ENDIAN = 4;
		public const int REG_MULTI_SZ = 7;
		public const int REG_QWORD = 11;
		public const int REG_QWORD_LITTLE_ENDIAN = 11;

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
		public static extern int RegOpenKeyEx(int hKey, ref string subKey, int options, int samDesired, ref int result);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegCreateKeyExW")]
		public static extern int RegCreateKeyEx(int hKey, ref string subKey, int reserved, IntPtr lpClass, int options, int samDesired, IntPtr securityAttributes, ref int result, ref int disposition);
		[DllImport("advapi32.dll")]
		public static extern int RegCloseKey(int hKey);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryInfoKeyW")]
		public static extern int RegQueryInfoKey(int hKey, IntPtr lpClass, IntPtr lpcClass, IntPtr reserved, ref int subKeys, ref int maxSubKeyLen, IntPtr maxClassLen, ref int values, ref int maxValueNameLen, ref int maxValueLen, IntPtr securityDescriptor, IntPtr lastWriteTime);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegEnumKeyExW")]
		public static extern int RegEnumKeyEx(int hKey, int index, IntPtr name, ref int nameLen, IntPtr reserved, IntPtr lpClass, IntPtr lpcClass, ref System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegEnumValueW")]
		public static extern int RegEnumValue(int hKey, int index, IntPtr valueName, ref int valueNameLen, IntPtr reserved, IntPtr type, IntPtr data, IntPtr dataLen);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteKeyW")]
		public static extern int RegDeleteKey(int hKey, ref string subKey);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteKeyExW")]
		public static extern int RegDeleteKeyEx(int hKey, ref string subKey, int samDesired, int reserved);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegDeleteValueW")]
		public static extern int RegDeleteValue(int hKey, ref string valueName);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegSetValueExW")]
		public static extern int RegSetValueEx(int hKey, ref string valueName, int reserved, int type, IntPtr data, int dataLen);
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
		public static extern int RegQueryValueEx(int hKey, ref string valueName, int reserved, ref int type, IntPtr data, ref int dataLen);
	}

	internal static class OBDELIXExceptionManager
	{
		public static void ShowError(IWin32Window owner, Exception ex)
		{
			System.Windows.Forms.MessageBox.Show(owner, ex.Message, "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	internal static partial class Utilities
	{
		public static bool IsNullOrEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsXPAndAbove()
		{
			return Environment.OSVersion.Version >= new Version(5, 1);
		}

		/// <summary>True on a 64-bit system; systemIs32Bits tells the opposite.</summary>
		public static bool CheckSystemWow64Support(ref bool systemIs32Bits)
		{
			systemIs32Bits = !Environment.Is64BitOperatingSystem;
			return Environment.Is64BitOperatingSystem;
		}
	}
}

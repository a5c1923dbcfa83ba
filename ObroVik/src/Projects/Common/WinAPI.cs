using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The advapi32 registry functions and kernel32 WOW64 queries that the registry wrapper calls,
	/// bound to the Unicode (W) exports. Keys are int handles as the callers keep them; they are
	/// widened with new IntPtr(int), which sign-extends the predefined keys (0x80000002...) as a
	/// 64-bit process needs. Outside Windows there is no advapi32: the Reg* calls go to the managed
	/// stand-in Stubs.Advapi32 over Microsoft.Win32.RegistryKey, and there is no WOW64 directory.
	/// The certificate dialogs of X509Certificate2UI (cryptui), which Mono does not implement, go to
	/// the stand-in Stubs.CryptUI there.
	/// </summary>
	internal static class WinAPI
	{
		#region Consts
		/// <summary>
		/// Win32 error codes. The Reg* functions return them directly rather than through the last
		/// error.
		/// </summary>
		public const int ERROR_SUCCESS = 0;
		public const int ERROR_FILE_NOT_FOUND = 2;

		public const int KEY_QUERY_VALUE = 0x1;
		public const int KEY_SET_VALUE = 0x2;
		public const int KEY_CREATE_SUB_KEY = 0x4;
		public const int KEY_ENUMERATE_SUB_KEYS = 0x8;
		/// <summary>
		/// OR one of these into samDesired to pick the 64- or 32-bit registry view. Without either,
		/// a 32-bit process on 64-bit Windows is sent to the 32-bit view.
		/// </summary>
		public const int KEY_WOW64_64KEY = 0x100;
		public const int KEY_WOW64_32KEY = 0x200;
		/// <summary>
		/// STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY: 0x20000 +
		/// 0x1 + 0x8 + 0x10 = 0x20019.
		/// </summary>
		public const int KEY_READ = 0x20019;
		public const int REG_OPTION_NON_VOLATILE = 0;

		public const int REG_NONE = 0;
		public const int REG_SZ = 1;
		public const int REG_EXPAND_SZ = 2;
		public const int REG_BINARY = 3;
		public const int REG_DWORD = 4;
		public const int REG_DWORD_LITTLE_ENDIAN = 4;
		public const int REG_MULTI_SZ = 7;
		public const int REG_QWORD = 11;
		public const int REG_QWORD_LITTLE_ENDIAN = 11;
		#endregion Consts

		/// <summary>
		/// Only the NT family counts as Windows; any other platform sends the calls to
		/// Stubs.Advapi32 and Stubs.CryptUI.
		/// </summary>
		private static readonly bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		private static int ToHandle(IntPtr hkey)
		{
			// Keeps the low 32 bits; unchecked makes a value outside int range wrap instead of
			// throwing OverflowException. E.g. 0xFFFFFFFF80000002 gives 0x80000002 (-2147483646),
			// which new IntPtr(int) widens back to the same handle.
			return unchecked((int)hkey.ToInt64());
		}

		#region Registry
		public static int RegOpenKeyEx(int hKey, ref string subKey, int options, int samDesired, ref int phkResult)
		{
			if (!windows)
				return Stubs.Advapi32.RegOpenKeyEx(hKey, subKey, samDesired, ref phkResult);
			IntPtr result;
			int res = RegOpenKeyExW(new IntPtr(hKey), subKey, options, samDesired, out result);
			// phkResult is written only on success; after a failure the caller's value is left as
			// it was.
			if (res == ERROR_SUCCESS) phkResult = ToHandle(result);
			return res;
		}

		public static int RegCreateKeyEx(int hKey, ref string subKey, int reserved, IntPtr lpClass, int options, int samDesired,
			IntPtr lpSecurityAttributes, ref int phkResult, ref int lpdwDisposition)
		{
			if (!windows)
				return Stubs.Advapi32.RegCreateKeyEx(hKey, subKey, samDesired, ref phkResult, ref lpdwDisposition);
			IntPtr result;
			int res = RegCreateKeyExW(new IntPtr(hKey), subKey, reserved, lpClass, options, samDesired, lpSecurityAttributes,
				out result, out lpdwDisposition);
			if (res == ERROR_SUCCESS) phkResult = ToHandle(result);
			return res;
		}

		public static int RegCloseKey(int hKey)
		{
			// The IntPtr argument picks the native overload; passing the int would call this
			// method again without end.
			return windows ? RegCloseKey(new IntPtr(hKey)) : Stubs.Advapi32.RegCloseKey(hKey);
		}

		/// <summary>The arguments stand in the native order; the callers ask only for the counts and lengths.</summary>
		public static int RegQueryInfoKey(int hKey, IntPtr lpClass, IntPtr lpcchClass, IntPtr lpReserved, ref int lpcSubKeys,
			ref int lpcbMaxSubKeyLen, IntPtr lpcbMaxClassLen, ref int lpcValues, ref int lpcbMaxValueNameLen,
			ref int lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, IntPtr lpftLastWriteTime)
		{
			// The native lengths of the longest subkey and value names count UTF-16 characters
			// without the terminating null, so a name buffer needs one more; the longest value
			// length is in bytes.
			if (windows)
				return RegQueryInfoKeyW(new IntPtr(hKey), lpClass, lpcchClass, lpReserved, ref lpcSubKeys, ref lpcbMaxSubKeyLen,
					lpcbMaxClassLen, ref lpcValues, ref lpcbMaxValueNameLen, ref lpcbMaxValueLen, lpcbSecurityDescriptor, lpftLastWriteTime);
			return Stubs.Advapi32.RegQueryInfoKey(hKey, out lpcSubKeys, out lpcbMaxSubKeyLen, out lpcValues,
				out lpcbMaxValueNameLen, out lpcbMaxValueLen);
		}

		/// <summary>
		/// lpName is a buffer the caller allocates and frees. lpcchName goes in as its size in
		/// characters, including the null, and comes back as the characters written, without it.
		/// </summary>
		public static int RegEnumKeyEx(int hKey, int dwIndex, IntPtr lpName, ref int lpcchName, IntPtr lpReserved,
			IntPtr lpClass, IntPtr lpcchClass, ref System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime)
		{
			if (windows)
				return RegEnumKeyExW(new IntPtr(hKey), dwIndex, lpName, ref lpcchName, lpReserved, lpClass, lpcchClass, ref lpftLastWriteTime);
			return Stubs.Advapi32.RegEnumKeyEx(hKey, dwIndex, lpName, ref lpcchName);
		}

		public static int RegEnumValue(int hKey, int dwIndex, IntPtr lpValueName, ref int lpcchValueName, IntPtr lpReserved,
			IntPtr lpType, IntPtr lpData, IntPtr lpcbData)
		{
			if (windows)
				return RegEnumValueW(new IntPtr(hKey), dwIndex, lpValueName, ref lpcchValueName, lpReserved, lpType, lpData, lpcbData);
			return Stubs.Advapi32.RegEnumValue(hKey, dwIndex, lpValueName, ref lpcchValueName);
		}

		public static int RegDeleteKey(int hKey, ref string subKey)
		{
			return windows ? RegDeleteKeyW(new IntPtr(hKey), subKey) : Stubs.Advapi32.RegDeleteKey(hKey, subKey, 0);
		}

		public static int RegDeleteKeyEx(int hKey, ref string subKey, int samDesired, int reserved)
		{
			return windows ? RegDeleteKeyExW(new IntPtr(hKey), subKey, samDesired, reserved) : Stubs.Advapi32.RegDeleteKey(hKey, subKey, samDesired);
		}

		public static int RegDeleteValue(int hKey, ref string valueName)
		{
			return windows ? RegDeleteValueW(new IntPtr(hKey), valueName) : Stubs.Advapi32.RegDeleteValue(hKey, valueName);
		}

		/// <summary>
		/// cbData is in bytes and, for REG_SZ, counts the terminating null: "abc" takes (3 + 1) * 2
		/// = 8.
		/// </summary>
		public static int RegSetValueEx(int hKey, ref string valueName, int reserved, int dwType, IntPtr lpData, int cbData)
		{
			if (windows)
				return RegSetValueExW(new IntPtr(hKey), valueName, reserved, dwType, lpData, cbData);
			return Stubs.Advapi32.RegSetValueEx(hKey, valueName, dwType, lpData, cbData);
		}

		public static int RegQueryValueEx(int hKey, ref string valueName, int reserved, ref int lpType, IntPtr lpData, ref int lpcbData)
		{
			// reserved is not passed on, as the native lpReserved must be NULL. With lpData
			// IntPtr.Zero, lpcbData comes back as the size needed; a buffer too small gives
			// ERROR_MORE_DATA with the needed size in lpcbData.
			if (windows)
				return RegQueryValueExW(new IntPtr(hKey), valueName, IntPtr.Zero, ref lpType, lpData, ref lpcbData);
			return Stubs.Advapi32.RegQueryValueEx(hKey, valueName, ref lpType, lpData, ref lpcbData);
		}
		#endregion Registry

		#region WOW64
		/// <summary>Returns the length of the WOW64 system folder's path, or 0 where the system has none.</summary>
		public static uint GetSystemWow64Directory(StringBuilder lpBuffer, uint uSize)
		{
			return windows ? GetSystemWow64DirectoryW(lpBuffer, uSize) : 0;
		}

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error read the cause when this returns false.
		/// wow64Process becomes true only for a 32-bit process on 64-bit Windows.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool IsWow64Process(IntPtr hProcess, ref bool wow64Process);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();
		#endregion WOW64

		#region Windows
		/// <summary>
		/// Sequential layout matches the Win32 RECT. Right and Bottom lie just outside the window,
		/// so width is Right - Left, e.g. 740 - 100 = 640.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
		#endregion Windows

		#region Certificate dialogs
		public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message,
			X509SelectionFlag selectionFlag, IntPtr hwndParent)
		{
			return windows ? X509Certificate2UI.SelectFromCollection(certificates, title, message, selectionFlag, hwndParent)
				: Stubs.CryptUI.SelectFromCollection(certificates, title, message, selectionFlag, hwndParent);
		}

		public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
		{
			if (windows)
				X509Certificate2UI.DisplayCertificate(certificate, hwndParent);
			else
				Stubs.CryptUI.DisplayCertificate(certificate, hwndParent);
		}
		#endregion Certificate dialogs

		#region Native
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegOpenKeyExW(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegCreateKeyExW(IntPtr hKey, string lpSubKey, int Reserved, IntPtr lpClass, int dwOptions,
			int samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, out int lpdwDisposition);

		[DllImport("advapi32.dll")]
		private static extern int RegCloseKey(IntPtr hKey);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegQueryInfoKeyW(IntPtr hKey, IntPtr lpClass, IntPtr lpcchClass, IntPtr lpReserved,
			ref int lpcSubKeys, ref int lpcbMaxSubKeyLen, IntPtr lpcbMaxClassLen, ref int lpcValues,
			ref int lpcbMaxValueNameLen, ref int lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, IntPtr lpftLastWriteTime);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegEnumKeyExW(IntPtr hKey, int dwIndex, IntPtr lpName, ref int lpcchName, IntPtr lpReserved,
			IntPtr lpClass, IntPtr lpcchClass, ref System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegEnumValueW(IntPtr hKey, int dwIndex, IntPtr lpValueName, ref int lpcchValueName,
			IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteKeyW(IntPtr hKey, string lpSubKey);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteKeyExW(IntPtr hKey, string lpSubKey, int samDesired, int Reserved);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteValueW(IntPtr hKey, string lpValueName);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegSetValueExW(IntPtr hKey, string lpValueName, int Reserved, int dwType, IntPtr lpData, int cbData);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegQueryValueExW(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref int lpType,
			IntPtr lpData, ref int lpcbData);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern uint GetSystemWow64DirectoryW(StringBuilder lpBuffer, uint uSize);
		#endregion Native
	}
}

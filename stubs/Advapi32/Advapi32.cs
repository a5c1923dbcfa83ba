// Stand-in for the registry functions of advapi32.dll, which Mono does not have. Outside Windows,
// ObroVik.dll's WinAPI hands its Reg* calls here. It keeps a table of int handles, each naming a key
// of Microsoft.Win32's registry (Mono's registry emulated in files), and does the work itself: open,
// create, close, query the counts, enumerate keys and values into the caller's buffers as UTF-16,
// set and query values with the REG_* types, delete keys and values. The return codes are the
// Win32 ones. Under Mono both views (KEY_WOW64_32KEY, KEY_WOW64_64KEY) reach the one registry.
// Mono keeps one state per key folder, and closing any RegistryKey on it spoils the others on the
// same key, so each call opens its key afresh and none is closed; writes are flushed at once.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Stubs
{
	public static class Advapi32
	{
		const int ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_HANDLE = 6,
			ERROR_MORE_DATA = 234, ERROR_NO_MORE_ITEMS = 259;
		const int KEY_SET_VALUE = 2, KEY_CREATE_SUB_KEY = 4, KEY_WOW64_64KEY = 0x100, KEY_WOW64_32KEY = 0x200;
		const int REG_SZ = 1, REG_EXPAND_SZ = 2, REG_BINARY = 3, REG_DWORD = 4, REG_MULTI_SZ = 7, REG_QWORD = 11;

		/// <summary>An open key: the hive and view it stands in, its path from the hive, and its access.</summary>
		class Entry
		{
			public RegistryHive Hive;
			public RegistryView View;
			public string Path;
			public bool Writable;

			/// <summary>The key as it is now; null once it has been deleted.</summary>
			public RegistryKey Key
			{
				get { return Open(Hive, View, Path, Writable); }
			}
		}

		static readonly Dictionary<int, Entry> handles = new Dictionary<int, Entry>();
		static int lastHandle = 0x1000;

		/// <summary>
		/// The entry of an open handle, with its key. The predefined keys HKEY_CLASSES_ROOT (0x80000000)
		/// to HKEY_DYN_DATA (0x80000006) are always open.
		/// </summary>
		static Entry Find(int hKey, out RegistryKey key)
		{
			Entry entry;
			uint root = unchecked((uint)hKey);
			if (root >= 0x80000000 && root <= 0x80000006)
			{
				RegistryHive[] hives = { RegistryHive.ClassesRoot, RegistryHive.CurrentUser, RegistryHive.LocalMachine,
					RegistryHive.Users, RegistryHive.PerformanceData, RegistryHive.CurrentConfig, RegistryHive.DynData };
				entry = new Entry { Hive = hives[root - 0x80000000], View = RegistryView.Default, Path = "", Writable = true };
			}
			else
			{
				lock (handles)
					handles.TryGetValue(hKey, out entry);
			}
			key = entry == null ? null : entry.Key;
			return key == null ? null : entry;
		}

		static RegistryView ViewOf(int samDesired, RegistryView parentView)
		{
			if ((samDesired & KEY_WOW64_64KEY) != 0) return RegistryView.Registry64;
			if ((samDesired & KEY_WOW64_32KEY) != 0) return RegistryView.Registry32;
			return parentView;
		}

		static string Join(string path, string subKey)
		{
			if (string.IsNullOrEmpty(subKey)) return path;
			return path.Length == 0 ? subKey : path + "\\" + subKey;
		}

		/// <summary>Opens a key by its path from the hive; null when it does not exist.</summary>
		static RegistryKey Open(RegistryHive hive, RegistryView view, string path, bool writable)
		{
			RegistryKey root = RegistryKey.OpenBaseKey(hive, view);
			return path.Length == 0 ? root : root.OpenSubKey(path, writable);
		}

		static int Add(Entry entry)
		{
			lock (handles)
			{
				lastHandle += 4;
				handles[lastHandle] = entry;
				return lastHandle;
			}
		}

		static int ErrorOf(Exception e)
		{
			return (e is UnauthorizedAccessException || e is System.Security.SecurityException) ? ERROR_ACCESS_DENIED : ERROR_FILE_NOT_FOUND;
		}

		public static int RegOpenKeyEx(int hKey, string subKey, int samDesired, ref int phkResult)
		{
			RegistryKey key;
			Entry parent = Find(hKey, out key);
			if (parent == null) return ERROR_INVALID_HANDLE;
			try
			{
				var entry = new Entry { Hive = parent.Hive, View = ViewOf(samDesired, parent.View), Path = Join(parent.Path, subKey),
					Writable = (samDesired & (KEY_SET_VALUE | KEY_CREATE_SUB_KEY)) != 0 };
				if (entry.Key == null) return ERROR_FILE_NOT_FOUND;
				phkResult = Add(entry);
				return ERROR_SUCCESS;
			}
			catch (Exception e)
			{
				return ErrorOf(e);
			}
		}

		/// <summary>Creates the key or opens it; lpdwDisposition is 1 for a new key, 2 for an existing one.</summary>
		public static int RegCreateKeyEx(int hKey, string subKey, int samDesired, ref int phkResult, ref int lpdwDisposition)
		{
			RegistryKey key;
			Entry parent = Find(hKey, out key);
			if (parent == null) return ERROR_INVALID_HANDLE;
			try
			{
				var entry = new Entry { Hive = parent.Hive, View = ViewOf(samDesired, parent.View), Path = Join(parent.Path, subKey), Writable = true };
				lpdwDisposition = entry.Key == null ? 1 : 2;
				if (lpdwDisposition == 1)
					RegistryKey.OpenBaseKey(entry.Hive, entry.View).CreateSubKey(entry.Path).Flush();
				phkResult = Add(entry);
				return ERROR_SUCCESS;
			}
			catch (Exception e)
			{
				return ErrorOf(e);
			}
		}

		public static int RegCloseKey(int hKey)
		{
			if (unchecked((uint)hKey) >= 0x80000000 && unchecked((uint)hKey) <= 0x80000006) return ERROR_SUCCESS;
			lock (handles)
				return handles.Remove(hKey) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
		}

		/// <summary>The counts and the longest names (in characters) and data (in bytes) of a key.</summary>
		public static int RegQueryInfoKey(int hKey, out int subKeys, out int maxSubKeyLen, out int values, out int maxValueNameLen, out int maxValueLen)
		{
			subKeys = maxSubKeyLen = values = maxValueNameLen = maxValueLen = 0;
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			string[] names = key.GetSubKeyNames();
			subKeys = names.Length;
			foreach (string name in names) maxSubKeyLen = Math.Max(maxSubKeyLen, name.Length);
			names = key.GetValueNames();
			values = names.Length;
			foreach (string name in names)
			{
				int type;
				maxValueNameLen = Math.Max(maxValueNameLen, name.Length);
				maxValueLen = Math.Max(maxValueLen, DataOf(key, name, out type).Length);
			}
			return ERROR_SUCCESS;
		}

		public static int RegEnumKeyEx(int hKey, int index, IntPtr name, ref int cchName)
		{
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			return CopyName(key.GetSubKeyNames(), index, name, ref cchName);
		}

		public static int RegEnumValue(int hKey, int index, IntPtr name, ref int cchName)
		{
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			return CopyName(key.GetValueNames(), index, name, ref cchName);
		}

		/// <summary>Writes names[index] with its null into a buffer of cchName characters; cchName becomes its length.</summary>
		static int CopyName(string[] names, int index, IntPtr buffer, ref int cchName)
		{
			if (index < 0 || index >= names.Length) return ERROR_NO_MORE_ITEMS;
			string name = names[index];
			if (cchName <= name.Length)
			{
				cchName = name.Length + 1;
				return ERROR_MORE_DATA;
			}
			byte[] bytes = Encoding.Unicode.GetBytes(name + "\0");
			Marshal.Copy(bytes, 0, buffer, bytes.Length);
			cchName = name.Length;
			return ERROR_SUCCESS;
		}

		/// <summary>Deletes a subkey that has no subkeys of its own, whatever access the parent handle has.</summary>
		public static int RegDeleteKey(int hKey, string subKey, int samDesired)
		{
			RegistryKey key;
			Entry parent = Find(hKey, out key);
			if (parent == null) return ERROR_INVALID_HANDLE;
			try
			{
				RegistryKey writable = Open(parent.Hive, ViewOf(samDesired, parent.View), parent.Path, true);
				RegistryKey child = writable.OpenSubKey(subKey);
				if (child == null) return ERROR_FILE_NOT_FOUND;
				if (child.SubKeyCount > 0) return ERROR_ACCESS_DENIED;
				writable.DeleteSubKey(subKey);
				return ERROR_SUCCESS;
			}
			catch (Exception e)
			{
				return ErrorOf(e);
			}
		}

		public static int RegDeleteValue(int hKey, string valueName)
		{
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			try
			{
				if (key.GetValue(valueName) == null) return ERROR_FILE_NOT_FOUND;
				key.DeleteValue(valueName);
				key.Flush();
				return ERROR_SUCCESS;
			}
			catch (Exception e)
			{
				return ErrorOf(e);
			}
		}

		/// <summary>Stores cbData bytes at data as a value of the given REG_* type.</summary>
		public static int RegSetValueEx(int hKey, string valueName, int type, IntPtr data, int cbData)
		{
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			byte[] bytes = new byte[cbData];
			if (cbData > 0) Marshal.Copy(data, bytes, 0, cbData);
			string text = Encoding.Unicode.GetString(bytes);
			try
			{
				switch (type)
				{
					case REG_SZ:
					case REG_EXPAND_SZ:
						int end = text.IndexOf('\0');
						key.SetValue(valueName, end < 0 ? text : text.Substring(0, end),
							type == REG_SZ ? RegistryValueKind.String : RegistryValueKind.ExpandString);
						break;
					case REG_MULTI_SZ:
						key.SetValue(valueName, text.TrimEnd('\0').Split('\0'), RegistryValueKind.MultiString);
						break;
					case REG_DWORD:
						key.SetValue(valueName, BitConverter.ToInt32(bytes, 0), RegistryValueKind.DWord);
						break;
					case REG_QWORD:
						key.SetValue(valueName, BitConverter.ToInt64(bytes, 0), RegistryValueKind.QWord);
						break;
					default:
						key.SetValue(valueName, bytes, RegistryValueKind.Binary);
						break;
				}
				key.Flush();
				return ERROR_SUCCESS;
			}
			catch (Exception e)
			{
				return ErrorOf(e);
			}
		}

		/// <summary>
		/// Gives the type and size of a value, and its bytes when data is not null and cbData is large
		/// enough. Strings come back as UTF-16 with their null.
		/// </summary>
		public static int RegQueryValueEx(int hKey, string valueName, ref int type, IntPtr data, ref int cbData)
		{
			RegistryKey key;
			if (Find(hKey, out key) == null) return ERROR_INVALID_HANDLE;
			if (key.GetValue(valueName) == null) return ERROR_FILE_NOT_FOUND;
			byte[] bytes = DataOf(key, valueName, out type);
			int room = cbData;
			cbData = bytes.Length;
			if (data == IntPtr.Zero) return ERROR_SUCCESS;
			if (room < bytes.Length) return ERROR_MORE_DATA;
			Marshal.Copy(bytes, 0, data, bytes.Length);
			return ERROR_SUCCESS;
		}

		static byte[] DataOf(RegistryKey key, string valueName, out int type)
		{
			object value = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
			switch (key.GetValueKind(valueName))
			{
				case RegistryValueKind.DWord:
					type = REG_DWORD;
					return BitConverter.GetBytes((int)value);
				case RegistryValueKind.QWord:
					type = REG_QWORD;
					return BitConverter.GetBytes((long)value);
				case RegistryValueKind.MultiString:
					type = REG_MULTI_SZ;
					return Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0");
				case RegistryValueKind.ExpandString:
					type = REG_EXPAND_SZ;
					return Encoding.Unicode.GetBytes(value + "\0");
				default:
					type = value is byte[] ? REG_BINARY : REG_SZ;
					return value is byte[] ? (byte[])value : Encoding.Unicode.GetBytes(value + "\0");
			}
		}
	}
}

/*
 * Wraps an open native registry key handle and carries the root key it was opened under, its path,
 * its access rights and which 32-bit or 64-bit registry view it uses. Sub-keys are opened or
 * created relative to this handle with the same view flag, and they return new wrappers that own
 * their handles and must be disposed. Values are read and written through unmanaged buffers that
 * are freed on every path. SwapPlatform reopens the same path in the other view, and recursive
 * deletion clears the children depth first before removing the key.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Represents a key-level node in the Windows Registry. This class is a registry encapsulation.
	/// </summary>
	[ComVisible(false)]
	internal class OBDELIXRegistryKey : IDisposable
	{
		#region Consts
		/// <summary>
		/// Win32 code for a key or value that does not exist; the open calls treat it as a plain
		/// "not found" result and do not throw for it even when throwErrors is set.
		/// </summary>
		private const int ERROR_FILE_NOT_FOUND = 2;
		#endregion Consts

		#region Fields

		private OBDELIXRegistryRootKeys hBaseKey;
		/// <summary>
		/// Native key handle; zero means no key is open, and the value methods then do nothing and
		/// return false.
		/// </summary>
		private int hkey = 0;
		private bool disposed = false;
		/// <summary>
		/// When false, Dispose leaves the handle open, so this wrapper does not own it.
		/// </summary>
		private bool closable = true;
		private bool x64Support = false;
		private string name = string.Empty;
		/// <summary>
		/// View flag OR-ed into every access mask: the 64-bit flag, the 32-bit flag, or zero on
		/// systems older than XP.
		/// </summary>
		private int x64Redirect = 0;
		private bool writable = false;
		private bool throwErrors = false;
		
		#endregion Fields

		#region Initialization

		internal OBDELIXRegistryKey(int hkey, OBDELIXRegistryRootKeys hBaseKey, string name, bool closable, 
			bool x64Support, bool writable, bool throwErrors)
		{
			this.hkey = hkey;
			this.name = name;
			this.writable = writable;
			this.throwErrors = throwErrors;
			this.hBaseKey = hBaseKey;
			this.closable = closable;
			this.x64Support = x64Support;
			// Pre-XP systems get no view flag, so the key opens in the default view for the
			// process.
			x64Redirect = (x64Support ? WinAPI.KEY_WOW64_64KEY : (Utilities.IsXPAndAbove() ? 
				WinAPI.KEY_WOW64_32KEY : 0));
		}
		#endregion Initialization

		#region Properties
		public int HKey
		{
			get { return hkey; }
		}

		public string Name
		{
			get { return name; }
		}

		public OBDELIXRegistryRootKeys BaseKey
		{
			get { return this.hBaseKey; }
		}

		public bool Writable
		{
			get { return this.writable; }
		}
		#endregion Properties

		#region Internal Properties
		internal OBDELIXTargetRegistryHive TargetRegistryHive
		{
			get
			{
				// Zero, from pre-XP systems, reports Key32Bit because only the 64-bit flag maps to
				// Key64Bit.
				return x64Redirect == WinAPI.KEY_WOW64_64KEY ? OBDELIXTargetRegistryHive.Key64Bit : OBDELIXTargetRegistryHive.Key32Bit;
			}
		}

		internal int Wow32_64
		{
			get { return x64Redirect; }
		}

		internal bool ThrowErrors
		{
			get{ return this.throwErrors;}
		}
		#endregion Internal Properties

		#region Methods
		#region Public
		public bool SwapPlatform()
		{
			if (Utilities.IsXPAndAbove())
			{
				// A handle equal to the root key's value is a predefined root with nothing to
				// reopen, so only the view flags are flipped.
				if ((int)hBaseKey == this.hkey)
				{
					x64Support = !x64Support;
					x64Redirect = x64Support ? WinAPI.KEY_WOW64_64KEY : WinAPI.KEY_WOW64_32KEY;
					return true;
				}
				else
				{
					int phResult = 0;
					// The new mask requests the opposite view: a key now in the 64-bit view asks
					// for the 32-bit flag.
					int rm = x64Support ? WinAPI.KEY_WOW64_32KEY : WinAPI.KEY_WOW64_64KEY;
					int smark = (WinAPI.KEY_READ | rm);
					if (this.writable)
						smark |= (WinAPI.KEY_CREATE_SUB_KEY | WinAPI.KEY_SET_VALUE);
					// The key is reopened by its full path under the root, so the path kept in
					// name must stay relative to hBaseKey.
					int res = WinAPI.RegOpenKeyEx((int)hBaseKey, ref this.name, 0, smark, ref phResult);
					if (res == WinAPI.ERROR_SUCCESS)
					{
						// The old handle is closed only after the reopen succeeds; on failure the
						// wrapper keeps its original handle and view.
						WinAPI.RegCloseKey(this.hkey);
						this.hkey = phResult;
						x64Support = !x64Support;
						x64Redirect = x64Support ? WinAPI.KEY_WOW64_64KEY : WinAPI.KEY_WOW64_32KEY;
						return true;
					}
					else if(this.throwErrors && res != ERROR_FILE_NOT_FOUND)
					{
						// if the RegOpenKeyEx failed, may be its cause is having an invalid
						// registry value (zeros valid SD, ...)
						throw new Win32Exception(res);
					}
				}
			}
			// Reached on pre-XP systems, after a not-found result, or after any error when
			// throwErrors is false.
			return false;
		}

		public bool SetValue(string strValue, object value)
		{
			IntPtr lpData = IntPtr.Zero;
			try
			{
				if(this.hkey != 0)
				{
					int valueSize = 0;
					// Types other than string, byte array, 32-bit integer or 64-bit integer leave
					// this at zero, and the method then returns false without writing.
					int valueType = 0; //REG_NONE;
					if(value is string)
					{
						valueType = WinAPI.REG_SZ;
						lpData = Marshal.StringToHGlobalUni((string)value);
						// Two bytes per UTF-16 character plus the terminating null: "abc" gives 8.
						valueSize = (((string)value).Length + 1) * 2;
					}
					else if(value is byte[])
					{
						valueType = WinAPI.REG_BINARY;
						valueSize = ((byte[])value).Length;
						lpData = Marshal.AllocHGlobal(valueSize);
						Marshal.Copy((byte[])value, 0, lpData, valueSize);
					}
					else if( value is Int32 || value is UInt32)
					{
						valueType = WinAPI.REG_DWORD;
						valueSize = Marshal.SizeOf(typeof(Int32));
						lpData = Marshal.AllocHGlobal(valueSize);
						// Unsigned values keep their bit pattern, so 4294967295 is stored as the
						// DWORD 0xFFFFFFFF and reads back as -1.
						Marshal.WriteInt32(lpData, value is UInt32 ? unchecked((Int32)(UInt32)value) : (Int32)value);
					}
					else if( value is Int64 || value is UInt64)
					{
						valueType = WinAPI.REG_QWORD;
						valueSize = Marshal.SizeOf(typeof(Int64));
						lpData = Marshal.AllocHGlobal(valueSize);
						Marshal.WriteInt64(lpData, value is UInt64 ? unchecked((Int64)(UInt64)value) : (Int64)value);
					}

					if(valueType != WinAPI.REG_NONE)
					{
						int res = WinAPI.RegSetValueEx(this.hkey, ref strValue, 0, valueType, lpData, valueSize);
						if(res == WinAPI.ERROR_SUCCESS)
							return true;
						else if(this.throwErrors)
							throw new Win32Exception(res);
					}
				}
			}
			finally
			{
				// The unmanaged buffer is freed on every path, including after a Win32Exception.
				if(lpData != IntPtr.Zero) Marshal.FreeHGlobal(lpData);
			}
			return false;
		}

		public bool GetValue(string strValue, ref object value)
		{
			IntPtr lpData = IntPtr.Zero;
			try
			{
				if(this.hkey != 0)
				{
					int valueSize = 0;
					int valueType = 0;

					// First query passes no buffer so the API reports only the type and the byte
					// size, which is then used to allocate a buffer.
					if(WinAPI.RegQueryValueEx(this.hkey, ref strValue, 0, ref valueType, IntPtr.Zero, ref valueSize) == WinAPI.ERROR_SUCCESS)
						lpData = Marshal.AllocHGlobal(valueSize);

					if(valueType != 0 && lpData != IntPtr.Zero)
					{
						// Second query fills the buffer. A value that changes size between the two
						// calls makes this call fail, and the method returns false.
						if(WinAPI.RegQueryValueEx(this.hkey, ref strValue, 0, ref valueType, lpData, ref valueSize) == WinAPI.ERROR_SUCCESS)
						{
							// The string is read within the data up to its first null character. A
							// multi-string yields all its entries as a string array, and an expandable
							// string comes back unexpanded.
							if(valueType == WinAPI.REG_SZ || valueType == WinAPI.REG_EXPAND_SZ || valueType == WinAPI.REG_MULTI_SZ) //string
							{
								// Byte size halved gives the UTF-16 character count: a 10-byte
								// "a\0b\0\0" gives 5 characters, which a multi-string splits into
								// "a" and "b".
								string text = Marshal.PtrToStringUni(lpData, valueSize / 2);
								value = valueType == WinAPI.REG_MULTI_SZ ? (object)text.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries) : text.Split('\0')[0];
							}
							else if(valueType == WinAPI.REG_BINARY)
							{
								value = new byte[valueSize];
								Marshal.Copy(lpData, (byte[])value, 0, valueSize);
							}
							else if(valueType == WinAPI.REG_DWORD)
							{
								value = Marshal.ReadInt32(lpData, 0);
							}
							else if(valueType == WinAPI.REG_QWORD || valueType == WinAPI.REG_QWORD_LITTLE_ENDIAN)
							{
								value = Marshal.ReadInt64(lpData, 0);
							}
							// Types not handled above still return true while leaving value
							// unchanged.
							return true;
						}
					}
				}
			}
			finally
			{
				if(lpData != IntPtr.Zero) Marshal.FreeHGlobal(lpData);
			}
			return false;
		}

		public bool DeleteValue(string strValue)
		{
			if(this.hkey != 0)
			{
				// Failures, including a missing value, return false and never throw, whatever
				// throwErrors says.
				if(WinAPI.RegDeleteValue(this.hkey, ref strValue) == WinAPI.ERROR_SUCCESS)
					return true;
			}
			return false;
		}

		public OBDELIXRegistryKey CreateSubKey(string subKeyName)
		{
			if(!Utilities.IsNullOrEmpty(subKeyName))
			{
				int phkResult = 0;
				int dwDisposition = 0;
				int res = 0;

				// The new key is opened with read and write rights in this key's view, so the
				// returned wrapper is always marked writable.
				res = WinAPI.RegCreateKeyEx(this.hkey, ref subKeyName, 0, IntPtr.Zero, WinAPI.REG_OPTION_NON_VOLATILE,
					WinAPI.KEY_CREATE_SUB_KEY | WinAPI.KEY_ENUMERATE_SUB_KEYS | WinAPI.KEY_QUERY_VALUE | WinAPI.KEY_SET_VALUE | WinAPI.KEY_READ | this.x64Redirect, 
					IntPtr.Zero, ref phkResult, ref dwDisposition);

				if(res == WinAPI.ERROR_SUCCESS)
				{
					string skname = subKeyName;
					if(!Utilities.IsNullOrEmpty(this.name))
						skname = name + "\\" + skname;
					return new OBDELIXRegistryKey(phkResult, this.BaseKey, skname, true, this.x64Support, true, this.throwErrors);
				}
				else if(this.throwErrors)
				{
					throw new Win32Exception(res); 
				}
			}
			return null;
		}

		public OBDELIXRegistryKey OpenSubKey(string subKeyName, bool writable)
		{
			if(!Utilities.IsNullOrEmpty(subKeyName))
			{
				int phkResult = 0;
				int svalue = WinAPI.KEY_READ | this.x64Redirect; 
				if(writable)
					svalue |= WinAPI.KEY_CREATE_SUB_KEY | WinAPI.KEY_SET_VALUE;
				int res = WinAPI.RegOpenKeyEx(this.hkey, ref subKeyName, 0, svalue, ref phkResult);

				if(res == WinAPI.ERROR_SUCCESS)
				{
					string skname = subKeyName;
					if(!Utilities.IsNullOrEmpty(this.name))
						skname = name + "\\" + skname;
					return new OBDELIXRegistryKey(phkResult, this.BaseKey, skname, true, this.x64Support, writable, this.throwErrors);
				}
				else if(this.throwErrors && res != ERROR_FILE_NOT_FOUND)
				{
					// if the RegOpenKeyEx failed, may be its cause is having an invalid
					// registry value (zeros valid SD, ...)
					throw new Win32Exception(res);
				}
			}
			return null;
		}

		/// <summary>
		/// Removes every descendant of hRootKey but not hRootKey itself.
		/// </summary>
		private void DeleteSubKeyTree(int hRootKey, bool is64Bits)
		{
			int subKeyCount = GetSubKeysCount(hRootKey);
			if(subKeyCount > 0)
			{
				int nameLen = 255;
				// Room for 255 UTF-16 characters, two bytes each; longer sub-key names fail to
				// enumerate and are skipped.
				IntPtr pName = Marshal.AllocHGlobal((nameLen * 2));
				System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
				try
				{
					int phResult = 0;
					string subKeyName;
					ArrayList subKeysNamesForDeletion = new ArrayList();

					int skValue = WinAPI.KEY_READ | this.x64Redirect;
					skValue |= WinAPI.KEY_CREATE_SUB_KEY | WinAPI.KEY_ENUMERATE_SUB_KEYS | WinAPI.KEY_QUERY_VALUE | WinAPI.KEY_SET_VALUE;

					// The count is read once before the loop, so sub-keys added while this runs
					// are not visited.
					for(int i = 0; i < subKeyCount; i++)
					{
						nameLen = 255;
						if(WinAPI.RegEnumKeyEx(hRootKey, i, pName, ref nameLen, IntPtr.Zero, 
							IntPtr.Zero, IntPtr.Zero, ref lpftLastWriteTime) == WinAPI.ERROR_SUCCESS)
						{
							subKeyName = Marshal.PtrToStringUni(pName);
							if(WinAPI.RegOpenKeyEx(hRootKey, ref subKeyName, 0, skValue, ref phResult) == WinAPI.ERROR_SUCCESS)
							{
								subKeysNamesForDeletion.Add(subKeyName);
								// Depth first: a child's own children are cleared before the child
								// is queued for deletion.
								if(GetSubKeysCount(phResult) > 0)
									DeleteSubKeyTree(phResult, is64Bits);
								WinAPI.RegCloseKey(phResult);
							}
						}
					}
					// Deletion is postponed until enumeration ends, because deleting while
					// enumerating by index would shift the indexes and skip keys. Delete failures
					// are ignored.
					for(int i = 0; i < subKeysNamesForDeletion.Count; i++)
					{
						subKeyName = (string)subKeysNamesForDeletion[i];
						// RegDeleteKeyEx is used only when the system check reports 64-bit
						// support, so that the view flag is honoured.
						if(!is64Bits)
							WinAPI.RegDeleteKey(hRootKey, ref subKeyName);
						else
							WinAPI.RegDeleteKeyEx(hRootKey, ref subKeyName, this.x64Redirect, 0);
					}
				}
				finally
				{
					if(pName != IntPtr.Zero) Marshal.FreeHGlobal(pName);
				}
			}
		}

		public bool DeleteSubKey(string subKeyName, bool recursive)
		{
			bool systemIs32Bits = true;
			// The return value of the system check picks the delete API; the flag passed by
			// reference is not used afterwards.
			bool is64Bits = Utilities.CheckSystemWow64Support(ref systemIs32Bits);

			if(!Utilities.IsNullOrEmpty(subKeyName))
			{
				if(recursive)
				{
					// The child is opened writable so its own sub-keys can be removed; the using
					// block closes it before the key itself is deleted.
					using(OBDELIXRegistryKey subk = OpenSubKey(subKeyName, true))
					{
						if(subk != null)
							DeleteSubKeyTree(subk.HKey, is64Bits);
					}
				}

				// Without recursive, a key that still has sub-keys cannot be deleted and the
				// method returns false.
				if(is64Bits)
				{
					if(WinAPI.RegDeleteKeyEx(this.hkey, ref subKeyName, this.x64Redirect, 0) == WinAPI.ERROR_SUCCESS)
						return true;
				}
				else
				{
					if(WinAPI.RegDeleteKey(this.hkey, ref subKeyName) == WinAPI.ERROR_SUCCESS)
						return true;
				}
			}

			return false;
		}

		public bool HasSubKeys
		{
			// A failed query also counts as zero, so false can mean either no sub-keys or an
			// unreadable key.
			get { return (GetSubKeysCount(this.hkey) > 0); }
		}
		#endregion Public

		#region Private
		/// <summary>
		/// Returns the number of direct sub-keys, or zero when RegQueryInfoKey fails.
		/// </summary>
		private int GetSubKeysCount(int hSubKey)
		{
			int cClass = 0;
			int subKeysNumber = 0;
			int MaxSubKeyLength = 0;
			int MaxClassLength = 0;
			int NumValues = 0;

			if(WinAPI.RegQueryInfoKey(
				hSubKey, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref subKeysNumber, ref MaxSubKeyLength,
				IntPtr.Zero, ref cClass, ref NumValues, ref MaxClassLength, IntPtr.Zero,IntPtr.Zero) == WinAPI.ERROR_SUCCESS)
			{
				return subKeysNumber;
			}
			else
				return 0;
		}

		public string[] GetSubKeyNames()
		{
			int cClass = 0;
			int subKeysNumber = 0;
			int MaxSubKeyLength = 0;
			int MaxClassLength = 0;
			int NumValues = 0;

			if(WinAPI.RegQueryInfoKey(
				this.hkey, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref subKeysNumber, ref MaxSubKeyLength,
				IntPtr.Zero, ref cClass, ref NumValues, ref MaxClassLength, IntPtr.Zero,IntPtr.Zero) == WinAPI.ERROR_SUCCESS)
			{
				if(subKeysNumber > 0)
				{
					int nameLen = 255;
					ArrayList subkeysNames = new ArrayList();
					IntPtr pName = Marshal.AllocHGlobal((nameLen * 2));
					System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
					try
					{
						// Names that fail to enumerate are skipped, so the array can hold fewer
						// names than the count reported.
						for(int i = 0; i < subKeysNumber; i++)
						{
							nameLen = 255;
							if(WinAPI.RegEnumKeyEx(this.hkey, i, pName, ref nameLen, IntPtr.Zero, 
								IntPtr.Zero, IntPtr.Zero, ref lpftLastWriteTime) == WinAPI.ERROR_SUCCESS)
							{
								subkeysNames.Add(Marshal.PtrToStringUni(pName));
							}
						}
					}
					finally
					{
						if(pName != IntPtr.Zero) Marshal.FreeHGlobal(pName);
					}

					return (string[])subkeysNames.ToArray(typeof(string));
				}
			}
			// Callers get an empty array, never null, when there are no sub-keys or the query
			// fails.
			return new string[0];
		}

		public string[] GetValueNames()
		{
			int cClass = 0;
			int subKeysNumber = 0;
			int MaxSubKeyLength = 0;
			int MaxClassLength = 0;
			int NumValues = 0;

			if(WinAPI.RegQueryInfoKey(
				this.hkey, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref subKeysNumber, ref MaxSubKeyLength,
				IntPtr.Zero, ref NumValues, ref cClass, ref MaxClassLength, IntPtr.Zero,IntPtr.Zero) == WinAPI.ERROR_SUCCESS)
			{
				if(NumValues > 0)
				{
					// Buffer for 16383 UTF-16 characters, 32766 bytes, reused for every value name
					// and reset before each call.
					int valueLen = 16383;
					ArrayList values = new ArrayList();
					IntPtr pValue = Marshal.AllocHGlobal((valueLen * 2));
					try
					{
						for(int i = 0; i < NumValues; i++)
						{
							valueLen = 16383;
							if(WinAPI.RegEnumValue(this.hkey, i, pValue, ref valueLen, IntPtr.Zero, 
								IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == WinAPI.ERROR_SUCCESS)
							{
								// Enumeration failures are skipped just as in GetSubKeyNames, so
								// the array can be shorter than the value count.
								values.Add(Marshal.PtrToStringUni(pValue));
							}
						}
					}
					finally
					{
						if(pValue != IntPtr.Zero) Marshal.FreeHGlobal(pValue);
					}

					return (string[])values.ToArray(typeof(string));
				}
			}
			return new string[0];
		}
		#endregion Private
		#endregion Methods

		#region IDisposable implementation
		public void Dispose()
		{
			// Repeat calls do nothing; the handle field is not cleared, so HKey still returns the
			// closed handle afterwards.
			if (!this.disposed) 
			{
				this.disposed = true;
				if (this.hkey != 0) 
				{
					if (this.closable) 
					{
						WinAPI.RegCloseKey(hkey);
					}
				}
			}
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable implementation
	}
}

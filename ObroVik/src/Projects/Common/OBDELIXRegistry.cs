/*
 * Wraps Windows registry access in two styles. Instances hold a managed RegistryKey root and move
 * to a subkey with OpenKey or CreateKey, keeping every handle they open in a list that Free
 * closes, so a result stays valid only until the next call or dispose. The 32 and 64 properties
 * and the static CreateKey, OpenKey, SetValue, GetValue, DeleteKey and DeleteValue helpers work on
 * raw integer handles through WinAPI calls, ORing a KEY_WOW64 view flag into each access mask to
 * pick the 32-bit or 64-bit registry view. Helpers given a root and a path open the path, act, and
 * close any handle they opened before returning; helpers given an OBDELIXRegistryKey act through
 * its handle and return new keys that own theirs. Errors become exceptions only when a throw flag
 * is set, and a missing key is mostly reported as false or null instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace ObroVik.Projects.Common {
/// <summary>
/// Instance members keep their state in keys, rootKey and currentKey; static members use raw
/// handles and share nothing with instances except the two static flags.
/// </summary>
[ComVisible(false)]
internal class OBDELIXRegistry : IDisposable
{
	/// <summary>
	/// Win32 code for a missing key; OpenKey lets a Win32Exception with this ErrorCode pass
	/// silently even when errors are thrown.
	/// </summary>
	private const int ERROR_FILE_NOT_FOUND = 0x2;
	/// <summary>
	/// The predefined hive handles have the high bit set, so unchecked is needed to store them as
	/// negative ints.
	/// </summary>
	private const int HKEY_CLASSES_ROOT = unchecked((int)0x80000000);
	private const int HKEY_CURRENT_USER = unchecked((int)0x80000001);
	private const int HKEY_LOCAL_MACHINE = unchecked((int)0x80000002);
	private const int HKEY_USERS = unchecked((int)0x80000003);
	private const int HKEY_PERFORMANCE_DATA = unchecked((int)0x80000004);
	private const int HKEY_CURRENT_CONFIG = unchecked((int)0x80000005);
	private const int HKEY_DYN_DATA = unchecked((int)0x80000006);
	/// <summary>
	/// KEY_READ and KEY_WRITE are the standard Win32 access masks; each helper ORs a KEY_WOW64 view
	/// flag into them.
	/// </summary>
	private const int KEY_READ = 0x20019;
	private const int KEY_WRITE = 0x20006;
	/// <summary>
	/// Values of this type are read back as a string array instead of a single string.
	/// </summary>
	private const int REG_MULTI_SZ = 7;
	/// <summary>
	/// Read by the hive properties and by the static OpenSubKey and CreateSubKey when they build an
	/// instance, which copies it, so a later change leaves existing instances as they were.
	/// </summary>
	public static bool RecursiveMode = false;
	/// <summary>
	/// Copied into every instance and key the hive properties build; wrappers from OpenSubKey and
	/// CreateSubKey take the parent's flag instead.
	/// </summary>
	public static bool ThrowOnError = false;
	private bool disposed = false; 
	/// <summary>
	/// Every handle opened by OpenKey or CreateKey, in opening order; rootKey is never added, so
	/// Free never closes it.
	/// </summary>
	private ArrayList keys = null;
	/// <summary>
	/// When set, OpenKey and CreateKey walk the name one backslash-separated segment at a time
	/// instead of passing it whole.
	/// </summary>
	public bool recursive = false;
	private Microsoft.Win32.RegistryKey rootKey = null;
	/// <summary>
	/// The key the last OpenKey or CreateKey reached, or null after a failure; it starts as
	/// rootKey.
	/// </summary>
	private Microsoft.Win32.RegistryKey currentKey = null;
	private bool throwErrors = false;
	private OBDELIXRegistry (Microsoft.Win32.RegistryKey rootKey, bool recursive, bool throwErrors)
	{
		this.rootKey = rootKey;
		this.recursive = recursive;
		this.throwErrors = throwErrors;
		this.keys = new ArrayList ();
		this.currentKey = this.rootKey; 			 	
	}
	public static OBDELIXRegistry ClassesRoot
	{
		get
		{
			// Each read builds a new instance that must be disposed on its own; disposing it does
			// not close the managed hive key, since that key is never in keys.
			return new OBDELIXRegistry (Microsoft.Win32.Registry.ClassesRoot, RecursiveMode, ThrowOnError);
		}
	}
	public static OBDELIXRegistry CurrentUser
	{
		get
		{
			return new OBDELIXRegistry (Microsoft.Win32.Registry.CurrentUser, RecursiveMode, ThrowOnError);
		}
	}	
	public static OBDELIXRegistry LocalMachine
	{
		get
		{
			return new OBDELIXRegistry (Microsoft.Win32.Registry.LocalMachine, RecursiveMode, ThrowOnError);
		}
	}
	public static OBDELIXRegistry Users
	{
		get
		{
			return new OBDELIXRegistry (Microsoft.Win32.Registry.Users, RecursiveMode, ThrowOnError);
		}
	}

    /// <summary>
    /// Wraps the predefined hive handle with closable false, so disposing the key never closes the
    /// hive; x64Support false makes the OBDELIXRegistryKey constructor choose KEY_WOW64_32KEY on XP
    /// and later, or no view flag before.
    /// </summary>
    public static OBDELIXRegistryKey ClassesRoot32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CLASSES_ROOT, OBDELIXRegistryRootKeys.rrkClassesRoot, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey CurrentUser32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CURRENT_USER, OBDELIXRegistryRootKeys.rrkCurrentUser, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey LocalMachine32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_LOCAL_MACHINE, OBDELIXRegistryRootKeys.rrkLocalMachine, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey Users32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_USERS, OBDELIXRegistryRootKeys.rrkUsers, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey CurrentConfig32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CURRENT_CONFIG, OBDELIXRegistryRootKeys.rrkCurrentConfig, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey DynData32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_DYN_DATA, OBDELIXRegistryRootKeys.rrkDynData, string.Empty, false, false, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey PerformanceData32
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_PERFORMANCE_DATA, OBDELIXRegistryRootKeys.rrkPerformanceData, string.Empty, false, false, true, ThrowOnError);
        }
    }

    /// <summary>
    /// Same as the 32 set but with x64Support true, so opens and creates through these keys use
    /// KEY_WOW64_64KEY.
    /// </summary>
    public static OBDELIXRegistryKey ClassesRoot64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CLASSES_ROOT, OBDELIXRegistryRootKeys.rrkClassesRoot, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey CurrentUser64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CURRENT_USER, OBDELIXRegistryRootKeys.rrkCurrentUser, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey LocalMachine64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_LOCAL_MACHINE, OBDELIXRegistryRootKeys.rrkLocalMachine, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey Users64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_USERS, OBDELIXRegistryRootKeys.rrkUsers, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey CurrentConfig64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_CURRENT_CONFIG, OBDELIXRegistryRootKeys.rrkCurrentConfig, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey DynData64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_DYN_DATA, OBDELIXRegistryRootKeys.rrkDynData, string.Empty, false, true, true, ThrowOnError);
        }
    }
    public static OBDELIXRegistryKey PerformanceData64
    {
        get
        {
            return new OBDELIXRegistryKey(HKEY_PERFORMANCE_DATA, OBDELIXRegistryRootKeys.rrkPerformanceData, string.Empty, false, true, true, ThrowOnError);
        }
    }

	/// <summary>
	/// Copied into wrappers made by the static OpenSubKey and CreateSubKey, so a child keeps its
	/// parent's error mode.
	/// </summary>
	internal bool ThrowErrors
	{
		get
		{
			return this.throwErrors;
		}
	}

	/// <summary>
	/// The finalizer passes false, which closes nothing, so handles in keys are released only
	/// through an explicit Dispose.
	/// </summary>
	~OBDELIXRegistry ()
	{ 
		Dispose (false);			
	}
	/// <summary>
	/// Explicit interface implementation: callers must cast to IDisposable or use a using block.
	/// The disposed flag makes a second call do nothing.
	/// </summary>
	void IDisposable.Dispose ()
	{
		if (disposed == false)
		{
			disposed = true;
			Dispose (true);
		}
		GC.SuppressFinalize (this);
	}	
	private void Dispose (bool disposing)
	{
		if (disposing)
		{
			Free ();
			// With the list gone, any later OpenKey, CreateKey or Free on this instance would
			// fail, so the instance must not be used after dispose.
			keys = null;
		}
	}
	private void Free ()
	{
		Microsoft.Win32.RegistryKey key;
		// Closes in reverse order, deepest key first, so in recursive mode each child is closed
		// before the parent it was opened from.
		for (int i = keys.Count - 1; i >= 0; i--)
		{
			key = keys [i] as Microsoft.Win32.RegistryKey;
			if (key != null)
			{
				key.Close();
				((IDisposable)key).Dispose();
			}
		}
		keys.Clear (); 
	}
	public Microsoft.Win32.RegistryKey CurrentKey
	{
		get
		{
			// Null when the last open or create failed; callers must test it before use.
			return currentKey; 
		}
	}
	/// <summary>
	/// Builds a fresh wrapper rooted at the parent's current key. That handle is not in the child's
	/// list, so the parent must stay undisposed while the child is used, and disposing the child
	/// leaves the parent open. A null parent CurrentKey makes the open fail inside the try and
	/// follow the error path.
	/// </summary>
	public static OBDELIXRegistry OpenSubKey(OBDELIXRegistry rootKey, string name, bool writable)
	{
		OBDELIXRegistry obdelixRootKey = new OBDELIXRegistry (rootKey.CurrentKey, OBDELIXRegistry.RecursiveMode, rootKey.ThrowErrors);
		return obdelixRootKey.OpenKey (name, writable);
	}
	
	public static OBDELIXRegistry CreateSubKey(OBDELIXRegistry rootKey, string name)
	{
		OBDELIXRegistry obdelixRootKey = new OBDELIXRegistry (rootKey.CurrentKey, OBDELIXRegistry.RecursiveMode, rootKey.ThrowErrors);
		return obdelixRootKey.CreateKey (name);
	}
	
	/// <summary>
	/// Returns this, not a new object; success shows as a non-null CurrentKey.
	/// </summary>
	public OBDELIXRegistry OpenKey (string name, bool writable)
	{
		currentKey = null;
		// Closing the earlier handles also invalidates any CurrentKey a caller still holds from a
		// previous call.
		Free ();
		
		string[] path;
		Exception exc;
		if (this.recursive)
		{
			// Example: "A\B\C" opens A under rootKey, then B under A, then C under B; every level
			// stays in keys until Free, and a missing level stops the walk with currentKey null.
			path = name.Split ('\\');
			if (path.Length > 0)
			{
				try
				{
					currentKey = rootKey;
					for (int i = 0; i < path.Length; i++)
					{
						currentKey = currentKey.OpenSubKey (path [i], writable);
						if (currentKey != null)
							keys.Add (currentKey);
						else
							break;
					}
				}
				catch (Exception e)
				{ 
					exc = e;
					currentKey = null;
					
					// With throwErrors set, any non-Win32 exception is rethrown wrapped, and a
					// Win32Exception is wrapped unless its ErrorCode equals ERROR_FILE_NOT_FOUND;
					// with it off, the failure only leaves currentKey null.
					if (throwErrors)
					{
						if (exc is System.ComponentModel.Win32Exception)
						{
							if ((exc as System.ComponentModel.Win32Exception).ErrorCode != ERROR_FILE_NOT_FOUND)
								throw new Exception ("OpenKey failed.", exc); 
						}
						else
						{
							throw new Exception ("OpenKey failed.", exc);
						}
					}
				}
			}
		}
		else
		{
			try
			{
				// The whole path goes to one RegistryKey.OpenSubKey call, which accepts
				// backslash-separated names itself, so only one handle is kept.
				currentKey = this.rootKey.OpenSubKey (name, writable);
                if (currentKey != null)
					keys.Add (currentKey);
			}
			catch (Exception e)
			{ 
				exc = e;
				currentKey = null;

				if (throwErrors)
				{
					if (exc is System.ComponentModel.Win32Exception)
					{
						if ((exc as System.ComponentModel.Win32Exception).ErrorCode != ERROR_FILE_NOT_FOUND)
							throw new Exception ("OpenKey failed.", exc); 
					}
					else
					{
						throw new Exception ("OpenKey failed.", exc);
					}
				}
			}
		}

		// A failed walk may have left intermediate handles in keys; closing them here means a null
		// result holds nothing open.
		if (currentKey == null)
			Free ();
        
        return this;
	}
	/// <summary>
	/// Same flow as OpenKey, but CreateSubKey opens existing levels and creates missing ones, and
	/// every caught exception is wrapped when throwErrors is set, with no exemption for
	/// ERROR_FILE_NOT_FOUND.
	/// </summary>
	public OBDELIXRegistry CreateKey (string name)
	{
		Free ();
		currentKey = null;
		
		string[] path;
		Exception exc;
		if (this.recursive)
		{
			path = name.Split ('\\');
			if (path.Length > 0)
			{
				try
				{
					currentKey = rootKey;
					for (int i = 0; i < path.Length; i++)
					{
						// RegistryKey.CreateSubKey opens the key for writing, so each level
						// reached here is writable.
						currentKey = currentKey.CreateSubKey (path [i]);
						if (currentKey != null)
							keys.Add (currentKey);
						else
							break;
					}
				}
				catch (Exception e)
				{ 
					exc = e;
					currentKey = null;
					
					if (throwErrors)
						throw new Exception ("CreateKey failed.", exc);
				}
			}
		}
		else
		{
			try
			{
				currentKey = this.rootKey.CreateSubKey (name);
                if (currentKey != null)
					keys.Add (currentKey);
			}
			catch (Exception e)
			{ 
				exc = e;
				currentKey = null;
				
				if (throwErrors)
					throw new Exception ("CreateKey failed.", exc);
			}
		}
		
		if (currentKey == null)
			Free ();
			
		return this;
	}
    /// <summary>
    /// The 32 and 64 variants differ only in the view flag passed on.
    /// </summary>
    public static bool CreateKey32(OBDELIXRegistryRootKeys hRoot, string strPath, string NewKeyName, bool throwErrors)
    {
        return CreateKeyInternal(hRoot, strPath, NewKeyName, WinAPI.KEY_WOW64_32KEY, throwErrors);
    }
    public static bool CreateKey64(OBDELIXRegistryRootKeys hRoot, string strPath, string NewKeyName, bool throwErrors)
    {
        return CreateKeyInternal(hRoot, strPath, NewKeyName, WinAPI.KEY_WOW64_64KEY, throwErrors);
    }
    /// <summary>
    /// With an empty strPath the new key is created directly under the hive handle; otherwise
    /// strPath is opened first and the new key is made under it. Only success is reported, since
    /// the new handle is closed at once.
    /// </summary>
    private static bool CreateKeyInternal(OBDELIXRegistryRootKeys hRoot, string strPath, string NewKeyName, int x64Redirect, bool throwErrors)
    {
        int iRet;
        bool hasOpened = false;
        int iKey = (int)hRoot;

        try
        {
            if (!Utilities.IsNullOrEmpty(strPath))
            {
                // Reset before the open, so the create below runs only when the open wrote a
                // handle.
                iKey = 0;
                iRet = WinAPI.RegOpenKeyEx((int)hRoot, ref strPath,
                                            0, (KEY_READ | KEY_WRITE | x64Redirect),
                                            ref iKey);
                if (iRet == WinAPI.ERROR_SUCCESS)
                    hasOpened = true;
                else if (throwErrors && (iRet != WinAPI.ERROR_FILE_NOT_FOUND))
                    throw new System.ComponentModel.Win32Exception(iRet);
            }
            if (iKey != 0)
            {
                int iResult = 0, iNew = 0;
                // RegCreateKeyEx also opens a key that already exists, so an existing NewKeyName
                // still returns true.
                iRet = WinAPI.RegCreateKeyEx(iKey, ref NewKeyName, 0, IntPtr.Zero, 0,
                                                (KEY_READ | KEY_WRITE | x64Redirect), IntPtr.Zero,
                                                ref iResult, ref iNew);
                if (iRet == WinAPI.ERROR_SUCCESS)
                {  
                    WinAPI.RegCloseKey(iResult);
                    return true;
                }
                else if (throwErrors)
                {
                    throw new System.ComponentModel.Win32Exception(iRet);
                }
            }
        }
        finally
        {
            // Closes only a handle this method opened; the hive handle used for an empty path is
            // never closed.
            if (hasOpened) WinAPI.RegCloseKey(iKey);
        }
        return false;
    }
    /// <summary>
    /// Creates NewKeyName under an open key with the parent's view flag and error mode; the caller
    /// owns the returned key and must dispose it.
    /// </summary>
    public static OBDELIXRegistryKey CreateKey(OBDELIXRegistryKey hRoot, string NewKeyName)
    {
        return CreateKeyInternal(hRoot, NewKeyName, hRoot.Wow32_64, hRoot.ThrowErrors);
    }
    private static OBDELIXRegistryKey CreateKeyInternal(OBDELIXRegistryKey hRoot, string NewKeyName, int x64Redirect, bool throwErrors)
    {
        // A parent with HKey 0 returns null without any registry call.
        int iKey = hRoot.HKey;
        if (iKey != 0)
        {
            int iResult = 0, iNew = 0;
            int iRet = WinAPI.RegCreateKeyEx(iKey, ref NewKeyName, 0, IntPtr.Zero, 0, 
                                             (KEY_READ | KEY_WRITE | x64Redirect), 
                                             IntPtr.Zero, ref iResult, ref iNew);
            if (iRet == WinAPI.ERROR_SUCCESS)
            {
                string strName = NewKeyName;
                // The child's name is the parent's path plus the new segment, e.g. "Software" and
                // "Tool" give "Software\Tool", keeping it relative to the base key as SwapPlatform
                // needs when it reopens by name.
                if (!Utilities.IsNullOrEmpty(hRoot.Name)) strName = hRoot.Name + @"\" + strName;
                return new OBDELIXRegistryKey(iResult, hRoot.BaseKey, strName, true, true, true, hRoot.ThrowErrors);
            }
            else if (throwErrors)
            {
                throw new System.ComponentModel.Win32Exception(iRet);
            }
        }
        return null;
    }
    /// <summary>
    /// Like CreateKey but only opens; null means the open failed, and ERROR_FILE_NOT_FOUND never
    /// throws.
    /// </summary>
    public static OBDELIXRegistryKey OpenKey(OBDELIXRegistryKey hRoot, string subKeyName, bool writable)
    {
        return OpenKeyInternal(hRoot, subKeyName, writable, hRoot.Wow32_64, hRoot.ThrowErrors);
    }
    private static OBDELIXRegistryKey OpenKeyInternal(OBDELIXRegistryKey hRoot, string subKeyName, bool writable, int x64Redirect, bool throwErrors)
    {
        int iKey = hRoot.HKey;
        if (iKey != 0)
        {
            int iResult = 0;
            // Read access always; KEY_WRITE is added only for writable, and the returned key
            // records that flag.
            int iAccess = (KEY_READ | x64Redirect);
            if (writable) iAccess = iAccess | KEY_WRITE;
            int iRet = WinAPI.RegOpenKeyEx(iKey, ref subKeyName, 0,
                                            iAccess, ref iResult);
            if (iRet == WinAPI.ERROR_SUCCESS)
            {
                string strName = subKeyName;
                if (!Utilities.IsNullOrEmpty(hRoot.Name)) strName = hRoot.Name + @"\" + strName;
                return new OBDELIXRegistryKey(iResult, hRoot.BaseKey, strName, true, true, writable, hRoot.ThrowErrors);
            }
            else if (throwErrors && (iRet != WinAPI.ERROR_FILE_NOT_FOUND))
            {
                throw new System.ComponentModel.Win32Exception(iRet);
            }
        }
        return null;
    }
    /// <summary>
    /// Deletion never throws; every failure returns false.
    /// </summary>
    public static bool DeleteKey32(OBDELIXRegistryRootKeys hRoot, string strPath, bool recursive)
    {
        return DeleteKeyInternal(hRoot, strPath, recursive, WinAPI.KEY_WOW64_32KEY);
    }
    public static bool DeleteKey64(OBDELIXRegistryRootKeys hRoot, string strPath, bool recursive)
    {
        return DeleteKeyInternal(hRoot, strPath, recursive, WinAPI.KEY_WOW64_64KEY);
    }
    /// <summary>
    /// Reads only the subkey count from RegQueryInfoKey; a failed query gives zero, so an
    /// unreadable key is treated as a leaf and not walked.
    /// </summary>
    private static int GetSubKeysCount(int hSubKey)
    {
        int iRet = 0;
        int rcValueNameSize = 0;
        int rcValueName = 0;
        int FileTime = 0;
        int rcSubKeys = 0;
        if (WinAPI.RegQueryInfoKey(hSubKey,
                                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                                    ref rcSubKeys, ref rcValueName,
                                    IntPtr.Zero, ref iRet, ref rcValueNameSize,
                                    ref FileTime, IntPtr.Zero, IntPtr.Zero) == WinAPI.ERROR_SUCCESS)
        {
            return rcSubKeys;
        }
        return 0;
    }

    /// <summary>
    /// Empties hRootKey depth-first: each child is opened, its own children removed, then closed,
    /// and after enumeration every collected name is deleted. hRootKey itself stays.
    /// </summary>
    private static void DeleteKeyTree(int hRootKey, int x64Redirect, bool is64Bits)
    {
        int RetCount = GetSubKeysCount(hRootKey);
        if (RetCount > 0)
        {
            // 255 characters is the registry's key-name limit; the buffer holds that many UTF-16
            // characters, 510 bytes.
            int iLen = 255;
            IntPtr ptrName = Marshal.AllocHGlobal(iLen * 2);
            System.Runtime.InteropServices.ComTypes.FILETIME EmptyFileTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
            try
            {
                int iResult = 0;
                string strSubKeyName;
                ArrayList listNames = new ArrayList();
                int iAccess = (KEY_READ | KEY_WRITE | x64Redirect); 
                for (int i = 0; i < RetCount; i++)
                {
                    // RegEnumKeyEx writes the length it read into iLen, so it is reset before each
                    // index.
                    iLen = 255;
                    if (WinAPI.RegEnumKeyEx(hRootKey, i, ptrName, ref iLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref EmptyFileTime)
                         == WinAPI.ERROR_SUCCESS)
                    {
                        strSubKeyName = Marshal.PtrToStringUni(ptrName);
                        // A child that cannot be opened is neither walked nor collected, so it
                        // stays and its parent's later delete can fail.
                        if (WinAPI.RegOpenKeyEx(hRootKey, ref strSubKeyName, 0, iAccess, ref iResult) == WinAPI.ERROR_SUCCESS)
                        {
                            listNames.Add(strSubKeyName);
                            if (GetSubKeysCount(iResult) > 0)
                                DeleteKeyTree(iResult, x64Redirect, is64Bits);
                            WinAPI.RegCloseKey(iResult);
                        }
                    }
                }
                // Deleting only after enumeration keeps the indexes steady; deleting inside the
                // loop would shift later subkeys down and skip them.
                for (int i = 0; i < listNames.Count; i++)
                {
                    strSubKeyName = (string)listNames[i];
                    // RegDeleteKeyEx carries the view flag; RegDeleteKey takes none and is used
                    // when is64Bits is false.
                    if (is64Bits) WinAPI.RegDeleteKeyEx(hRootKey, ref strSubKeyName, x64Redirect, 0);
                    else WinAPI.RegDeleteKey(hRootKey, ref strSubKeyName);
                }
            }
            finally
            {
                if (ptrName != IntPtr.Zero) Marshal.FreeHGlobal(ptrName);
            }
        }
    }
    /// <summary>
    /// is64Bits, as returned by Utilities.CheckSystemWow64Support, picks between RegDeleteKeyEx and
    /// RegDeleteKey for every delete here and in DeleteKeyTree.
    /// </summary>
    private static bool DeleteKeyInternal(OBDELIXRegistryRootKeys hRoot, string strPath, bool recursive, int x64Redirect)
    {
        bool blnIs64 = true;
        bool is64Bits = Utilities.CheckSystemWow64Support(ref blnIs64);

        // An empty strPath returns false without deleting anything, so a hive itself is never
        // deleted here.
        if (!Utilities.IsNullOrEmpty(strPath))
        {
            // With recursive set the key is opened and emptied first, because a registry delete
            // removes only a key without subkeys.
            if (recursive)
            {
                int iKey = 0;
                int iEntryKey = (int)hRoot;
                int iAccess = (KEY_READ | KEY_WRITE | x64Redirect);

                if (WinAPI.RegOpenKeyEx(iEntryKey, ref strPath, 0, iAccess, ref iKey) == WinAPI.ERROR_SUCCESS)
                {
                    DeleteKeyTree(iKey, x64Redirect, is64Bits);
                    WinAPI.RegCloseKey(iKey);
                }
            }
            if (is64Bits) 
            { 
                if (WinAPI.RegDeleteKeyEx((int)hRoot, ref strPath, x64Redirect, 0) == WinAPI.ERROR_SUCCESS)
                    return true;
            }
            else 
            { 
                if (WinAPI.RegDeleteKey((int)hRoot, ref strPath) == WinAPI.ERROR_SUCCESS)
                    return true;
            }
        }
        return false;
    }
    public static bool SetValue32(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, object value, bool throwErrors)
    {
        return SetValueInternal(hRoot, strPath, strValue, value, WinAPI.KEY_WOW64_32KEY, throwErrors);
    }
    public static bool SetValue64(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, object value, bool throwErrors)
    {
        return SetValueInternal(hRoot, strPath, strValue, value, WinAPI.KEY_WOW64_64KEY, throwErrors);
    }
    /// <summary>
    /// With an empty strPath the value is written directly on the hive handle. The value's .NET
    /// type picks the registry type, and the data is copied to unmanaged memory that the finally
    /// frees.
    /// </summary>
    private static bool SetValueInternal(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, object value, int x64Redirect, bool throwErrors)
    {
        int iRet;
        bool hasOpened = false;
        int iKey = (int)hRoot;
        IntPtr ptrValue = IntPtr.Zero;

        try
        {
            if (!Utilities.IsNullOrEmpty(strPath))
            {
                iKey = 0;
                iRet = WinAPI.RegOpenKeyEx((int)hRoot, ref strPath,
                                            0, (KEY_READ | KEY_WRITE | x64Redirect),
                                            ref iKey);
                if (iRet == WinAPI.ERROR_SUCCESS)
                    hasOpened = true;
                else if (throwErrors && (iRet != WinAPI.ERROR_FILE_NOT_FOUND))
                    throw new System.ComponentModel.Win32Exception(iRet);
            }
            if (iKey != 0)
            {
                int iLength = 0;
                int iDataType = 0;

                if (value is string)
                {                                                                             
                    iDataType = WinAPI.REG_SZ;
                    ptrValue = Marshal.StringToHGlobalUni((string)value);
                    // The length counts the terminating null: a 3-character string needs (3+1)*2 =
                    // 8 bytes.
                    iLength = (((string)value).Length + 1) * 2;
                }                        
                else if (value is byte[])
                {                     
                    iDataType = WinAPI.REG_BINARY;
                    iLength = ((byte[])value).Length;
                    ptrValue = Marshal.AllocHGlobal(iLength);
                    Marshal.Copy((byte[])value, 0, ptrValue, iLength);
                }                       
                else if (value is int || value is uint)
                {                 
                    iDataType = WinAPI.REG_DWORD;
                    iLength = Marshal.SizeOf(typeof(Int32));
                    ptrValue = Marshal.AllocHGlobal(iLength);
                    // The unchecked cast keeps a uint's bits, so 4294967295 is stored as the DWORD
                    // 0xFFFFFFFF.
                    Marshal.WriteInt32(ptrValue, value is uint ? unchecked((int)(uint)value) : (int)value);
                }  
                else if (value is long || value is ulong)
                {
                    iDataType = WinAPI.REG_QWORD;
                    iLength = Marshal.SizeOf(typeof(Int64));
                    ptrValue = Marshal.AllocHGlobal(iLength);
                    // A ulong keeps its bits the same way: ulong.MaxValue is written as -1, the
                    // same eight bytes.
                    Marshal.WriteInt64(ptrValue, value is ulong ? unchecked((long)(ulong)value) : (long)value);
                }

                // Any other type, null included, leaves iDataType 0; nothing is written and false
                // comes back even when throwErrors is set.
                if (iDataType != 0)
                {
                    iRet = WinAPI.RegSetValueEx(iKey, ref strValue, 0, iDataType, ptrValue, iLength);
                
                    if (iRet == WinAPI.ERROR_SUCCESS)
                        return true;
                    else if (throwErrors)
                        throw new System.ComponentModel.Win32Exception(iRet);
                }
            }
        }
        finally
        {
            // Frees the buffer before closing the key; both run whether the write succeeded,
            // failed or threw.
            if (ptrValue != IntPtr.Zero) Marshal.FreeHGlobal(ptrValue);
            if (hasOpened) WinAPI.RegCloseKey(iKey);
        }
        return false;
    }
    public static bool GetValue32(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, ref object value)
    {
        return GetValueInternal(hRoot, strPath, strValue, ref value, WinAPI.KEY_WOW64_32KEY);
    }
    public static bool GetValue64(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, ref object value)
    {
        return GetValueInternal(hRoot, strPath, strValue, ref value, WinAPI.KEY_WOW64_64KEY);
    }
    /// <summary>
    /// Takes no error flag: every failure returns false without throwing.
    /// </summary>
    public static bool GetValueInternal(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, ref object value, int x64Redirect)
    {
        bool hasOpened = false;
        int iKey = (int)hRoot;
        IntPtr ptrValue = IntPtr.Zero;

        try
        {
            if (!Utilities.IsNullOrEmpty(strPath))
            {
                iKey = 0;
                if (WinAPI.RegOpenKeyEx((int)hRoot, ref strPath,
                                        0, (KEY_READ | x64Redirect),
                                        ref iKey) == WinAPI.ERROR_SUCCESS) hasOpened = true;
            }
            if (iKey != 0)
            {
                int count = 0, type = 0;
                // The first query passes no buffer to learn the type and byte count; the buffer is
                // then sized from count for the second query.
                if (WinAPI.RegQueryValueEx(iKey, ref strValue, 0, ref type, IntPtr.Zero, ref count) == WinAPI.ERROR_SUCCESS)
                    ptrValue = Marshal.AllocHGlobal(count);

                // A REG_NONE value or a failed size query skips the read and returns false.
                if ((type != 0) && (ptrValue != IntPtr.Zero))
                {
                    if (WinAPI.RegQueryValueEx(iKey, ref strValue, 0, ref type, ptrValue, ref count) == WinAPI.ERROR_SUCCESS)
                    {                   
                        if ((type == WinAPI.REG_SZ) || (type == WinAPI.REG_EXPAND_SZ) || (type == REG_MULTI_SZ))
                        {
                            // count/2 characters cover the whole data: "ab" stored as 6 bytes
                            // reads as "ab\0", and a plain or expandable string keeps only the
                            // text before its first null, unexpanded.
                            string text = Marshal.PtrToStringUni(ptrValue, count / 2);
                            value = type == REG_MULTI_SZ ? (object)text.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries) : text.Split('\0')[0];
                        }
                        else if (type == WinAPI.REG_BINARY)
                        {
                            value = new byte[count]; 
                            Marshal.Copy(ptrValue, (byte[])value, 0, count);
                        }
                        else if ((type == WinAPI.REG_DWORD) || (type == WinAPI.REG_DWORD_LITTLE_ENDIAN))
                        {
                            value = Marshal.ReadInt32(ptrValue, 0);
                        }
                        else if ((type == WinAPI.REG_QWORD) || (type == WinAPI.REG_QWORD_LITTLE_ENDIAN))
                        {
                            value = Marshal.ReadInt64(ptrValue, 0);
                        }

                        // Types not matched above still return true, with value left as passed in.
                        return true;
                    }
                }
            }
        }
        finally
        {
            if (ptrValue != IntPtr.Zero) Marshal.FreeHGlobal(ptrValue); 
            if (hasOpened) WinAPI.RegCloseKey(iKey);
        }
        return false;
    }
    public static bool DeleteValue32(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue)
    {
        return DeleteValueInternal(hRoot, strPath, strValue, WinAPI.KEY_WOW64_32KEY);
    }
    public static bool DeleteValue64(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue)
    {
        return DeleteValueInternal(hRoot, strPath, strValue, WinAPI.KEY_WOW64_64KEY);
    }
    /// <summary>
    /// Never throws; a missing key, missing value or denied access all return false. An empty
    /// strPath deletes the value on the hive handle itself.
    /// </summary>
    private static bool DeleteValueInternal(OBDELIXRegistryRootKeys hRoot, string strPath, string strValue, int x64Redirect)
    {
        bool hasOpened = false;
        int iKey = (int)hRoot;

        try
        {
            if (!Utilities.IsNullOrEmpty(strPath))
            {
                iKey = 0;
                if (WinAPI.RegOpenKeyEx((int)hRoot, ref strPath,
                                        0, (KEY_READ | KEY_WRITE | x64Redirect),
                                        ref iKey) == WinAPI.ERROR_SUCCESS) hasOpened = true;
            }
            if (iKey != 0)
            {
                if (WinAPI.RegDeleteValue(iKey, ref strValue) == WinAPI.ERROR_SUCCESS) return true;
            }
        }
        finally
        {
            if (hasOpened) WinAPI.RegCloseKey(iKey);
        }
        return false;
    }
 }
}

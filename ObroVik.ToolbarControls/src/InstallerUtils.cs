/*
 * Edits machine-wide registry keys and Visual Studio folders for an installer. It finds the newest
 * ObroVik.MSO or ObroVik.MSO.2005 entry in InstalledProducts, checks it against a minimum version,
 * and adds or removes command subkeys beneath it. It also registers assembly folders, adds or
 * removes toolbox entries, and registers or unregisters assemblies for COM and the GAC. The
 * version lookups enumerate the registry again on every call and pass names to ExtractVersion,
 * where -1 marks a name that could not be parsed. Toolbox work is routed by an index either to
 * registry entries for versions 10.0 to 14.0 or to pkgdef files for majors 15 and 16, found
 * through the setup API.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Security.Policy;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.VisualStudio.Setup.Configuration;
using System.Runtime.InteropServices;

namespace ObroVik.ToolbarControls {
	/// <summary>
	/// Every member is static, so callers use it without an instance. The only shared state is the
	/// pkgdef template and the culture used for name comparison, and this class never reassigns
	/// either of them.
	/// </summary>
	public class InstallerUtils {

		/// <summary>
		/// Template for the pkgdef file written for each Visual Studio install.
		/// InstallToolBoxPKGDEF replaces %FULL_NAME%, %TAB_NAME% and %CODE_BASE% by plain text
		/// substitution, and $RootKey$ is left for Visual Studio to expand when it reads the file.
		/// The result declares one key named after the assembly's full name, whose default value is
		/// the tab name and whose Codebase value is the assembly path.
		/// </summary>
		private static string _tboPkgDef = 
			"[$RootKey$\\ToolboxControlsInstaller\\%FULL_NAME%]" + Environment.NewLine +
			"@=\"%TAB_NAME%\"" + Environment.NewLine +
			"\"Codebase\"=\"%CODE_BASE%\"" + Environment.NewLine;

        #region ObroVik for OL & XL
        /// <summary>
        /// With PreserveSig set to false, the runtime turns a failing HRESULT from RegisterTypeLib
        /// into a managed exception instead of returning it, which is why the signature returns
        /// void.
        /// </summary>
        [DllImport(@"oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void RegisterTypeLib(System.Runtime.InteropServices.ComTypes.ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

        /// <summary>
        /// True when the newest ObroVik.MSO entry is at least 2.6.1760. The Pelnonia key is read
        /// first, and the framework's own key is used only when the first lookup gives nothing
        /// parsable.
        /// </summary>
        internal static bool CheckObroVikMSO_2003_CompatibleVersion() {
            // The out names are shifted: iLargest receives the first version part, iMajorVersion
            // the second and iMinorVersion the third, so 2.6.1760.0 gives 2, 6 and 1760.
            int iLargest, iMajorVersion, iMinorVersion, iBuildNumber;

            ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull(), out iLargest, out iMajorVersion, out iMinorVersion, out iBuildNumber);
            // An empty lookup result makes ExtractVersion fail and report -1, and a name whose
            // first part is 0 also lands here, so either case falls back to the second registry
            // location.
            if (iLargest <=0) {
                ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull2(), out iLargest, out iMajorVersion, out iMinorVersion, out iBuildNumber);
            }

            // Compares the three parts against the threshold in order. For example, 3.0.0 passes
            // this test, 2.7.0 passes the next one, and 2.6.1759 fails all three and returns
            // false. The fourth part never matters.
            if (iLargest > 2)
                return true;

            if (iLargest == 2 && iMajorVersion > 6)
                return true;

            if (iLargest == 2 && (iMajorVersion == 6 && iMinorVersion >= 1760))
                return true;


            // Also reached when both lookups fail, because -1 fails every comparison above.
            return false;
        }

        /// <summary>
        /// Same scheme as the 2003 check, with ObroVik.MSO.2005 entries and a minimum of 2.4.1757.
        /// </summary>
        internal static bool CheckObroVikMSO_2005_CompatibleVersion() {
            // Uses the same shifted out names as the 2003 check, so iLargest holds the first part
            // of the version.
            int iLargest, iMajorVersion, iMinorVersion, iBuildNumber;

            ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull(), out iLargest, out iMajorVersion, out iMinorVersion, out iBuildNumber);
            if (iLargest <=0) {
                ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull2(), out iLargest, out iMajorVersion, out iMinorVersion, out iBuildNumber);
            }

            if (iLargest > 2)
                return true;

            if (iLargest == 2 && iMajorVersion > 4)
                return true;

            // For example, 2.4.1757 passes here, while 2.4.1756 falls through to false.
            if (iLargest == 2 && (iMajorVersion == 4 && iMinorVersion >= 1757))
                return true;


            return false;

        }


        /// <summary>
        /// Removes the OL entry and all its subkeys from below the newest ObroVik.MSO entry. The
        /// entry name comes from the Pelnonia lookup but is opened under ObroVik\InstalledProducts,
        /// so nothing is deleted when no key of that name exists there.
        /// </summary>
        internal static void DeleteADXMSO_2003_OL_Command() {
            RegistryKey regKeyMSO = null;

            try {
                // Any missing link in the chain returns null, and the next OpenSubKey then throws
                // a NullReferenceException. Opening an HKLM key for writing without write access
                // also throws. The empty catch turns either case into a null key, so the method
                // simply does nothing.
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                // DeleteSubKeyTree throws when the subkey is absent, so the subkey's existence is
                // tested first.
                if (regKeyMSO.OpenSubKey(Consts.ObroVikOL_2003_VersionFull) != null) {
                    regKeyMSO.DeleteSubKeyTree(Consts.ObroVikOL_2003_VersionFull);
                }
                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Same steps as the OL removal, for the XL entry name under the same ObroVik.MSO entry.
        /// </summary>
        internal static void DeleteADXMSO_2003_XL_Command() {
            RegistryKey regKeyMSO = null;

            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                if (regKeyMSO.OpenSubKey(Consts.ObroVikXL_2003_VersionFull) != null) {
                    regKeyMSO.DeleteSubKeyTree(Consts.ObroVikXL_2003_VersionFull);
                }
                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Same steps as the 2003 removals, but the parent entry comes from the ObroVik.MSO.2005
        /// lookup.
        /// </summary>
        internal static void DeleteADXMSO_2005_OL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            } catch {
            }


            if (regKeyMSO != null) {
                if (regKeyMSO.OpenSubKey(Consts.ObroVikOL_2005_VersionFull) != null) {
                    regKeyMSO.DeleteSubKeyTree(Consts.ObroVikOL_2005_VersionFull);
                }
                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Removes the XL entry below the newest ObroVik.MSO.2005 entry, in the same way.
        /// </summary>
        internal static void DeleteADXMSO_2005_XL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                if (regKeyMSO.OpenSubKey(Consts.ObroVikXL_2005_VersionFull) != null) {
                    regKeyMSO.DeleteSubKeyTree(Consts.ObroVikXL_2005_VersionFull);
                }
                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Creates the path &lt;OL entry&gt;\Commands\&lt;command name&gt; under the newest
        /// ObroVik.MSO entry and sets the command key's default value to the forms manager type
        /// name. CreateSubKey opens a key that already exists, so running this twice rewrites the
        /// same value instead of failing.
        /// </summary>
        internal static void AddADXMSO_2003_OL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                // A null from any CreateSubKey stops the descent at that level, and the keys
                // opened so far are still closed in reverse order.
                RegistryKey regKeyVersionFull = regKeyMSO.CreateSubKey(Consts.ObroVikOL_2003_VersionFull);

                if (regKeyVersionFull != null) {
                    RegistryKey regKeyVersionFullCommands = regKeyVersionFull.CreateSubKey("Commands");

                    if (regKeyVersionFullCommands != null) {
                        RegistryKey regKeyNewADXOLFormsManager = regKeyVersionFullCommands.CreateSubKey(Consts.commandNewADXOLFormsManager);
                        if (regKeyNewADXOLFormsManager != null) {
                            regKeyNewADXOLFormsManager.SetValue("", "ObroVik.OL.OBDELIXOlFormsManager");
                            regKeyNewADXOLFormsManager.Close();
                        }

                        regKeyVersionFullCommands.Close();
                    }

                    regKeyVersionFull.Close();
                }

                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Writes the XL command the same way, under the XL entry of the newest ObroVik.MSO entry.
        /// </summary>
        internal static void AddADXMSO_2003_XL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                RegistryKey regKeyVersionFull = regKeyMSO.CreateSubKey(Consts.ObroVikXL_2003_VersionFull);

                if (regKeyVersionFull != null) {
                    RegistryKey regKeyVersionFullCommands = regKeyVersionFull.CreateSubKey("Commands");

                    if (regKeyVersionFullCommands != null) {
                        RegistryKey regKeyNewADXXLFormsManager = regKeyVersionFullCommands.CreateSubKey(Consts.commandNewADXXLFormsManager);
                        if (regKeyNewADXXLFormsManager != null) {
                            regKeyNewADXXLFormsManager.SetValue("", "ObroVik.XL.OBDELIXXlFormsManager");
                            regKeyNewADXXLFormsManager.Close();
                        }

                        regKeyVersionFullCommands.Close();
                    }

                    regKeyVersionFull.Close();
                }

                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Parses a full assembly name such as "ObroVik.MSO, Version=2.6.1760.0, Culture=neutral"
        /// into 2, 6, 1760 and 0. Only the second comma-separated part is read, and only after its
        /// first '='.
        /// </summary>
        internal static void ExtractVersion(string FullName, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber) {
            // A partly parsed name still ends with -1 in all four outputs, because the catch
            // overwrites every one of them.
            MajorVersion = 0;
            MinorVersion = 0;
            Revision = 0;
            BuildNumber = 0;

            try {
                string delimStr = ",";
                char[] delimArr = delimStr.ToCharArray();

                // Splitting into at most four parts keeps any further commas in the last part, and
                // only the second part is used.
                string[] split = FullName.Split(delimArr, 4);

                // A name with no comma, an empty string or null throws either here or in Split,
                // and ends in the catch.
                string Version = split[1];
                // Keeps the text after the first '='. For " Version=2.6.1760.0", IndexOf gives 8,
                // and the substring from 9 is "2.6.1760.0". Without an '=', IndexOf returns -1 and
                // the whole part is kept, which then fails to parse.
                Version = Version.Substring(Version.IndexOf("=") + 1, Version.Length - Version.IndexOf("=") - 1);

                delimStr = ".";
                delimArr = delimStr.ToCharArray();

                string[] split2 = Version.Split(delimArr, 4);

                // All four parts must exist and be integers. A three-part version such as 2.6.1760
                // makes split2[3] throw, and every output becomes -1.
                MajorVersion = Convert.ToInt32(split2[0]);
                MinorVersion = Convert.ToInt32(split2[1]);
                Revision = Convert.ToInt32(split2[2]);
                BuildNumber = Convert.ToInt32(split2[3]);
            } catch {
                MajorVersion = -1;
                MinorVersion = -1;
                Revision = -1;
                BuildNumber = -1;
            }

        }

        /// <summary>
        /// Returns the subkey name with the highest version among the ObroVik.MSO entries under
        /// Pelnonia\InstalledProducts, or an empty string when there is none or the key can't be
        /// opened.
        /// </summary>
        internal static string AddADXMSO_2003_LastInstalledVersionFull() {
            try {
                RegistryKey regInstalledProducts = null;
                try {
                    // Opening an HKLM key for writing throws for a caller without write access;
                    // the catch leaves the key null and the method returns an empty string.
                    regInstalledProducts = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Pelnonia", true).OpenSubKey("InstalledProducts", true);
                } catch {
                }

                if (regInstalledProducts != null) {
                    // The running best starts at 0.0.0, so an entry that failed to parse (-1
                    // everywhere) can never win, while any entry parsed to non-negative parts
                    // beats the start.
                    int iLastMajor = 0;
                    int iLastMinor = 0;
                    int iLastBuildNumber = 0;

                    int tempMajorVersion, tempMinorVersion, tempRevision, tempBuildNumber;
                    string LastVersion = string.Empty;

                    string[] subKeys = regInstalledProducts.GetSubKeyNames();
                    // The names are already held in the array, so the key can be closed before the
                    // loop.
                    regInstalledProducts.Close();

                    for (int i = 0; i < subKeys.Length; i++) {
                        // The trailing comma in the search string keeps "ObroVik.MSO.2005,"
                        // entries from matching here.
                        if (subKeys[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1) {
                            ExtractVersion(subKeys[i], out tempMajorVersion, out tempMinorVersion, out tempRevision, out tempBuildNumber);

                            // Orders by the first three parts only, and iLastBuildNumber holds the
                            // third part. The >= means a later subkey with an equal version
                            // replaces the earlier one, and the fourth part is ignored. For
                            // example, with 2.6.1760 and then 2.7.100, the second wins because 7
                            // is greater than 6.
                            if (tempMajorVersion > iLastMajor ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion > iLastMinor) ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion == iLastMinor && tempRevision >= iLastBuildNumber)) {
                                iLastMajor = tempMajorVersion;
                                iLastMinor = tempMinorVersion;
                                iLastBuildNumber = tempRevision;
                                LastVersion = subKeys[i];
                            }

                        }
                    }

                    // Empty when the key holds no matching entry that parses.
                    return LastVersion;
                }
            } catch {
            }

            return string.Empty;

        }
        
        /// <summary>
        /// Same search for ObroVik.MSO entries, but under ObroVik\InstalledProducts\ObroVik .NET.
        /// The check methods call it only when the Pelnonia lookup gives nothing parsable.
        /// </summary>
        internal static string AddADXMSO_2003_LastInstalledVersionFull2() {
            try {
                RegistryKey regInstalledProducts = null;
                try {
                    regInstalledProducts = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey("ObroVik .NET", true);
                } catch {
                }

                if (regInstalledProducts != null) {
                    int iLastMajor = 0;
                    int iLastMinor = 0;
                    int iLastBuildNumber = 0;

                    int tempMajorVersion, tempMinorVersion, tempRevision, tempBuildNumber;
                    string LastVersion = string.Empty;

                    string[] subKeys = regInstalledProducts.GetSubKeyNames();
                    regInstalledProducts.Close();

                    for (int i = 0; i < subKeys.Length; i++) {
                        if (subKeys[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1) {
                            ExtractVersion(subKeys[i], out tempMajorVersion, out tempMinorVersion, out tempRevision, out tempBuildNumber);

                            // Same ordering as the Pelnonia search: three parts are compared and
                            // ties go to the later subkey.
                            if (tempMajorVersion > iLastMajor ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion > iLastMinor) ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion == iLastMinor && tempRevision >= iLastBuildNumber)) {
                                iLastMajor = tempMajorVersion;
                                iLastMinor = tempMinorVersion;
                                iLastBuildNumber = tempRevision;
                                LastVersion = subKeys[i];
                            }

                        }

                    }

                    return LastVersion;
                }
            } catch {
            }

            return string.Empty;

        }
        
        /// <summary>
        /// Same search for ObroVik.MSO.2005 entries under Pelnonia\InstalledProducts.
        /// </summary>
        internal static string AddADXMSO_2005_LastInstalledVersionFull() {
            try {
                RegistryKey regInstalledProducts = null;
                try {
                    regInstalledProducts = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Pelnonia", true).OpenSubKey("InstalledProducts", true);
                } catch {
                }

                if (regInstalledProducts != null) {
                    int iLastMajor = 0;
                    int iLastMinor = 0;
                    int iLastBuildNumber = 0;

                    int tempMajorVersion, tempMinorVersion, tempRevision, tempBuildNumber;
                    string LastVersion = string.Empty;

                    string[] subKeys = regInstalledProducts.GetSubKeyNames();
                    regInstalledProducts.Close();

                    for (int i = 0; i < subKeys.Length; i++) {
                        // "ObroVik.MSO.2005," matches only the 2005 entries, since plain
                        // ObroVik.MSO names lack the .2005 part.
                        if (subKeys[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1) {
                            ExtractVersion(subKeys[i], out tempMajorVersion, out tempMinorVersion, out tempRevision, out tempBuildNumber);

                            // The ordering matches the 2003 search, so the fourth version part is
                            // ignored here too.
                            if (tempMajorVersion > iLastMajor ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion > iLastMinor) ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion == iLastMinor && tempRevision >= iLastBuildNumber)) {
                                    iLastMajor = tempMajorVersion;
                                    iLastMinor = tempMinorVersion;
                                    iLastBuildNumber = tempRevision;
                                    LastVersion = subKeys[i];
                            }

                        }
                    }

                    return LastVersion;
                }
            } catch {
            }

            return string.Empty;

        }
        
        /// <summary>
        /// Same search for ObroVik.MSO.2005 entries under the framework's own InstalledProducts
        /// key.
        /// </summary>
        internal static string AddADXMSO_2005_LastInstalledVersionFull2() {
            try {
                RegistryKey regInstalledProducts = null;
                try {
                    regInstalledProducts = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey("ObroVik .NET", true);
                } catch {
                }
                
                // A missing ObroVik .NET key leaves this null and the method returns an empty
                // string, just as a failed open does.
                if (regInstalledProducts != null) {
                    int iLastMajor = 0;
                    int iLastMinor = 0;
                    int iLastBuildNumber = 0;

                    int tempMajorVersion, tempMinorVersion, tempRevision, tempBuildNumber;
                    string LastVersion = string.Empty;

                    string[] subKeys = regInstalledProducts.GetSubKeyNames();
                    regInstalledProducts.Close();

                    for (int i = 0; i < subKeys.Length; i++) {
                        if (subKeys[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1) {
                            ExtractVersion(subKeys[i], out tempMajorVersion, out tempMinorVersion, out tempRevision, out tempBuildNumber);

                            if (tempMajorVersion > iLastMajor ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion > iLastMinor) ||
                                (tempMajorVersion == iLastMajor && tempMinorVersion == iLastMinor && tempRevision >= iLastBuildNumber)) {
                                    iLastMajor = tempMajorVersion;
                                    iLastMinor = tempMinorVersion;
                                    iLastBuildNumber = tempRevision;
                                    LastVersion = subKeys[i];
                            }

                        }
                    }

                    return LastVersion;
                }

            } catch {
            }

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Writes the OL command under the newest 2005 entry. The entry name comes from the
        /// Pelnonia lookup, but the key is opened under ObroVik\InstalledProducts.
        /// </summary>
        internal static void AddADXMSO_2005_OL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                // A missing chain link or a denied write open is swallowed, so when the chain
                // cannot be opened nothing is written.
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                // Unlike the removal methods, this creates the OL entry when it is missing, then
                // the Commands key and the command key under it.
                RegistryKey regKeyVersionFull = regKeyMSO.CreateSubKey(Consts.ObroVikOL_2005_VersionFull);

                if (regKeyVersionFull != null) {
                    RegistryKey regKeyVersionFullCommands = regKeyVersionFull.CreateSubKey("Commands");

                    if (regKeyVersionFullCommands != null) {
                        RegistryKey regKeyNewADXOLFormsManager = regKeyVersionFullCommands.CreateSubKey(Consts.commandNewADXOLFormsManager);
                        if (regKeyNewADXOLFormsManager != null) {
                            regKeyNewADXOLFormsManager.SetValue("", "ObroVik.OL.OBDELIXOlFormsManager");
                            regKeyNewADXOLFormsManager.Close();
                        }

                        regKeyVersionFullCommands.Close();
                    }

                    regKeyVersionFull.Close();
                }

                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Writes the XL command the same way, under the 2005 entry found by the Pelnonia lookup.
        /// </summary>
        internal static void AddADXMSO_2005_XL_Command() {
            RegistryKey regKeyMSO = null;
            try {
                regKeyMSO = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            } catch {
            }

            if (regKeyMSO != null) {
                RegistryKey regKeyVersionFull = regKeyMSO.CreateSubKey(Consts.ObroVikXL_2005_VersionFull);

                if (regKeyVersionFull != null) {
                    RegistryKey regKeyVersionFullCommands = regKeyVersionFull.CreateSubKey("Commands");

                    if (regKeyVersionFullCommands != null) {
                        RegistryKey regKeyNewADXXLFormsManager = regKeyVersionFullCommands.CreateSubKey(Consts.commandNewADXXLFormsManager);
                        if (regKeyNewADXXLFormsManager != null) {
                            regKeyNewADXXLFormsManager.SetValue("", "ObroVik.XL.OBDELIXXlFormsManager");
                            regKeyNewADXXLFormsManager.Close();
                        }

                        regKeyVersionFullCommands.Close();
                    }

                    regKeyVersionFull.Close();
                }

                regKeyMSO.Close();
            }
        }

        /// <summary>
        /// Adds HKLM\Software\Microsoft\.NETFramework\AssemblyFolders\&lt;name&gt; with dir as its
        /// default value. An existing entry is left as it is, even when it points elsewhere, so a
        /// changed dir takes effect only after UnRegistryAssemblyFolder removes the entry.
        /// </summary>
        internal static void RegistryAssemblyFolder(string name, string dir) {
            RegistryKey regKey = null;
            try {
                // Any missing key in the chain, or denied write access, throws and is swallowed by
                // the catch below, which only closes the parent key.
                regKey = Registry.LocalMachine.OpenSubKey("Software", true).
                        OpenSubKey("Microsoft", true).OpenSubKey(".NETFramework", true).OpenSubKey("AssemblyFolders", true);

                if (regKey != null) {
                    // Opened read-only, just to test whether the entry exists.
                    RegistryKey regKeyAssemblyName = regKey.OpenSubKey(name);
                    if (regKeyAssemblyName == null) {
                        regKeyAssemblyName = regKey.CreateSubKey(name);
                        if (regKeyAssemblyName != null) {
                            regKeyAssemblyName.SetValue("", dir);
                            regKeyAssemblyName.Close();
                        }
                    }
                    regKey.Close();
                }
            } catch {
                if (regKey != null) {
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the named AssemblyFolders entry when it exists, and does nothing when it is
        /// absent.
        /// </summary>
        internal static void UnRegistryAssemblyFolder(string name, string dir) {
            RegistryKey regKey = null;
            try {
                regKey = Registry.LocalMachine.OpenSubKey("Software", true).
                        OpenSubKey("Microsoft", true).OpenSubKey(".NETFramework", true).OpenSubKey("AssemblyFolders", true);

                if (regKey != null) {
                    RegistryKey regKeyAssemblyName = regKey.OpenSubKey(name);
                    if (regKeyAssemblyName != null) {
                        // DeleteSubKey removes only a key without subkeys. If the entry has
                        // subkeys, the call throws, the catch swallows the exception and the entry
                        // stays.
                        regKey.DeleteSubKey(name);
                        regKeyAssemblyName.Close();
                    }
                    regKey.Close();
                }
            } catch {
                if (regKey != null) {
                    regKey.Close();
                }
            }
        }


		/// <summary>
		/// Routes by the index constant. Consts.index_2010 through Consts.index_2015 register
		/// through ToolboxControlsInstaller under registry versions 10.0, 11.0, 12.0 and 14.0,
		/// while index_2017 and index_2019 write pkgdef files for majors 15 and 16. An index
		/// matching none of them does nothing, and strguid is passed on as the toolbox tab name.
		/// </summary>
		internal static void InstallToolBox(string index, string strguid, string file) {

            if (index == Consts.index_2010) {
                InstallToolBoxTCI(strguid, file, "10.0");
                return;
            }

			if (index == Consts.index_2012) {
                InstallToolBoxTCI(strguid, file, "11.0");
                return;
			}

			if (index == Consts.index_2013) {
                InstallToolBoxTCI(strguid, file, "12.0");
                return;
			}

			if (index == Consts.index_2015) {
                InstallToolBoxTCI(strguid, file, "14.0");
                return;
			}

            if (index == Consts.index_2017) {
                InstallToolBoxPKGDEF(strguid, file, 15);
                return;
            }

			if (index == Consts.index_2019) {
                InstallToolBoxPKGDEF(strguid, file, 16);
                return;
			}
        }
        
        /// <summary>
        /// Adds a ToolboxControlsInstaller entry named after the assembly's full name. A missing
        /// assembly file makes this a silent no-op.
        /// </summary>
        private static void InstallToolBoxTCI(string tabName, string assemblyPath, string vsVersion) {
            if (!File.Exists(assemblyPath)) {
                return;
            }

            try {
                // GetAssemblyName reads the assembly identity from the file. A file that is not a
                // managed assembly throws, and the outer catch ends the method.
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);

                RegistryKey cinstaller = null;

                try {
                    // If Software\Microsoft\VisualStudio\<vsVersion> does not exist, the chain
                    // throws a NullReferenceException that the outer catch swallows, so nothing is
                    // registered for a version that is not present.
                    cinstaller = Registry.LocalMachine.OpenSubKey("Software", true).
                            OpenSubKey("Microsoft", true).OpenSubKey("VisualStudio", true).OpenSubKey(vsVersion, true).OpenSubKey("ToolboxControlsInstaller", true);
                    if (cinstaller == null) {
                        // Only ToolboxControlsInstaller itself is created; its parent keys must
                        // already exist.
                        cinstaller = Registry.LocalMachine.OpenSubKey("Software", true).
                                OpenSubKey("Microsoft", true).OpenSubKey("VisualStudio", true).OpenSubKey(vsVersion, true).CreateSubKey("ToolboxControlsInstaller");
                    }

                    if (cinstaller != null) {
                        // The subkey name is the full assembly name, including version, culture
                        // and public key token, and UninstallToolBoxTCI later finds the entry by
                        // that same name.
                        RegistryKey assembly = cinstaller.CreateSubKey(assemblyName.FullName);

                        if (assembly != null) {
                            // The default value is the tab name, CodeBase points at the file on
                            // disk, and TargetFramework is fixed to .NETFramework v2.0.
                            assembly.SetValue("", tabName, RegistryValueKind.String);
                            assembly.SetValue("CodeBase", assemblyPath, RegistryValueKind.String);
                            assembly.SetValue("TargetFramework", ".NETFramework,Version=v2.0", RegistryValueKind.String);
                            assembly.Close();
                        }
                    }

                } finally {
                    // Closes the installer key even when a write throws.
                    if (cinstaller != null) {
                        cinstaller.Close();
                    }
                }

            } catch {
            }
        }

        /// <summary>
        /// Unlike the registry path, this method has no catch. A failure in GetAssemblyName,
        /// CreateDirectory, WriteAllText or Process.Start reaches the caller, possibly after the
        /// files for earlier installs were already written.
        /// </summary>
        private static void InstallToolBoxPKGDEF(string tabName, string assemblyPath, int vsVersion) {
            if (!File.Exists(assemblyPath)) {
                return;
            }

            // The list is empty when no instance with this major version is found, and then
            // nothing is written.
            List<string> installDir = GetVSInstallDir(vsVersion);            
            if (installDir != null && installDir.Count > 0) {
                foreach (string vsDir in installDir) {
                    string extensionDir = Path.Combine(vsDir, @"Common7\IDE\Extensions\");
                    // An instance without an Extensions folder is skipped rather than having one
                    // created.
                    if (!Directory.Exists(extensionDir))
                        continue;

                    // Install PKGDEF
                    string disableExtDir = Path.Combine(extensionDir, @"ObroVik\ObroVik for .NET\Toolbox");
                    // CreateDirectory also creates the ObroVik and ObroVik for .NET parent folders
                    // when they are missing.
                    if (!Directory.Exists(disableExtDir)) {
                        Directory.CreateDirectory(disableExtDir);
                    }

                    if (Directory.Exists(disableExtDir)) {
                        // Get assembly full name
                        AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                        string fullName = assemblyName.FullName;

                        // The placeholders are replaced textually, so the path is written into the
                        // file exactly as it was passed.
                        string pkgdefContent = _tboPkgDef.Replace("%FULL_NAME%", fullName).Replace("%TAB_NAME%", tabName).Replace("%CODE_BASE%", assemblyPath);
                        // WriteAllText replaces any earlier TBC.pkgdef, so a reinstall overwrites
                        // the entry rather than adding a second one.
                        File.WriteAllText(Path.Combine(disableExtDir, "TBC.pkgdef"), pkgdefContent);
                    }

                    string ideDir = Path.Combine(vsDir,  @"Common7\IDE\");
                    if (Directory.Exists(ideDir)) {
                        string devenvPath = Path.Combine(ideDir, "devenv.exe");
                        if (File.Exists(devenvPath)) {
                            // Running devenv.exe with /updateconfiguration makes Visual Studio
                            // rebuild its configuration so it picks up the new pkgdef. The process
                            // is started without waiting, once for each install.
                            System.Diagnostics.Process.Start(devenvPath, "/updateconfiguration");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same index-to-version mapping as InstallToolBox, and an unknown index does
        /// nothing.
        /// </summary>
        internal static void UnInstallToolBox(string index, string strguid, string file) {
            if (index == Consts.index_2010) {
                UninstallToolBoxTCI(file, "10.0");
                return;
            }

			if (index == Consts.index_2012) {
                UninstallToolBoxTCI(file, "11.0");
                return;
			}

			if (index == Consts.index_2013) {
                UninstallToolBoxTCI(file, "12.0");
                return;
			}

			if (index == Consts.index_2015) {
                UninstallToolBoxTCI(file, "14.0");
                return;
			}

			if (index == Consts.index_2017) {
                UninstallToolBoxPKGDEF(file, 15);
                return;
			}

			if (index == Consts.index_2019) {
                UninstallToolBoxPKGDEF(file, 16);
                return;
			}
		}

        /// <summary>
        /// Must run before the assembly file is deleted. The entry is identified by the full name
        /// read from the file, and a missing file makes the method return at once.
        /// </summary>
        private static void UninstallToolBoxTCI(string assemblyPath, string vsVersion) {

            if (!File.Exists(assemblyPath)) {
                return;
            }

            try {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);

                RegistryKey cinstaller = null;

                try {
                    cinstaller = Registry.LocalMachine.OpenSubKey("Software", true).
                            OpenSubKey("Microsoft", true).OpenSubKey("VisualStudio", true).OpenSubKey(vsVersion, true).OpenSubKey("ToolboxControlsInstaller", true);
                    if (cinstaller != null) {
                        List<string> assemblySubKeys = new List<string>(cinstaller.GetSubKeyNames());
                        // The subkey names are compared case-insensitively with the invariant
                        // culture. DeleteSubKey with false does not throw if the key is already
                        // gone.
                        if (assemblySubKeys.Exists(k => CompareOBDELIXStrings(k, assemblyName.FullName))) {
                            // delete toolbox tab from registry
                            cinstaller.DeleteSubKey(assemblyName.FullName, false);

                            // delete vs toolbox tabs
                            string toolboxDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\VisualStudio\" + vsVersion);
                            // Deletes every .tbd file at the top of the per-user folder for this
                            // version, not only files tied to this assembly. A file that cannot be
                            // deleted is skipped.
                            if (Directory.Exists(toolboxDir)) {
                                string[] tabFiles = Directory.GetFiles(toolboxDir, "*.tbd", SearchOption.TopDirectoryOnly);
                                foreach (string tab in tabFiles) {
                                    // GetFiles with a three-letter extension pattern can also
                                    // return longer extensions such as .tbdx, so the suffix is
                                    // checked again exactly.
                                    if (tab.ToLower().EndsWith(".tbd")) {
                                        try {
                                            File.Delete(tab);
                                        } catch {
                                        }
                                    }
                                }
                            }
                        }
                    }
                } finally {
                    if (cinstaller != null) {
                        cinstaller.Close();
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Has the same precondition as the registry path: the assembly file must still exist. Each
        /// instance is wrapped in its own catch, so a failure in one does not stop the rest.
        /// </summary>
        private static void UninstallToolBoxPKGDEF(string assemblyPath, int vsVersion) {
            if (!File.Exists(assemblyPath)) {
                return;
            }

            List<string> installDir = GetVSInstallDir(vsVersion);
            if (installDir != null && installDir.Count > 0) {
                foreach (string vsDir in installDir) {
                    try {
                        string extensionDir = Path.Combine(vsDir, @"Common7\IDE\Extensions\");
                        if (!Directory.Exists(extensionDir))
                            continue;

                        // Delete file/folder
                        string disableExtDir = Path.Combine(extensionDir, @"ObroVik\ObroVik for .NET\Toolbox");
                        if (Directory.Exists(disableExtDir)) {
                            string pkgdefExtension = Path.Combine(disableExtDir, "TBC.pkgdef");
                            if (File.Exists(pkgdefExtension)) {
                                try {
                                    File.Delete(pkgdefExtension);
                                    // Directory.Delete without recursion succeeds only when the
                                    // Toolbox folder is now empty. Otherwise it throws, the catch
                                    // swallows the exception, and the folder stays with the pkgdef
                                    // already gone. The ObroVik parent folders are left in place.
                                    Directory.Delete(disableExtDir);
                                } catch {
                                }
                            }
                        }
                    } catch {

                    }
                }               
            }

            // The instance ids come from a second enumeration of installs, separate from the one
            // that produced the install directories above.
            List<string> localInstanceIds = GetVSInstanceID(vsVersion);
            if (localInstanceIds != null && localInstanceIds.Count > 0) {
                foreach (string localInstanceId in localInstanceIds) {
                    try {
                        // The per-user folder name includes the instance id: major 16 with
                        // instance id X gives %LOCALAPPDATA%\Microsoft\VisualStudio\16.0_X.
                        string toolboxDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\VisualStudio\" + vsVersion.ToString() + ".0_" + localInstanceId);
                        if (Directory.Exists(toolboxDir)) {
                            string[] tabFiles = Directory.GetFiles(toolboxDir, "*.tbd", SearchOption.TopDirectoryOnly);
                            foreach (string tab in tabFiles) {
                                if (tab.ToLower().EndsWith(".tbd")) {
                                    try {
                                        File.Delete(tab);
                                    } catch {
                                    }
                                }
                            }
                        }
                    } catch {

                    }
                }
            }
        }

        /// <summary>
        /// Get VS installation directories
        /// </summary>
        /// <param name="vsVersion">Visual Studio major version (15 and later)</param>
        private static List<string> GetVSInstallDir(int vsVersion) {
            // Collects the install path of each instance that is not a build-tools instance and
            // whose version starts with the major number and a dot. A vsVersion below 15 gives an
            // empty list.
            List<string> result = new List<string>();
            if (vsVersion >= 15) {
                try {
                    // Query VS2017 installs using their setup protocol
                    SetupConfiguration setup = new SetupConfiguration();
                    // SetupConfiguration is the COM query API for these installs. If any call here
                    // throws, the catch returns whatever paths were already collected.
                    IEnumSetupInstances instanceEnumerator = setup.EnumInstances();
                    instanceEnumerator.Reset();

                    ISetupInstance[] oneInst = new ISetupInstance[1];
                    int attrByRef = 1;

                    // Next fetches one instance per call and reports how many it fetched, and the
                    // loop ends when it reports 0.
                    while (attrByRef == 1) {
                        instanceEnumerator.Next(1, oneInst, out attrByRef);
                        if (oneInst.Length > 0 && oneInst[0] != null) {
                            // Skip build tools
                            string displayName = oneInst[0].GetDisplayName(0);
                            // Instances whose display name for LCID 0 contains "build tools", in
                            // any case, are released and skipped.
                            if (!string.IsNullOrEmpty(displayName) && displayName.ToLower().Contains("build tools")) {
                                Marshal.ReleaseComObject(oneInst[0]);
                                oneInst[0] = null;
                                continue;
                            }

                            // Check version
                            string version = oneInst[0].GetInstallationVersion();
                            // Prefix test including the dot: for 16, "16.11.0" matches but
                            // "15.9.0" does not.
                            if (!string.IsNullOrEmpty(version) && version.StartsWith(vsVersion.ToString() + ".")) {
                                result.Add(oneInst[0].GetInstallationPath());
                            }

                            Marshal.ReleaseComObject(oneInst[0]);
                            // Clearing the slot after each release keeps the final empty fetch
                            // from processing the previous instance a second time.
                            oneInst[0] = null;
                        }
                    }
                } catch {
                }
            }
            return result;
        }

        /// <summary>
        /// Get VS local private registry InstanceID
        /// </summary>
        /// <param name="vsVersion">Visual Studio major version (15 and later)</param>
        internal static List<string> GetVSInstanceID(int vsVersion) {
            // Uses the same enumeration and filters as GetVSInstallDir but returns instance ids
            // instead of paths; UninstallToolBoxPKGDEF uses them to locate the per-user folders.
            List<string> result = new List<string>();
            if (vsVersion >= 15) {
                try {
                    SetupConfiguration setup = new SetupConfiguration();
                    IEnumSetupInstances instanceEnumerator = setup.EnumInstances();
                    instanceEnumerator.Reset();

                    ISetupInstance[] oneInst = new ISetupInstance[1];
                    int attrByRef = 1;

                    while (attrByRef == 1) {
                        instanceEnumerator.Next(1, oneInst, out attrByRef);
                        if (oneInst.Length > 0 && oneInst[0] != null) {
                            // Skip build tools
                            string displayName = oneInst[0].GetDisplayName(0);
                            if (!string.IsNullOrEmpty(displayName) && displayName.ToLower().Contains("build tools")) {
                                Marshal.ReleaseComObject(oneInst[0]);
                                oneInst[0] = null;
                                continue;
                            }

                            // Check version
                            string version = oneInst[0].GetInstallationVersion();
                            if (!string.IsNullOrEmpty(version) && version.StartsWith(vsVersion.ToString() + ".")) {
                                result.Add(oneInst[0].GetInstanceId());
                            }

                            Marshal.ReleaseComObject(oneInst[0]);
                            oneInst[0] = null;
                        }
                    }
                } catch {
                }
            }
            return result;
        }



		/// <summary>
		/// Returns false only when &lt;installPath&gt;\&lt;assemblyName&gt;.dll is missing.
		/// Otherwise it returns true or throws, since nothing here catches exceptions.
		/// </summary>
		internal static bool AssemblyRegistration(string assemblyName,string installPath) {
			string Folder = installPath;

			if (!File.Exists(Path.Combine(Folder, assemblyName + ".dll"))) {
				return false;
			}

			// LoadFrom loads the assembly into the current domain, where it stays until the domain
			// ends.
			Assembly assembly = Assembly.LoadFrom(Path.Combine(Folder, assemblyName + ".dll"));

			if (assembly != null) {
				// COM registration runs only when GACInstall.IsInstalled reports false for the
				// full name, while the GAC add below runs either way.
				if (!GACInstall.IsInstalled(assembly.FullName)) {
					RegistrationServices regService = new RegistrationServices();
					// RegisterAssembly with no flags writes COM entries without a codebase.
					// SetFullPathForMscoree then rewrites each InprocServer32 default value to a
					// path under the system folder, because an empty mscoreePath is passed.
					regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.None);
					SetFullPathForMscoree(assembly, regService, string.Empty);
				}

				// The same DLL path is passed as both arguments to AddAssemblyToCache.
				GACInstall.AddAssemblyToCache(Path.Combine(Folder, assemblyName + ".dll"), Path.Combine(Folder, assemblyName + ".dll"));
			}

			return true;
		}

		/// <summary>
		/// Unregisters the assembly through UnregistrationHelper in a throwaway AppDomain, so
		/// anything loaded during unregistration is released when that domain is unloaded. A
		/// missing file does nothing, and errors from the helper reach the caller after cleanup.
		/// </summary>
		internal static void AssemblyUninstall(string assemblyfile) {
			Evidence objevd = null;
			UnregistrationHelper helper = null;
			AppDomain adomain = null;
			AppDomain currDomain = null;
			// The GUID suffix gives each call a distinct domain name.
			string sDomainName = "ADXEXUninstaller: " + Guid.NewGuid().ToString();

			string strFullName = Path.GetFullPath(assemblyfile);

			if (File.Exists(assemblyfile)) {

				try {
					currDomain = AppDomain.CurrentDomain;
					// Attached only for the duration of the call. The handler answers every failed
					// assembly resolution in this domain with the assembly that holds
					// UnregistrationHelper.
					currDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

					// Create new domain
					adomain = AppDomain.CreateDomain(sDomainName, objevd);
					if (adomain == null) {
						throw new ApplicationException("Unable to create a new AppDomain.");
					}

					// The helper is created from this assembly's own file inside the new domain
					// and unwrapped. The as-cast yields null if the unwrapped object is not an
					// UnregistrationHelper.
					helper = adomain.CreateInstanceFromAndUnwrap(
						Assembly.GetAssembly(typeof(UnregistrationHelper)).Location, typeof(UnregistrationHelper).FullName) as UnregistrationHelper;

					helper.AssemblyUnregister(assemblyfile);

				} finally {
					if (currDomain != null) {
						// A new delegate for the same static method compares equal to the one
						// added earlier, so this removes that handler.
						currDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
					}

					if (adomain != null) {
						// Unloading the domain releases the assemblies loaded into it during
						// unregistration.
						AppDomain.Unload(adomain);
					}
				}

			}

		}

		private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args) {
			return typeof(UnregistrationHelper).Assembly;
		}

		private static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

		/// <summary>
		/// True when both strings are equal ignoring case. Two nulls compare equal, but a null and
		/// a non-null string do not.
		/// </summary>
		private static bool CompareOBDELIXStrings(string str1, string str2) {
			if (string.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// For each registrable type, points HKCR\CLSID\{guid}\InprocServer32 at mscoree.dll by
		/// full path: under the system folder when mscoreePath is empty, otherwise under
		/// mscoreePath. A CLSID is changed only if its ProgID key's default value matches the
		/// type's ProgId, so entries written for other ProgIds are left alone.
		/// </summary>
		private static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath) {
			Guid clid = Guid.Empty;
			string strProgId;
			string strValue;

			RegistryKey regKey = null;
			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);

			foreach (Type type in types) {
			    try {
				    clid = type.GUID;

				    strProgId = regService.GetProgIdForType(type);

				    if ((clid != Guid.Empty) && (strProgId != string.Empty)) {
					    // Guid.ToString gives the form without braces, so the braces are added to
					    // build the CLSID key name.
					    regKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + clid.ToString() + @"}\ProgID", false);
					    if (regKey != null) {
						    // A missing default value reads as an empty string, which cannot equal
						    // the non-empty ProgId required above.
						    strValue = (string)regKey.GetValue("", string.Empty);
						    regKey.Close();

						    if (CompareOBDELIXStrings(strValue, strProgId)) {
							    regKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + clid.ToString() + @"}\InprocServer32", true);
							    if (regKey != null) {
								    if (mscoreePath == string.Empty) {
									    // For example, with the system folder C:\Windows\System32,
									    // this writes C:\Windows\System32\mscoree.dll.
									    regKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
								    } else {
									    regKey.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
								    }

								    regKey.Close();
							    }
						    }
					    }
				    }
			    } catch {
				    // A failure on one type closes the key it had open, and the loop moves on to
				    // the next type.
				    if (regKey != null) {
					    regKey.Close();
				    }
			    }
			}
		}
    }
}

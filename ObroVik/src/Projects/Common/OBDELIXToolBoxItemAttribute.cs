/*
 * Supplies a toolbox bitmap for a class and, with the icon-list constructor, picks the icon file
 * that matches the version of the running Visual Studio automation object. SelectIconName looks
 * that object up through GetDTE once and caches it in _DTE. GetDTEVersion turns it into a version
 * string, and GetCompatibleVSVersion maps that to the suffix that icon file names are matched
 * against. Any failure falls back to the first icon name.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;

namespace ObroVik.Projects.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    class OBDELIXToolBoxItemAttribute : System.Drawing.ToolboxBitmapAttribute
    {
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(
            Int32 reserved,
            out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot
        );

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(
            [In, ComAliasName("System.UInt32")] int reserved,
            out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

        /// <summary>
        /// Automation object shared by every attribute instance; it stays null and is searched for
        /// again on each selection while none is found.
        /// </summary>
        static object _DTE = null;

        public OBDELIXToolBoxItemAttribute(string imageFile) : base(imageFile)
        {
        }

        public OBDELIXToolBoxItemAttribute(Type t) : base(t)
        {
        }

        /// <summary>
        /// The icon name is resolved before the base constructor runs, so the lookup happens during
        /// attribute construction.
        /// </summary>
        public OBDELIXToolBoxItemAttribute(Type T, string[] iconNames) : base(T, SelectIconName(iconNames))
        {
        }

        /// <summary>
        /// Walks every moniker in the Running Object Table and returns the first DTE tied to this
        /// process, or null when none matches.
        /// </summary>
        private static object GetDTE()
        {
            object DTE;
            IntPtr NumFetched = IntPtr.Zero;
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable runningObjectTable;
            System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator;
            System.Runtime.InteropServices.ComTypes.IBindCtx ctx;

            string sParentProcID = "";
            string sDTEProcID = "";
            long lParentWH = 0;
            long lDTEWH = 0;

            GetRunningObjectTable(0, out runningObjectTable);
            runningObjectTable.EnumRunning(out monikerEnumerator);
            monikerEnumerator.Reset();
            System.Runtime.InteropServices.ComTypes.IMoniker[] pMonikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
            bool bIsVSIP = false;

            // Matched against the end of each moniker display name, so a DTE moniker registered
            // under this process id is found.
            sDTEProcID = Process.GetCurrentProcess().Id.ToString();

            // If finding this process's main window throws, bIsVSIP makes any solution's parent
            // DTE acceptable below.
            try
            {
                int pid = Process.GetCurrentProcess().Id;
                lParentWH = (int)MainWindowFinder.Find(pid);
            }
            catch (Exception)
            {
                bIsVSIP = true;
            }

            while (monikerEnumerator.Next(1, pMonikers, NumFetched) == 0)
            {
                CreateBindCtx(0, out ctx);
                pMonikers[0].GetDisplayName(ctx, null, out sParentProcID);
                bool IsVSSE = sParentProcID.StartsWith("!VisualStudio.DTE");
                bool IsVCSE = sParentProcID.StartsWith("!WDExpress.DTE");
                if ((IsVSSE || IsVCSE) && sParentProcID.EndsWith(sDTEProcID))
                {
                    runningObjectTable.GetObject(pMonikers[0], out DTE);
                    return DTE;
                }
                else if (Path.HasExtension(sParentProcID) && Utilities.CompareOBDELIXStrings(Path.GetExtension(sParentProcID), ".sln"))
                {
                    runningObjectTable.GetObject(pMonikers[0], out DTE);
                    object parentDTE = DTE.GetType().InvokeMember("Parent", BindingFlags.GetProperty, null, DTE, null);
                    object main = parentDTE.GetType().InvokeMember("MainWindow", BindingFlags.GetProperty, null, parentDTE, null);
                    lDTEWH = Convert.ToInt64(main.GetType().InvokeMember("HWnd", BindingFlags.GetProperty, null, main, null));
                    if (lParentWH == lDTEWH || bIsVSIP)
                    {
                        return parentDTE;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the last segment of RegistryRoot and keeps the text before its first dot, so
        /// "...\11.0" gives "11". With no DTE, an empty root or any exception it falls back to "8".
        /// </summary>
        private static string GetDTEVersion()
        {
            if (_DTE != null)
            {
                try
                {
                    string RegistryRoot = (string)_DTE.GetType().InvokeMember("RegistryRoot", BindingFlags.GetProperty, null, _DTE, null);
                    if (!string.IsNullOrEmpty(RegistryRoot))
                    {
                        string key = Path.GetFileName(RegistryRoot);
                        return key.Split('.')[0];
                    }
                }
                catch (Exception)
                {
                }
            }
            return "8";
        }

        /// <summary>
        /// Versions "12" and "14" share the "11" icons; any other version is returned unchanged.
        /// </summary>
        private static string GetCompatibleVSVersion(string vsVersion)
        {
            switch (vsVersion)
            {
                case "12":
                case "14":
                    return "11";
            }
            return vsVersion;
        }

        /// <summary>
        /// Starts from the first name, then takes the first name whose last dash-separated part
        /// equals the compatible version. For example "icon-11.bmp" gives "icon-11", then "11",
        /// which matches versions 11, 12 and 14. Names without a dash never match. A null or empty
        /// array returns an empty string, and any exception keeps the choice made so far.
        /// </summary>
        private static string SelectIconName(string[] iconNames)
        {
            string sDTEVersion = string.Empty;
            try
            {
                if (_DTE == null)
                    _DTE = GetDTE();

                if (iconNames != null && iconNames.Length > 0)
                {
                    sDTEVersion = iconNames[0];
                    string strVer = GetDTEVersion();
                    foreach (string name in iconNames)
                    {
                        string[] parseName = Path.GetFileNameWithoutExtension(name).Split('-');
                        if (parseName.Length > 1 && parseName[parseName.Length - 1] == GetCompatibleVSVersion(strVer))
                        {
                            sDTEVersion = name;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return sDTEVersion;
        }
    }
}

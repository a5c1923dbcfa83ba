/*
 * Supports the setup wizard's work on project files. It reads the current project's parsed XML in
 * projectContent to list referenced DLLs and the target framework. It reads the loader manifest
 * beside the project to decide the privilege level. It edits a .vdproj setup file as plain text,
 * splicing in Hierarchy entries plus a File, dependency-file or ProjectOutput block, each keyed by
 * a fresh GUID. Each vdproj editor reads the whole file, inserts at positions found by string
 * search and rewrites the file, so successive calls on one file each see the previous call's
 * edits. Smaller helpers map LCIDs to culture names, build WiX-style identifiers, run Save All and
 * recognise miscellaneous project kinds.
 */
using System;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using EnvDTE;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using ObroVik.Projects.Common;
using System.Collections.Generic;
using System.Globalization;

namespace ObroVik.SetupWizard
{
    /// <summary>
    /// Represents the Add-in Setup Wizard dialog box.
    /// </summary>
    public partial class SetupWizardForm : System.Windows.Forms.Form
    {
        #region Protected/Private fields

        /// <summary>
        /// Returns true for exactly the five listed LCID values and false for every other value,
        /// including negative numbers.
        /// </summary>
        private bool IsNeutralLCID(int lcid)
        {
            return (lcid == 0x0C00 || lcid == 0x1400 || lcid == 0x1000 || lcid == 0x0000 || lcid == 0x007F);
        }

        private System.Globalization.CultureInfo GetCultureInfo(int lcid)
        {
            // The lookup table is rebuilt from every installed culture on each call, so repeated
            // calls repeat the full enumeration.
            Dictionary<int, System.Globalization.CultureInfo> cultures = new Dictionary<int, System.Globalization.CultureInfo>();

            foreach (CultureInfo info in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                // Several cultures can share one LCID, so the first culture enumerated for a given
                // LCID is kept and later ones are skipped, which avoids the duplicate-key
                // exception Add would throw.
                if (!cultures.ContainsKey(info.LCID))
                    cultures.Add(info.LCID, info);
            }

            // An LCID that no enumerated culture carries yields null rather than an exception.
            if (cultures.ContainsKey(lcid))
                return cultures[lcid];
            else
                return null;
        }


        /// <summary>
        /// Parses the text as a decimal integer and returns "neutral" for the values IsNeutralLCID
        /// accepts, or otherwise the culture's Name. Null, empty or non-numeric input gives
        /// String.Empty.
        /// </summary>
        private string GetCultureNameByLCID(string language)
        {
            CultureInfo info = null;
            int intValue;
            if (!String.IsNullOrEmpty(language))
            {
                if (int.TryParse(language, out intValue))
                {
                    try
                    {
                        if (this.IsNeutralLCID(intValue))
                            return "neutral";
                        else
                        {
                            // When GetCultureInfo returns null, reading Name throws; the empty
                            // catch below swallows it, so an unknown LCID also ends at
                            // String.Empty.
                            info = this.GetCultureInfo(intValue);
                            return info.Name;
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return String.Empty;
        }


        /// <SUMMARY>
        /// Create a unique identifier
        /// </SUMMARY>
        string CreateWiXGuid()
        {
            // The "B" format wraps the GUID in braces, for example
            // "{1a2b3c4d-0000-1111-2222-333344445555}".
            string unique = Guid.NewGuid().ToString("B");
            unique = unique.Replace("{", string.Empty);
            unique = unique.Replace("}", string.Empty);
            // The braces are stripped and the text upper-cased, giving
            // "1A2B3C4D-0000-1111-2222-333344445555", 36 characters with the hyphens kept.
            return unique.ToUpper();
        }
        /// <SUMMARY>
        /// Create a unique file identifier
        /// </SUMMARY>
        string CreateWiXFileID()
        {
            string unique = Guid.NewGuid().ToString("B");
            // Unlike CreateWiXGuid, hyphens become underscores, so the result contains only hex
            // digits and underscores.
            unique = unique.Replace("-", "_");
            unique = unique.Replace("{", string.Empty);
            unique = unique.Replace("}", string.Empty);
            // The leading underscore keeps the identifier from starting with a digit, for example
            // "_1A2B3C4D_0000_1111_2222_333344445555".
            return "_" + unique.ToUpper();
        }
        /// <SUMMARY>
        /// Create a unique identifier of the component
        /// </SUMMARY>
        string CreateWiXComponentID()
        {
            string unique = Guid.NewGuid().ToString("B");
            unique = unique.Replace("-", "_");
            unique = unique.Replace("{", string.Empty);
            unique = unique.Replace("}", string.Empty);
            // Same shape as CreateWiXFileID but with the prefix "comp_", for example
            // "comp_1A2B3C4D_0000_1111_2222_333344445555".
            return "comp_" + unique.ToUpper();
        }
        /// <SUMMARY>
        /// Save the solution
        /// </SUMMARY>
        private void SaveSolution()
        {
            // Commands.Item throws when the command name is not found, so a failed lookup leaves
            // cmd null and the save is silently skipped.
            Command cmd = null;
            try
            {
                cmd = this.project.DTE.Commands.Item("File.SaveAll", -1);
            }
            catch
            {
            }
            // Executes File.SaveAll only when the command exists and is currently enabled;
            // otherwise nothing is saved and no error is raised.
            if ((cmd != null) && cmd.IsAvailable)
            {
                this.project.DTE.ExecuteCommand("File.SaveAll", "");
            }
        }

        /// <summary>
        /// Decides the privilege level from the loader manifest under the project's Loader folder.
        /// It returns false only when the first loaderSettings element has a privileges attribute
        /// equal to "user", ignoring case. Errors from loading the manifest are not caught here and
        /// reach the caller.
        /// </summary>
        private bool IsAdmin()
        {
            string projectPath = Path.GetDirectoryName(this.project.FullName);
            string loaderManifest = Path.Combine(projectPath, @"Loader\adxloader.dll.manifest");
            XmlDocument xDocument = new XmlDocument();
            xDocument.Load(loaderManifest);
            XmlNodeList nodeList = xDocument.GetElementsByTagName("loaderSettings");
            if ((nodeList != null) && (nodeList.Count > 0))
            {
                XmlNode loaderSettingsNode = nodeList[0];
                XmlAttribute privilegesAttr = loaderSettingsNode.Attributes["privileges"];
                if (privilegesAttr != null)
                {
                    // Any value other than "user", such as "admin" or an empty string, counts as
                    // administrator.
                    return privilegesAttr.Value.ToLowerInvariant() != "user";
                }
            }
            // A manifest without a loaderSettings element, or without the privileges attribute, is
            // treated as administrator.
            return true;
        }

        /// <summary>
        /// Collects DLL file names from the project XML. When Reference elements exist, it reads
        /// Reference and then ComReference Include values. Otherwise it reads AssemblyReference
        /// RelativePath values. Duplicates are kept, and an empty list comes back when no element
        /// of any kind matches.
        /// </summary>
        private ArrayList GetReferenceList()
        {
            string realValue;
            ArrayList lst = new ArrayList();
            XmlNodeList reflst = this.projectContent.GetElementsByTagName("Reference");
            string embedded;
            XmlAttribute reference;
            XmlElement reference_embed;

            if ((reflst != null) && (reflst.Count > 0))
            {
                reference = null;
                reference_embed = null;

                // Reference elements without an EmbedInteropTypes child, or with an empty one,
                // keep embedded at "false" and so are listed.
                for (int p = 0; p < reflst.Count; p++)
                {
                    embedded = "false";
                    if (reflst[p].HasChildNodes)
                    {
                        reference_embed = reflst[p]["EmbedInteropTypes"];
                        if (reference_embed != null)
                        {
                            if (reference_embed.HasChildNodes)
                                embedded = reference_embed.FirstChild.Value;
                        }
                    }

                    // Entries whose EmbedInteropTypes text does not match "false" under
                    // Utilities.CompareOBDELIXStrings are skipped entirely.
                    if (Utilities.CompareOBDELIXStrings(embedded, "false"))
                    {
                        reference = reflst[p].Attributes["Include"];
                        if (reference != null)
                        {
                            // This ".dll" test ignores case, so "..\lib\Foo.DLL" is reduced to
                            // "Foo.DLL" by GetFileName; the inner EndsWith checks below are
                            // case-sensitive.
                            if (reference.Value.ToLowerInvariant().EndsWith(".dll"))
                            {
                                lst.Add(Path.GetFileName(reference.Value));
                            }
                            else
                            {
                                if (Utilities.IndexOfOBDELIXString(reference.Value, ",") != -1)
                                {
                                    realValue = reference.Value.Split(new char[] { ',' }).GetValue(0).ToString();
                                    if (realValue.EndsWith(".dll"))
                                        lst.Add(realValue);
                                    else
                                        lst.Add(realValue + ".dll");
                                }
                                else
                                {
                                    // A bare name such as "Foo" gets ".dll" appended, giving
                                    // "Foo.dll". Any folder part is kept as written here, because
                                    // GetFileName is used only in the branch above.
                                    if (reference.Value.EndsWith(".dll"))
                                        lst.Add(reference.Value);
                                    else
                                        lst.Add(reference.Value + ".dll");
                                }
                            }
                        }
                    }
                }

                // ComReference elements are read only inside this branch, so a project with COM
                // references but no Reference elements never reaches them.
                reflst = this.projectContent.GetElementsByTagName("ComReference");
                if ((reflst != null) && (reflst.Count > 0))
                {
                    for (int p = 0; p < reflst.Count; p++)
                    {
                        embedded = "false";
                        if (reflst[p].HasChildNodes)
                        {
                            reference_embed = reflst[p]["EmbedInteropTypes"];
                            if (reference_embed != null)
                            {
                                if (reference_embed.HasChildNodes)
                                    embedded = reference_embed.FirstChild.Value;
                            }
                        }

                        if (Utilities.CompareOBDELIXStrings(embedded, "false"))
                        {
                            reference = reflst[p].Attributes["Include"];
                            if (reference != null)
                            {
                                // Lower-cases with the installed UI culture rather than the
                                // invariant culture used for Reference elements; the rest of the
                                // name handling matches the loop above.
                                if (reference.Value.ToLower(System.Globalization.CultureInfo.InstalledUICulture).EndsWith(".dll"))
                                {
                                    lst.Add(Path.GetFileName(reference.Value));
                                }
                                else
                                {
                                    if (Utilities.IndexOfOBDELIXString(reference.Value, ",") != -1)
                                    {
                                        realValue = reference.Value.Split(new char[] { ',' }).GetValue(0).ToString();
                                        if (realValue.EndsWith(".dll"))
                                            lst.Add(realValue);
                                        else
                                            lst.Add(realValue + ".dll");
                                    }
                                    else
                                    {
                                        if (reference.Value.EndsWith(".dll"))
                                            lst.Add(reference.Value);
                                        else
                                            lst.Add(reference.Value + ".dll");
                                    }
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // Fallback when no Reference element exists. EmbedInteropTypes is not checked
                // here, and only RelativePath values are read.
                reflst = this.projectContent.GetElementsByTagName("AssemblyReference");
                if ((reflst != null) && (reflst.Count > 0))
                {
                    reference = null;
                    for (int p = 0; p < reflst.Count; p++)
                    {
                        reference = reflst[p].Attributes["RelativePath"];
                        if (reference != null)
                        {
                            if (Utilities.IndexOfOBDELIXString(reference.Value, ",") != -1)
                            {
                                // A value containing a comma keeps only the part before the first
                                // comma, and ".dll" is added when that part lacks it.
                                realValue = reference.Value.Split(new char[] { ',' }).GetValue(0).ToString();
                                if (realValue.EndsWith(".dll"))
                                    lst.Add(realValue);
                                else
                                    lst.Add(realValue + ".dll");
                            }
                            else
                            {
                                // Without a comma, only the file name part is taken and no ".dll"
                                // is appended, so "lib\Foo.exe" stays "Foo.exe".
                                lst.Add(Path.GetFileName(reference.Value));
                            }
                        }
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns the first TargetFrameworkVersion element's text, such as "v4.0", when that
        /// element exists and has content. Otherwise it falls back to the VisualStudioProject
        /// attribute, and "v2.0" is the default for every unmatched case.
        /// </summary>
        private string GetTargetFramework()
        {
            XmlNodeList ndl = this.projectContent.GetElementsByTagName("TargetFrameworkVersion");
            if ((ndl != null) && (ndl.Count > 0))
            {
                XmlNode el = ndl[0];

                if (el.HasChildNodes)
                {
                    // Returns the first child's value exactly as written; an element that exists
                    // but is empty falls through to "v2.0" without trying the attribute path.
                    return el.FirstChild.Value;
                }
            }
            else
            {
                ndl = this.projectContent.GetElementsByTagName("VisualStudioProject");
                if ((ndl != null) && (ndl.Count > 0))
                {
                    XmlNode el = ndl[0];
                    XmlAttribute attr = el.Attributes["TargetFrameworkVersion"];
                    if (attr != null)
                    {
                        // Only these two attribute values are mapped; any other value, or a
                        // missing attribute, also ends at "v2.0".
                        if (attr.Value.Equals("196613"))
                            return "v3.5";
                        if (attr.Value.Equals("196608"))
                            return "v3.0";
                    }
                }
            }
            return "v2.0";
        }

        /// <summary>
        /// Adds one dependency-file entry to the .vdproj at deplPath. It inserts two Hierarchy
        /// entries linked by a new key, copies a folder key from the existing Folder section, and
        /// puts an assembly block for interopDir\fileName at the start of the File section. The
        /// whole file is then rewritten.
        /// </summary>
        private void AddDependencyFile(string fileName, string interopDir, string deplPath)
        {
            StringBuilder sb = null;
            using (FileStream dplFile = new FileStream(deplPath, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (dplFile != null)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        // The whole file is copied line by line through WriteLine, which
                        // normalises line endings to Environment.NewLine and ends the text with
                        // one trailing newline.
                        using (StreamReader sr = new StreamReader(dplFile, Encoding.Default))
                        {
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            while (sr.Peek() > -1)
                            {
                                sw.WriteLine(sr.ReadLine());
                            }
                            sb = sw.GetStringBuilder();
                        }
                    }
                }
            }
            // An empty file produces no edit and no write.
            if (sb.Length > 0)
            {
                string fileContent = sb.ToString();
                // The "N" format gives 32 upper-case hex digits with no braces or hyphens. Written
                // as "_" plus that value, it is the key shared by both Hierarchy entries and the
                // new block.
                string depUnique = Guid.NewGuid().ToString("N").ToUpper();
                StringBuilder addContent = new StringBuilder();

                StringBuilder newEntry = new StringBuilder();
                // Two entries are built: the first has the new key as MsmKey, the second has it as
                // OwnerKey, and each leaves its other two fields "_UNDEFINED".
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                int pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Hierarchy\"");
                int start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                // Inserting one character past the first "{" after "Hierarchy" makes the new
                // entries the first children of that section.
                sb.Insert(start + 1, newEntry.ToString());
                // fileContent is refreshed from sb so that positions found by the searches below
                // match sb for the second Insert; searching the old text would place the block too
                // early by the length of the Hierarchy insert.
                fileContent = sb.ToString();
                string depUniqueFileName = Path.Combine(interopDir, fileName);
                string depUniqueFileNameOnly = Path.GetFileNameWithoutExtension(fileName);
                string fldID = "{3C67513D-01DD-4637-8A68-80971EB9504F}";
                // Folder
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Folder\"");
                // Searches for fldID only from the first "Folder" occurrence onward, not from the
                // start of the file.
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, fldID);
                start = start + fldID.Length + 1;
                // Skips the one character after fldID and takes 33 characters, the length of an
                // underscore plus a 32-digit key in the form this method writes, and reuses that
                // text as the new block's Folder value.
                string valFolder = fileContent.Substring(start, depUnique.Length + 1);
                // Dependency File
                addContent.Append("\r\n\t    \"{9F6F8455-1EF1-4B85-886A-4223BCC8E7F7}:_" + depUnique + "\"");
                addContent.Append("\r\n\t    {");
                addContent.Append("\r\n\t    \"AssemblyRegister\" = \"3:1\"");
                addContent.Append("\r\n\t    \"AssemblyIsInGAC\" = \"11:FALSE\"");
                // The display name is the file name without its extension, so "Foo.Interop.dll" is
                // written as "Foo.Interop".
                addContent.Append("\r\n\t    \"AssemblyAsmDisplayName\" = \"8:" + depUniqueFileNameOnly + "\"");
                addContent.Append("\r\n\t        \"ScatterAssemblies\"");
                addContent.Append("\r\n\t        {");
                addContent.Append("\r\n\t            \"_" + depUnique + "\"");
                addContent.Append("\r\n\t            {");
                addContent.Append("\r\n\t            \"Name\" = \"8:" + fileName + "\"");
                addContent.Append("\r\n\t            \"Attributes\" = \"3:512\"");
                addContent.Append("\r\n\t            }");
                addContent.Append("\r\n\t        }");
                // Backslashes are doubled for the quoted vdproj value, so "C:\dep\Foo.dll" becomes
                // "C:\\dep\\Foo.dll".
                addContent.Append("\r\n\t    \"SourcePath\" = \"8:" + depUniqueFileName.Replace("\\", "\\\\") + "\"");
                addContent.Append("\r\n\t    \"TargetName\" = \"8:\"");
                addContent.Append("\r\n\t    \"Tag\" = \"8:\"");
                addContent.Append("\r\n\t    \"Folder\" = \"8:" + valFolder + "\"");
                addContent.Append("\r\n\t    \"Condition\" = \"8:\"");
                addContent.Append("\r\n\t    \"Transitive\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Vital\" = \"11:TRUE\"");
                addContent.Append("\r\n\t    \"ReadOnly\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Hidden\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"System\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Permanent\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"SharedLegacy\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"PackageAs\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Register\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Exclude\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsDependency\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsolateTo\" = \"8:\"");
                addContent.Append("\r\n\t    }");
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"File\"");
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                // Placed right after the first "{" following "File", so the dependency block
                // becomes the first item of that section.
                sb.Insert(start + 1, addContent.ToString());
                string vdprojText = sb.ToString();
                // just simple save as UTF8
                int vdNumBytes = Encoding.UTF8.GetByteCount(vdprojText);
                // Three extra bytes at the front hold the UTF-8 byte order mark, so the file is
                // always written as UTF-8 whatever encoding it was read with.
                byte[] byts = new byte[vdNumBytes + 3];
                byts[0] = 0xEF;
                byts[1] = 0xBB;
                byts[2] = 0xBF;
                Array.Copy(Encoding.UTF8.GetBytes(vdprojText), 0, byts, 3, vdNumBytes);

                Utilities.SaveDataItem(deplPath, byts);
            }
        }

        /// <summary>
        /// Same read, insert and rewrite steps as AddDependencyFile, but it adds a plain file block
        /// for sourceDir\fileName to the File section. That block's TargetName is set from
        /// targetFileName, and it has no assembly or scatter fields.
        /// </summary>
        private void AddFileToVDPROJ(string fileName, string targetFileName, string sourceDir, string deplPath)
        {
            StringBuilder sb = null;
            using (FileStream dplFile = new FileStream(deplPath, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (dplFile != null)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        using (StreamReader sr = new StreamReader(dplFile, Encoding.Default))
                        {
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            while (sr.Peek() > -1)
                            {
                                sw.WriteLine(sr.ReadLine());
                            }
                            sb = sw.GetStringBuilder();
                        }
                    }
                }
            }
            if (sb.Length > 0)
            {
                string fileContent = sb.ToString();
                string depUnique = Guid.NewGuid().ToString("N").ToUpper();
                StringBuilder addContent = new StringBuilder();

                StringBuilder newEntry = new StringBuilder();
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                int pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Hierarchy\"");
                int start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                sb.Insert(start + 1, newEntry.ToString());
                fileContent = sb.ToString();
                // The source path is written with doubled backslashes below, so "C:\src\a.txt"
                // appears in the file as "C:\\src\\a.txt".
                string depUniqueFileName = Path.Combine(sourceDir, fileName);
                string fldID = "{3C67513D-01DD-4637-8A68-80971EB9504F}";
                // Folder
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Folder\"");
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, fldID);
                start = start + fldID.Length + 1;
                // Folder text is taken the same way as in AddDependencyFile: 33 characters
                // starting one character past the fldID match.
                string valFolder = fileContent.Substring(start, depUnique.Length + 1);
                // File
                addContent.Append("\r\n\t    \"{1FB2D0AE-D3B9-43D4-B9DD-F88EC61E35DE}:_" + depUnique + "\"");
                addContent.Append("\r\n\t    {");
                addContent.Append("\r\n\t    \"SourcePath\" = \"8:" + depUniqueFileName.Replace("\\", "\\\\") + "\"");
                // Only this editor fills TargetName; the other two write it empty.
                addContent.Append("\r\n\t    \"TargetName\" = \"8:" + targetFileName + "\"");
                addContent.Append("\r\n\t    \"Tag\" = \"8:\"");
                addContent.Append("\r\n\t    \"Folder\" = \"8:" + valFolder + "\"");
                addContent.Append("\r\n\t    \"Condition\" = \"8:\"");
                addContent.Append("\r\n\t    \"Transitive\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Vital\" = \"11:TRUE\"");
                addContent.Append("\r\n\t    \"ReadOnly\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Hidden\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"System\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Permanent\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"SharedLegacy\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"PackageAs\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Register\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Exclude\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsDependency\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsolateTo\" = \"8:\"");
                addContent.Append("\r\n\t    }");
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"File\"");
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                // sb still matches fileContent here, so the position from the "File" search is
                // valid for this Insert.
                sb.Insert(start + 1, addContent.ToString());
                string vdprojText = sb.ToString();
                // just simple save as UTF8
                int vdNumBytes = Encoding.UTF8.GetByteCount(vdprojText);
                byte[] byts = new byte[vdNumBytes + 3];
                byts[0] = 0xEF;
                byts[1] = 0xBB;
                byts[2] = 0xBF;
                // The byte order mark comes first, followed by the UTF-8 bytes of the edited text;
                // SaveDataItem then replaces the file at deplPath.
                Array.Copy(Encoding.UTF8.GetBytes(vdprojText), 0, byts, 3, vdNumBytes);

                Utilities.SaveDataItem(deplPath, byts);
            }

        }
        /// <summary>
        /// Same read, insert and rewrite steps as the other vdproj editors, but it adds a
        /// project-output block to the ProjectOutput section. projectGuid and outputGroupName are
        /// written as given, so the caller must pass them in the form the vdproj expects.
        /// </summary>
        private void AddProjectOutput(string projectGuid, string outputGroupName, string sourcePath, string deplPath)
        {
            StringBuilder sb = null;
            using (FileStream dplFile = new FileStream(deplPath, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (dplFile != null)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        using (StreamReader sr = new StreamReader(dplFile, Encoding.Default))
                        {
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            while (sr.Peek() > -1)
                            {
                                sw.WriteLine(sr.ReadLine());
                            }
                            sb = sw.GetStringBuilder();
                        }
                    }
                }
            }
            if (sb.Length > 0)
            {
                string fileContent = sb.ToString();
                // The new key is used by both Hierarchy entries and by the block header, which
                // keeps the two in step.
                string depUnique = Guid.NewGuid().ToString("N").ToUpper();
                StringBuilder addContent = new StringBuilder();

                StringBuilder newEntry = new StringBuilder();
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                newEntry.Append("\r\n\t\"Entry\"");
                newEntry.Append("\r\n\t{");
                newEntry.Append("\r\n\t\"MsmKey\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t\"OwnerKey\" = \"8:_" + depUnique + "\"");
                newEntry.Append("\r\n\t\"MsmSig\" = \"8:_UNDEFINED\"");
                newEntry.Append("\r\n\t}");
                int pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Hierarchy\"");
                int start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                sb.Insert(start + 1, newEntry.ToString());
                fileContent = sb.ToString();
                string fldID = "{3C67513D-01DD-4637-8A68-80971EB9504F}";
                // Folder
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"Folder\"");
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, fldID);
                start = start + fldID.Length + 1;
                // Takes 33 characters one past the fldID match, as in the other editors, to reuse
                // the folder key.
                string valFolder = fileContent.Substring(start, depUnique.Length + 1);
                // Project Output
                addContent.Append("\r\n\t    \"{5259A561-127C-4D43-A0A1-72F10C7B3BF8}:_" + depUnique + "\"");
                addContent.Append("\r\n\t    {");
                // Only the backslashes in sourcePath are doubled; the path is otherwise written
                // unchanged.
                addContent.Append("\r\n\t    \"SourcePath\" = \"8:" + sourcePath.Replace("\\", "\\\\") + "\"");
                addContent.Append("\r\n\t    \"TargetName\" = \"8:\"");
                addContent.Append("\r\n\t    \"Tag\" = \"8:\"");
                addContent.Append("\r\n\t    \"Folder\" = \"8:" + valFolder + "\"");
                addContent.Append("\r\n\t    \"Condition\" = \"8:\"");
                addContent.Append("\r\n\t    \"Transitive\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Vital\" = \"11:TRUE\"");
                addContent.Append("\r\n\t    \"ReadOnly\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Hidden\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"System\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"Permanent\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"SharedLegacy\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"PackageAs\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Register\" = \"3:1\"");
                addContent.Append("\r\n\t    \"Exclude\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsDependency\" = \"11:FALSE\"");
                addContent.Append("\r\n\t    \"IsolateTo\" = \"8:\"");
                addContent.Append("\r\n\t    \"ProjectOutputGroupRegister\" = \"3:1\"");
                addContent.Append("\r\n\t    \"OutputConfiguration\" = \"8:\"");
                addContent.Append("\r\n\t    \"OutputGroupCanonicalName\" = \"8:" + outputGroupName + "\"");
                addContent.Append("\r\n\t    \"OutputProjectGuid\" = \"8:" + projectGuid + "\"");
                addContent.Append("\r\n\t    \"ShowKeyOutput\" = \"11:TRUE\"");
                // An empty ExcludeFilters section is written so the block matches the layout of an
                // output entry with no filters.
                addContent.Append("\r\n\t        \"ExcludeFilters\"");
                addContent.Append("\r\n\t        {");
                addContent.Append("\r\n\t        }");
                addContent.Append("\r\n\t    }");
                // The block goes right after the first "{" following "ProjectOutput", not into the
                // File section that the other two editors use.
                pos = Utilities.IndexOfOBDELIXString(fileContent, "\"ProjectOutput\"");
                start = Utilities.IndexOfOBDELIXString(fileContent, pos, "{");
                sb.Insert(start + 1, addContent.ToString());
                string vdprojText = sb.ToString();
                // just simple save as UTF8
                int vdNumBytes = Encoding.UTF8.GetByteCount(vdprojText);
                byte[] byts = new byte[vdNumBytes + 3];
                byts[0] = 0xEF;
                byts[1] = 0xBB;
                byts[2] = 0xBF;
                Array.Copy(Encoding.UTF8.GetBytes(vdprojText), 0, byts, 3, vdNumBytes);

                Utilities.SaveDataItem(deplPath, byts);
            }
        }

        /// <summary>
        /// Returns true only when the project's Kind matches one of the two listed GUIDs, ignoring
        /// case. A null project, or one whose Kind cannot be read because of an exception, gives
        /// false.
        /// </summary>
        private bool IsMiscellaneousProject(Project vsProject)
        {
            if (vsProject != null)
            {
                try
                {
                    if (vsProject.Kind.Equals("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}", StringComparison.InvariantCultureIgnoreCase) ||
                        vsProject.Kind.Equals("{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Project Model (Miscellaneous Projects)
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        #endregion
    }
}

/*
 * Fills an InstallShield project template with the wizard's values and offers small helpers for
 * paths, languages and solution projects. ProcessISSetupTemplate rewrites the template text in
 * place by chained string replacement: each $Token$ gets a form field, a value passed in by the
 * caller, a newly generated GUID or a path derived from the add-in project. GetRelativeDirectory,
 * GetMSHTMLFileName and the two GetDefault helpers are independent lookups. LoadedProjects yields
 * the solution's loaded project hierarchies through LoadedProjectList, which reaches the solution
 * service through this form's serviceProvider. GetProject and GetProjectUniqueName turn such a
 * hierarchy into its automation project or its unique name.
 */
namespace ObroVik.SetupWizard
{
    using Microsoft;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;

    public partial class SetupWizardForm : Form
    {
        /// <summary>
        /// Each Replace changes every occurrence of its token, so a token repeated in the template
        /// gets one value throughout; a token missing from the template is simply skipped. The
        /// method returns its result only through setupText.
        /// </summary>
        private void ProcessISSetupTemplate(string targetFramework, string obdelixInstallDir, string primaryOutputPath, string patchPath, string projectGuid, string upgradeGuid, string brokerProjectName, string brokerProjectUniqueName, ref string setupText)
        {
            // assemblyVersion is still empty if the add-in assembly has not been read yet, and
            // then the product version becomes empty.
            setupText = setupText.Replace("$ProductVersion$", this.assemblyVersion);
            // The package code comes from GetProjectGuid, while the product and upgrade codes are
            // supplied by the caller.
            string outputProjectGuid = this.GetProjectGuid();
            string company = this.tbCompany.Text.Trim();
            // A blank or whitespace-only company falls back to a fixed name, used for both author
            // and publisher; title, description and product name are inserted exactly as typed.
            if (string.IsNullOrEmpty(company))
            {
                company = "Default Company";
            }
            setupText = setupText.Replace("$Author$", company);
            setupText = setupText.Replace("$Publisher$", company);
            setupText = setupText.Replace("$Title$", this.tbTitle.Text);
            setupText = setupText.Replace("$Description$", this.tbDescription.Text);
            setupText = setupText.Replace("$ProductName$", this.tbProductName.Text);
            setupText = setupText.Replace("$ProductCode$", projectGuid);
            setupText = setupText.Replace("$UpgradeCode$", upgradeGuid);
            setupText = setupText.Replace("$PackageCode$", outputProjectGuid);
            // Each of these tokens gets its own new GUID in braces and upper case, so the values
            // differ on every run.
            setupText = setupText.Replace("$ISUSLock$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            setupText = setupText.Replace("$ISUSSignature$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            setupText = setupText.Replace("$PrimaryOutputName$", this.project.Name);
            setupText = setupText.Replace("$PrimaryOutputNameLower$", this.project.Name.ToLowerInvariant());
            setupText = setupText.Replace("$PrimaryOutputID$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            // Filter names are built from a hyphenated GUID whose hyphens become underscores,
            // wrapped as "_" + 8_4_4_4_12 hex groups + "_FILTER", so the result contains no
            // hyphens or braces.
            setupText = setupText.Replace("$PrimaryOutputFilter$", "_" + Guid.NewGuid().ToString("D").ToUpperInvariant().Replace('-', '_') + "_FILTER");
            setupText = setupText.Replace("$PrimaryOutputUniqueName$", this.project.UniqueName);
            setupText = setupText.Replace("$PrimaryOutputNameUpper$", this.project.Name.ToUpperInvariant());
            // With a broker project, five XML table rows are built. The rows are linked by the
            // component key name + ".Primary_output" and the file key lower-case name +
            // ".primary_outp". Without a broker project, all five tokens are removed instead.
            if (!string.IsNullOrEmpty(brokerProjectName))
            {
                string brokerComponentGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
                string brokerFilter = "_" + Guid.NewGuid().ToString("D").ToUpperInvariant().Replace('-', '_') + "_FILTER";
                string brokerNameLower = brokerProjectName.ToLowerInvariant();
                string tableRow = "<row><td>" + brokerProjectName + ".Primary_output</td><td>" + brokerComponentGuid + "</td><td>INSTALLDIR</td><td>8</td><td/><td>" + brokerNameLower + ".primary_outp</td><td>17</td><td/><td/><td/><td>/LogFile=</td><td>/LogFile=</td><td>/LogFile=</td><td>/LogFile=</td></row>";
                setupText = setupText.Replace("$BrokerAppComponentTable$", tableRow);
                tableRow = "<row><td>OBDELIXFeature</td><td>" + brokerProjectName + ".Primary_output</td></row>";
                setupText = setupText.Replace("$BrokerAppFeatureComponentsTable$", tableRow);
                // &lt; and &gt; escape the angle brackets, so this cell holds <Name>|Built in the
                // XML text.
                tableRow = "<row><td>" + brokerNameLower + ".primary_outp</td><td>" + brokerProjectName + ".Primary_output</td><td>" + brokerProjectName + ".Primary output</td><td>0</td><td/><td/><td/><td>1</td><td>&lt;" + brokerProjectName + "&gt;|Built</td><td>3</td><td/></row>";
                setupText = setupText.Replace("$BrokerAppFileTable$", tableRow);
                tableRow = "<row><td>" + brokerProjectName + ".Primary_output</td><td/><td/><td>" + brokerFilter + "</td><td/><td/><td/><td/></row>";
                setupText = setupText.Replace("$BrokerAppISComponentExtendedTable$", tableRow);
                tableRow = "<row><td>" + brokerProjectName + "</td><td>" + brokerProjectUniqueName + "</td><td/><td>2</td></row>";
                setupText = setupText.Replace("$BrokerAppISPathVariableTable$", tableRow);
            }
            else
            {
                // Every broker token is emptied so no placeholder survives when there is no broker
                // project.
                setupText = setupText.Replace("$BrokerAppComponentTable$", string.Empty);
                setupText = setupText.Replace("$BrokerAppFeatureComponentsTable$", string.Empty);
                setupText = setupText.Replace("$BrokerAppFileTable$", string.Empty);
                setupText = setupText.Replace("$BrokerAppISComponentExtendedTable$", string.Empty);
                setupText = setupText.Replace("$BrokerAppISPathVariableTable$", string.Empty);
            }
            // Both visibility tokens are fixed to "2" whatever the wizard's inputs are.
            setupText = setupText.Replace("$DlgRadioGroupTextVisibility$", "2");
            setupText = setupText.Replace("$RadioButtonGroupVisibility$", "2");
            // admin selects a per-machine install under ProgramFilesFolder for all users;
            // otherwise it is a per-user install under LocalAppDataFolder. The same flag sets
            // privileges and the execution level at the end.
            if (this.admin)
            {
                setupText = setupText.Replace("$TargetAppFolder$", "ProgramFilesFolder");
                setupText = setupText.Replace("$ApplicationUsers$", "AllUsers");
            }
            else
            {
                setupText = setupText.Replace("$TargetAppFolder$", "LocalAppDataFolder");
                setupText = setupText.Replace("$ApplicationUsers$", "OnlyCurrentUser");
            }
            this.GetReferenceList();
            setupText = setupText.Replace("$PathToOBDELIXInstallation$", obdelixInstallDir);
            // Only the folder of the primary output goes here, e.g. C:\Proj\bin\Debug\App.dll
            // gives C:\Proj\bin\Debug; the file name App.dll fills $OutputFileName$ below.
            setupText = setupText.Replace("$PathToPrimaryOutput$", System.IO.Path.GetDirectoryName(primaryOutputPath));
            // All extensibility tokens are emptied unconditionally.
            setupText = setupText.Replace("$PathToExtensibility$", string.Empty);
            setupText = setupText.Replace("$ExtensibilityComponentTable$", string.Empty);
            setupText = setupText.Replace("$ExtensibilityFeatureComponentsTable$", string.Empty);
            setupText = setupText.Replace("$ExtensibilityFileTable$", string.Empty);
            setupText = setupText.Replace("$ExtensibilityISComponentExtendedTable$", string.Empty);
            // The loader folder is taken beside the project file, e.g. C:\Proj\App.csproj gives
            // C:\Proj\Loader.
            string loaderFiles = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.project.FullName), "Loader");
            setupText = setupText.Replace("$PathToLoaderFiles$", loaderFiles);
            // Throws DirectoryNotFoundException if the project has no Loader folder. If no file
            // matches, $OBDELIXLoaderName$ or $OBDELIXLoaderName64$ stays in the text unreplaced.
            string[] files = System.IO.Directory.GetFiles(loaderFiles);
            for (int j = 0; j < files.Length; j++)
            {
                string loaderFileName = System.IO.Path.GetFileName(files[j]);
                // Skip the manifest first, so it never sets a loader name. Test "adxloader64"
                // before "adxloader": a 64-bit loader file name also starts with "adxloader" and
                // would otherwise fill $OBDELIXLoaderName$.
                if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(loaderFileName, "adxloader.dll.manifest"))
                {
                }
                else if (ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(loaderFileName, "adxloader64") == 0)
                {
                    setupText = setupText.Replace("$OBDELIXLoaderName64$", System.IO.Path.GetFileNameWithoutExtension(loaderFileName));
                }
                else if (ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(loaderFileName, "adxloader") == 0)
                {
                    setupText = setupText.Replace("$OBDELIXLoaderName$", System.IO.Path.GetFileNameWithoutExtension(loaderFileName));
                }
            }
            // Loader IDs and filters are generated even when the loop above found no matching
            // loader file.
            setupText = setupText.Replace("$OBDELIXLoaderID$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            setupText = setupText.Replace("$OBDELIXLoader64ID$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            setupText = setupText.Replace("$OBDELIXLoaderFilter$", "_" + Guid.NewGuid().ToString("D").ToUpperInvariant().Replace('-', '_') + "_FILTER");
            setupText = setupText.Replace("$OBDELIXLoader64Filter$", "_" + Guid.NewGuid().ToString("D").ToUpperInvariant().Replace('-', '_') + "_FILTER");
            setupText = setupText.Replace("$AllOtherFilesID$", Guid.NewGuid().ToString("B").ToUpperInvariant());
            setupText = setupText.Replace("$AllOtherFilesFilter$", "_" + Guid.NewGuid().ToString("D").ToUpperInvariant().Replace('-', '_') + "_FILTER");
            setupText = setupText.Replace("$OutputFileName$", System.IO.Path.GetFileName(primaryOutputPath));
            setupText = setupText.Replace("$privileges$", this.admin ? "admin" : "user");
            setupText = setupText.Replace("$RequiredExecutionLevel$", this.admin ? "1040" : "16");
        }

        /// <summary>
        /// Both paths get a trailing backslash, so their split ends in an empty segment. Segments
        /// are compared case-insensitively, and null is returned when even the first segment
        /// differs, as with different drives. Example: C:\A\B to C:\A\C\D splits into [C:,A,B,""]
        /// and [C:,A,C,D,""], with the last common index 1. B adds "..\", the empty segment adds
        /// nothing, then "C\" and "D\" are appended, giving "..\C\D\". Equal paths give an empty
        /// string.
        /// </summary>
        internal static string GetRelativeDirectory(string absDirPath, string relDirTo)
        {
            if (!absDirPath.EndsWith(@"\"))
            {
                absDirPath = absDirPath + @"\";
            }
            if (!relDirTo.EndsWith(@"\"))
            {
                relDirTo = relDirTo + @"\";
            }
            string[] fromParts = absDirPath.Split(new char[] { '\\', '/' });
            string[] toParts = relDirTo.Split(new char[] { '\\', '/' });
            int shorterLength = (fromParts.Length < toParts.Length) ? fromParts.Length : toParts.Length;
            int lastCommonIndex = -1;
            for (int i = 0; i < shorterLength; i++)
            {
                if (!fromParts[i].Equals(toParts[i], StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                lastCommonIndex = i;
            }
            if (lastCommonIndex == -1)
            {
                return null;
            }
            StringBuilder builder = new StringBuilder();
            for (int j = lastCommonIndex + 1; j < fromParts.Length; j++)
            {
                // The empty trailing segment must add no "..\", or every result would climb one
                // level too many.
                if (fromParts[j].Length > 0)
                {
                    builder.Append(@"..\");
                }
            }
            for (int k = lastCommonIndex + 1; k < (toParts.Length - 1); k++)
            {
                builder.Append(toParts[k] + @"\");
            }
            // With the trailing backslash added above, this last segment is empty, so nothing is
            // appended here.
            builder.Append(toParts[toParts.Length - 1]);
            return builder.ToString();
        }

        /// <summary>
        /// Returns the name of the first top-level file matching *.mshtml.* in the order
        /// Directory.GetFiles reports, or a fixed default name when none matches. A missing
        /// searchPath throws rather than falling back.
        /// </summary>
        private string GetMSHTMLFileName(string searchPath)
        {
            string[] files = System.IO.Directory.GetFiles(searchPath, "*.mshtml.*", System.IO.SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
            {
                return System.IO.Path.GetFileName(files[0]);
            }
            return "Microsoft.mshtml.dll";
        }

        /// <summary>
        /// Returns the culture's LCID as text when it is one of the fourteen listed, which are the
        /// non-zero entries of wixLCIDs; otherwise, or for null, it returns "1033". Example: 1031
        /// gives "1031", while 2057 gives "1033".
        /// </summary>
        private string GetDefaultLCID(System.Globalization.CultureInfo info)
        {
            if (info != null)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                list.Add("1028");
                list.Add("1029");
                list.Add("1031");
                list.Add("1033");
                list.Add("1036");
                list.Add("1040");
                list.Add("1041");
                list.Add("1042");
                list.Add("1045");
                list.Add("1046");
                list.Add("1049");
                list.Add("1055");
                list.Add("2052");
                list.Add("3082");
                if (list.Contains(info.LCID.ToString()))
                {
                    return info.LCID.ToString();
                }
            }
            return "1033";
        }

        /// <summary>
        /// Uses the same list as GetDefaultLCID, so for the same culture the code page always
        /// belongs to the LCID that method returns. Example: an unlisted culture yields the ANSI
        /// code page of culture 1033, matching the "1033" fallback there.
        /// </summary>
        private string GetDefaultANSICodePage(System.Globalization.CultureInfo info)
        {
            if (info != null)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                list.Add("1028");
                list.Add("1029");
                list.Add("1031");
                list.Add("1033");
                list.Add("1036");
                list.Add("1040");
                list.Add("1041");
                list.Add("1042");
                list.Add("1045");
                list.Add("1046");
                list.Add("1049");
                list.Add("1055");
                list.Add("2052");
                list.Add("3082");
                if (list.Contains(info.LCID.ToString()))
                {
                    return info.TextInfo.ANSICodePage.ToString();
                }
            }
            return System.Globalization.CultureInfo.GetCultureInfo(1033).TextInfo.ANSICodePage.ToString();
        }

        /// <summary>
        /// Each read creates a new, lazy list. The solution is queried only when enumeration
        /// starts, so every foreach sees the projects loaded at that moment. The -2 is ignored by
        /// the constructor, and owner must be set so the enumerator can reach serviceProvider.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IVsHierarchy> LoadedProjects
        {
            get
            {
                return new LoadedProjectList(-2) { owner = this };
            }
        }

        /// <summary>
        /// Asks the hierarchy's root item for its automation object. With throwOnError false, a
        /// failing HRESULT is ignored, and the result is null whenever the object is not an
        /// EnvDTE.Project.
        /// </summary>
        private EnvDTE.Project GetProject(IVsHierarchy hierarchy, bool throwOnError)
        {
            object pvar;
            if (throwOnError)
            {
                ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out pvar));
            }
            else
            {
                hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out pvar);
            }
            return (pvar as EnvDTE.Project);
        }

        /// <summary>
        /// With throwOnError false, the solution's failure code is ignored and the out value is
        /// returned as the call left it.
        /// </summary>
        private string GetProjectUniqueName(IVsHierarchy hierarchy, bool throwOnError)
        {
            string pbstrUniqueName = string.Empty;
            IVsSolution service = this.serviceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (throwOnError)
            {
                ErrorHandler.ThrowOnFailure(service.GetUniqueNameOfProject(hierarchy, out pbstrUniqueName));
            }
            else
            {
                service.GetUniqueNameOfProject(hierarchy, out pbstrUniqueName);
            }
            return pbstrUniqueName;
        }
    }
}

/*
 * Keeps a Visual Studio deployment project's dependency files in step with the host project's
 * references, drives the setup wizard's culture and output-name controls, and finds projects whose
 * app.config holds a BROKER_GUID setting. RefreshDependencies collects the dependency names
 * already in the deployment project and works out which product and interop DLLs the host project
 * references. When some are missing, it unloads the deployment project, adds the files through
 * AddDependencyFile and reloads the project from setupFile. PostponeSetupRefresh defers that
 * refresh when a build of the deployment project starts: it cancels the build and polls with a
 * timer until the solution build is done. The culture handlers recompute filePostfix and
 * pathPostfix and pass the old values to UpdateOutputs, which swaps the old suffix for the new one
 * in the file-name and output-folder boxes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using EnvDTE;
using DeployPluginsLib80;
using System.IO;
using System.Security.Principal;
using System.Collections.Generic;
using ObroVik.Projects.Common;
using System.Security;
using Microsoft.VisualStudio.Shell.Interop;
using System.Xml;

namespace ObroVik.SetupWizard
{
    public partial class SetupWizardForm : System.Windows.Forms.Form
    {
		#region Refresh dependecies
        /// <summary>
        /// Syncs the deployment project with the host project's references in four passes: install
        /// folder, existing dependencies, candidate dependencies, then removal of candidates
        /// already present. The project is reloaded only when at least one candidate remains.
        /// </summary>
        private void RefreshDependencies(Project deploymentPrj, string setupFile)
        {
            VsdFolder appFolder = null;
            VsdFolder depFolder = null;
            IVsdDeployable deployable = deploymentPrj.Object as IVsdDeployable;
            // Only the first folder that implements IVsdTargetFolder is used, and the loop stops
            // there. When admin is false, its default location becomes a per-user path under
            // LocalAppDataFolder.
            IVsdFolderPlugIn folders = deployable.PlugIns.Item("Folder") as IVsdFolderPlugIn;
            if (folders != null)
            {
                foreach (object folder in folders.Items)
                {
                    appFolder = folder as VsdFolder;
                    if (appFolder is IVsdTargetFolder)
                    {
                        depFolder = appFolder;
                        if (!admin)
                        {
                            ((IVsdTargetFolder)appFolder).DefaultLocation = @"[LocalAppDataFolder][Manufacturer]\[ProductName]";
                        }
                        break;
                    }
                }
            }

            #region Get all existing dependecies

            // Holds bare file names of assemblies already flagged as dependencies, so later
            // matching ignores the folder they came from.
            ArrayList existing_deps = new ArrayList();
            IVsdFilePlugIn files = deployable.PlugIns.Item("File") as IVsdFilePlugIn;
            if (files != null)
            {
                foreach (object file in files.Items)
                {
                    if (file is VsdAssembly)
                    {
                        VsdAssembly va = file as VsdAssembly;
                        if (va.IsDependency)
                        {
                            existing_deps.Add(Path.GetFileName(va.SourcePath));
                        }
                    }
                    else if (file is VsdFile)
                    {
                        // Plain files flagged as dependencies are not collected; they are excluded
                        // from the build and set not to register.
                        VsdFile vf = file as VsdFile;
                        if (vf.IsDependency)
                        {
                            // hot fix
                            vf.Exclude = true;
                            vf.Register = vsdRegisterFile.vsdrfDoNotRegister;
                        }
                    }
                }
            }

            #endregion


            #region Get all probable, existing and excessive dependecies

            ArrayList actual_obdelix_deps = new ArrayList();
            ArrayList actual_vsta_deps = new ArrayList();

			// The first loop treats each entry as a path and reduces it to its file name; the
			// second loop compares each entry as stored against a DLL's bare name.
			ArrayList obdelix_refs = GetReferenceList();

			// Interop DLLs are looked for in OfficePIAs beside the project file, with Interops as
			// the fallback. If neither exists, manifestList stays null and no interop candidates
			// are produced.
			string manifestFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "OfficePIAs");
			if (!Directory.Exists(manifestFolder))
				manifestFolder = Path.Combine(Path.GetDirectoryName(project.FullName), "Interops");

			for (int i = 0; i < obdelix_refs.Count; i++)
			{
				// A reference becomes a candidate only when the prefix is found at position 0. For
				// example, "ObroVik.Core.dll" qualifies, while "MyObroVik.dll" finds the prefix at
				// 2 and is skipped.
				if (Utilities.IndexOfOBDELIXString(Path.GetFileName((string)obdelix_refs[i]), "ObroVik.") == 0 ||
					 Utilities.IndexOfOBDELIXString(Path.GetFileName((string)obdelix_refs[i]), "extensibility.") == 0)
				{
					actual_obdelix_deps.Add(Path.GetFileName((string)obdelix_refs[i]));
				}
			}
			ArrayList manifestList = null;
			if (Directory.Exists(manifestFolder))
				manifestList = new ArrayList(Directory.GetFiles(manifestFolder, "*.dll"));

			if (manifestList != null)
			{
				// A DLL in the interop folder is a candidate only if its bare name matches some
				// reference entry through CompareOBDELIXStrings.
				for (int i = 0; i < manifestList.Count; i++)
				{
					bool referenced = false;
					string dllName = Path.GetFileName((string)manifestList[i]);
					for (int j = 0; j < obdelix_refs.Count; j++)
					{
						if (Utilities.CompareOBDELIXStrings(dllName, (string)obdelix_refs[j]))
						{
							referenced = true;
							break;
						}
					}
					if (referenced)
						actual_vsta_deps.Add(dllName);
				}
			}

			#endregion

            #region Remove existing ones from the "probable" array

            // Each existing dependency removes at most one matching candidate, and the break stops
            // the scan right after RemoveAt, so the shifted indices are never read. For example,
            // existing ["ObroVik.Core.dll"] and candidates ["ObroVik.Core.dll", "ObroVik.UI.dll"]
            // leave ["ObroVik.UI.dll"]. If a candidate name appears twice, only one copy is
            // removed per existing match.
            if (actual_obdelix_deps.Count > 0)
            {
                for (int i = 0; i < existing_deps.Count; i++)
                {
                    for (int j = 0; j < actual_obdelix_deps.Count; j++)
                    {
                        if (Utilities.CompareOBDELIXStrings((string)existing_deps[i], (string)actual_obdelix_deps[j]))
                        {
                            actual_obdelix_deps.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            if (actual_vsta_deps.Count > 0)
            {
                for (int i = 0; i < existing_deps.Count; i++)
                {
                    for (int j = 0; j < actual_vsta_deps.Count; j++)
                    {
                        if (Utilities.CompareOBDELIXStrings((string)existing_deps[i], (string)actual_vsta_deps[j]))
                        {
                            actual_vsta_deps.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            #endregion

            #region Sync the deployment project and add or remove dependencies

            // The solution is saved before the deployment project is removed, so pending edits
            // reach disk. AddDependencyFile then runs with setupFile while the project is out of
            // the solution. Product DLLs come from the product bin directory; interop DLLs come
            // from manifestFolder.
            if (actual_vsta_deps.Count > 0 || actual_obdelix_deps.Count > 0)
            {
                try
                {
					SaveSolution();
                    project.DTE.Solution.Remove(deploymentPrj);

                    for (int i = 0; i < actual_obdelix_deps.Count; i++)
                    {
                        AddDependencyFile((string)actual_obdelix_deps[i], 
                            Utilities.GetOBDELIXProductBinDirectory(), setupFile);
                    }
                    for (int i = 0; i < actual_vsta_deps.Count; i++)
                    {
                        AddDependencyFile((string)actual_vsta_deps[i], manifestFolder, setupFile);
                    }
                }
                finally
                {
                    // Runs even if an addition throws, so the deployment project is loaded back
                    // into the solution from setupFile in every case.
                    deploymentPrj = project.DTE.Solution.AddFromFile(setupFile, false);
                    deployable = deploymentPrj.Object as IVsdDeployable;
                }
            }

			#endregion

			// Runs whether or not files were added, so the DefaultLocation change and the Exclude
			// flags set above are saved too.
			SaveSolution();
		}
        #endregion

        #region Software object event handlers
        /// <summary>
        /// When a previous suffix exists, it is replaced only if the box text still ends with it;
        /// if the user changed the ending, the text is left as is. For example, "Setup(L)(V)" with
        /// previous "(L)(V)" and new "(V)" becomes "Setup(V)". With no previous suffix, the new one
        /// is appended.
        /// </summary>
        private void UpdateOutputs(string previousFilePostfix, string previousPathPostfix)
        {
            if (!String.IsNullOrEmpty(previousFilePostfix))
            {
                string s = tbFileName.Text.Trim();
                if (s.EndsWith(previousFilePostfix))
                {
                    s = s.Remove(s.Length - previousFilePostfix.Length, previousFilePostfix.Length);
                    tbFileName.Text = s + filePostfix;
                }
            }
            else
            {
                tbFileName.Text = tbFileName.Text.Trim() + filePostfix;
            }
            if (!String.IsNullOrEmpty(previousPathPostfix))
            {
                string s = tbOutputDir.Text.Trim();
                if (s.EndsWith(previousPathPostfix))
                {
                    s = s.Remove(s.Length - previousPathPostfix.Length, previousPathPostfix.Length);
                    tbOutputDir.Text = s + pathPostfix;
                }
            }
            else
            {
                // The first path suffix is joined with Path.Combine, so a separator is inserted.
                // For example, "C:\Out" plus "V" gives "C:\Out\V". A later replacement of "V" by
                // "L\V" keeps that separator and gives "C:\Out\L\V".
                tbOutputDir.Text = Path.Combine(tbOutputDir.Text.Trim(), pathPostfix );
            }
        }

        private partial class PostponeSetupRefresh : IDisposable
        {
            /// <summary>
            /// Holds the object most recently created by Run, which keeps it reachable while its
            /// timer and build handler wait. Each Run call overwrites the previous reference.
            /// </summary>
            private static PostponeSetupRefresh instance = null;
            private bool disposed = false;

            /// <summary>
            /// Enabled once the deployment project's build is canceled; each tick checks whether
            /// the solution build has finished.
            /// </summary>
            private System.Windows.Forms.Timer timer;

            private Project deplProject;
            private string setupFile;
            private SetupWizardForm owner;
            private bool waitForCancel;
            private BuildEvents events;

            /// <summary>
            /// Reacts only when the project beginning to build is the deployment project, matched
            /// by unique name. The whole build is canceled and polling starts. Errors are shown
            /// against the owner form instead of being thrown back into the DTE event.
            /// </summary>
            void events_OnBuildProjConfigBegin(string Project, string ProjectConfig, string Platform, string SolutionConfig)
            {
                if (Utilities.CompareOBDELIXStrings(Project, deplProject.UniqueName))
                {
                    try
                    {
                        owner.project.DTE.ExecuteCommand("Build.Cancel", "");
                        timer.Enabled = true;
                    }
                    catch (Exception x)
                    {
                        OBDELIXExceptionManager.ShowError(owner, x);
                    }
                }
            }

            void timer_Tick(object sender, EventArgs e)
            {
                // The timer is disabled before the refresh, so a later tick cannot start a second
                // refresh while this one runs. Dispose in finally releases the object whether the
                // refresh succeeds or fails.
                if (owner.project.DTE.Solution.SolutionBuild.BuildState == vsBuildState.vsBuildStateDone)
                {
                    timer.Enabled = false;
                    try
                    {
                        owner.RefreshDependencies(deplProject, setupFile);
                    }
                    catch (Exception x)
                    {
                        OBDELIXExceptionManager.ShowError(owner, x);
                    }
                    finally
                    {
                        Dispose();
                    }
                }
            }

            /// <summary>
            /// Creates the deferral object and records it in the static instance field.
            /// </summary>
            public static PostponeSetupRefresh Run(SetupWizardForm owner, Project deplProject, string setupFile)
            {
                instance = new PostponeSetupRefresh(owner, deplProject, setupFile);
                return instance;
            }
        }

        /// <summary>
        /// Combo index 0 is "Default" and the language list has no such entry, so combo index k
        /// corresponds to list index k - 1. With WiX and a specific culture selected, that culture
        /// is forced on in the list. In single-language mode, every other checked entry is cleared
        /// first. multiLanguage is read before these changes.
        /// </summary>
        private void cmbCultures_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool multiLanguage = IsMultiLanguage;
            if (cmbCultures.SelectedIndex > 0 && WiX.Checked)
            {
                if (!multiLanguage)
                {
                    foreach (int index in chkLangList.CheckedIndices)
                        chkLangList.SetItemChecked(index, false);
                }
				chkLangList.SetItemChecked(cmbCultures.SelectedIndex - 1, true);
            }

            string previousFilePostfix = filePostfix;
            string previousPathPostfix = pathPostfix;
            string filePostfixValue = string.Empty;
            string pathPostfixValue = string.Empty;
            if (multiLanguage)
            {
                filePostfixValue = "(" + assemblyVersion + ")";
            }
            else
            {
                // Default gives "(V)", because the null branch adds nothing. A specific culture
                // with LCID L gives "(L)(V)", where V is assemblyVersion.
                filePostfixValue = "(" + ((cmbCultures.SelectedIndex != 0) ? GetLCIDByEnglishName((string)cmbCultures.SelectedItem).ToString() + ")(" : null) + assemblyVersion + ")";
            }
            if (multiLanguage)
            {
                pathPostfixValue = assemblyVersion;
            }
            else
            {
                // Default gives "V"; a specific culture gives the subfolder path "L\V".
                pathPostfixValue = (cmbCultures.SelectedIndex == 0 ? assemblyVersion : GetLCIDByEnglishName((string)cmbCultures.SelectedItem).ToString() + @"\" + assemblyVersion);
            }
            filePostfix = filePostfixValue;
            pathPostfix = pathPostfixValue;
            UpdateOutputs(previousFilePostfix, previousPathPostfix);
        }

        /// <summary>
        /// If lockPopulateCultures is false, the culture lists are rebuilt for the MSI layout and
        /// reset to Default. If it is true, the current items and selection are kept. The combo
        /// stays editable.
        /// </summary>
        private void MSI_Click(object sender, EventArgs e)
        {
            if (!lockPopulateCultures)
            {
                PopulateCultures();
                if (cmbCultures.Items.Count > 0) cmbCultures.SelectedIndex = 0;
            }
            cmbCultures.Enabled = true;
            setupType = OBDELIXSetupType.MSI;
        }

        /// <summary>
        /// Selects the fourth combo entry, counting Default as the first, and disables the combo so
        /// the user cannot change it.
        /// </summary>
        private void InstallShield_Click(object sender, EventArgs e)
        {
            if (!lockPopulateCultures)
            {
                PopulateCultures();
                if (cmbCultures.Items.Count > 0) cmbCultures.SelectedIndex = 3;
            }
            cmbCultures.Enabled = false;
            setupType = OBDELIXSetupType.InstallShield;
		}

        private void InstallShieldLE_Click(object sender, EventArgs e)
        {
            if (!lockPopulateCultures)
            {
                PopulateCultures();
                if (cmbCultures.Items.Count > 0) cmbCultures.SelectedIndex = 3;
            }
            cmbCultures.Enabled = false;
            setupType = OBDELIXSetupType.InstallShieldLE;
        }

		private void WiX_Click(object sender, EventArgs e)
		{
			if (!lockPopulateCultures)
			{
				PopulateCultures();
				if (cmbCultures.Items.Count > 0) cmbCultures.SelectedIndex = 0;
			}
			cmbCultures.Enabled = true;
			setupType = OBDELIXSetupType.WiX;
		}

		/// <summary>
		/// Any product-name edit reruns CheckState.
		/// </summary>
		private void tbProductName_TextChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        /// <summary>
        /// Both loops start at element 1 of the locale arrays, with "Default" taking element 0's
        /// place. This keeps combo index i matched to array index i. Only WiX fills chkLangList, so
        /// list index k maps to supportedWiXLocals[k + 1]; for other setup types the list stays
        /// empty.
        /// </summary>
        private void PopulateCultures()
        {
            cmbCultures.Items.Clear();
            chkLangList.Items.Clear();
            if (WiX.Checked)
            {
                cmbCultures.Items.Add("Default");
				for (int i = 1; i < supportedWiXLocals.Length; i++)
				{
					cmbCultures.Items.Add(supportedWiXLocals[i].EnglishName);
					chkLangList.Items.Add(supportedWiXLocals[i].EnglishName);
				}
            }
            else
            {
                cmbCultures.Items.Add("Default");
                for (int i = 1; i < supportedVSLocals.Length; i++) cmbCultures.Items.Add(supportedVSLocals[i].EnglishName);
            }
        }

        /// <summary>
        /// Maps each checked position back through the +1 offset and returns the LCIDs as decimal
        /// strings, in checked-index order. If nothing is checked, the array is empty.
        /// </summary>
        private string[] GetSelectedCultures()
        {
            string[] result = new string[chkLangList.CheckedIndices.Count];
            for (int i = 0; i < chkLangList.CheckedIndices.Count; i++)
                result[i] = supportedWiXLocals[chkLangList.CheckedIndices[i] + 1].LCID.ToString();
            return result;
        }

        /// <summary>
        /// Only WiX setups can be multi-language. With Default selected, any checked language
        /// counts. With a specific culture selected, that culture is itself checked, so at least
        /// two checked entries are needed. With no selection, the result is false.
        /// </summary>
        private bool IsMultiLanguage
        {
            get
            {
                bool result = false;
                if (WiX.Checked)
                {
                    if (!String.IsNullOrEmpty((string)cmbCultures.SelectedItem))
                    {
                        if ((string)cmbCultures.SelectedItem == "Default")
                        {
                            result = chkLangList.CheckedIndices.Count > 0;
                        }
                        else
                        {
                            result = chkLangList.CheckedIndices.Count > 1;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Shows a message box that lists why each setup type option may be disabled.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string sMessage = "The possible reasons are:\r\n";
			sMessage += "  · Visual Studio Installer – this option is disabled in Visual Studio 2012 and above.\r\n";
			sMessage += "  · InstallShied – this option is enabled only if an appropriate InstallShield version is registered with the current\r\n";
			sMessage += "    version of Visual Studio; the option is disabled if the Limited Edition or Express Edition of InstallShied are installed.\r\n";
			sMessage += "  · WiX – this option is enabled only if WiX 3.5 and above is registered with the current version of Visual Studio.";
			Utilities.MessageBox(this, sMessage, "ObroVik for Internet Explorer and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
		}
        #endregion

        #region Recourses

        /// <summary>
        /// Compares the project kind GUID with a fixed value, ignoring case.
        /// </summary>
        private bool IsSolutionFolder(Project project)
        {
            return project.Kind.Equals("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns "Configuration|Platform", such as "Debug|Win32", or just "Debug" when the active
        /// configuration has no platform name. The result is used to look up C++ configurations by
        /// name.
        /// </summary>
        private static string GetProjectConfigurationName(Project proj)
        {
            if (string.IsNullOrEmpty(proj.ConfigurationManager.ActiveConfiguration.PlatformName)) return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName + "|" + proj.ConfigurationManager.ActiveConfiguration.PlatformName;
        }

        /// <summary>
        /// Returns the first BROKER_GUID value under configuration/appSettings that parses as a
        /// GUID, trimmed. If an earlier entry fails to parse, later BROKER_GUID entries are still
        /// tried. Load and parse errors are swallowed and give the same empty result as "not
        /// found".
        /// </summary>
        private string GetBrokerGUID(string appConfigFilePath)
        {
            XmlTextReader reader = null;
            XmlDocument appConfigXml = new XmlDocument();
            try
            {
                try
                {
                    reader = new XmlTextReader(appConfigFilePath);
                    // With no resolver, external entities and DTDs named in the file are not
                    // fetched.
                    reader.XmlResolver = null;
                    appConfigXml.Load(reader);
                }
                finally
                {
                    // The reader can be closed here because the DOM is fully loaded before the
                    // document is walked.
                    if (reader != null) reader.Close();
                }

                XmlElement cfgElem = appConfigXml.DocumentElement;
                if (cfgElem != null)
                {
                    XmlAttribute attr;
                    // "configuration/appSettings"
                    XmlElement appSettingsElem = cfgElem["appSettings"];
                    if (appSettingsElem != null)
                    {
                        string brokerGuid;
                        Guid g;
                        // "appSettings/add"
                        foreach (XmlNode cfgNode in appSettingsElem.ChildNodes)
                        {
                            if (cfgNode.Name.Equals("add"))
                            {
                                attr = (XmlAttribute)cfgNode.Attributes.GetNamedItem("key");
                                // "add[@key='BROKER_GUID']"
                                if (attr != null && attr.Value.Equals("BROKER_GUID"))
                                {
                                    attr = (XmlAttribute)cfgNode.Attributes.GetNamedItem("value");
                                    // "add[@value]"
                                    if (attr != null && !String.IsNullOrEmpty(attr.Value))
                                    {
                                        brokerGuid = attr.Value.Trim();
                                        if (!string.IsNullOrEmpty(brokerGuid))
                                        {
                                            if (Utilities.TryParseGuid(brokerGuid, out g)) return brokerGuid;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch { }

            return string.Empty;
        }

        /// <summary>
        /// DTE collections are 1-based. The search is depth-first and returns the first app.config,
        /// matched by name ignoring case, whose BROKER_GUID is valid. An app.config without one is
        /// not searched further. Any other item with child items is searched recursively. Each
        /// recursive call resets guid to empty, so a failed branch leaves it empty.
        /// </summary>
        private ProjectItem SearchForBrokerAppConfig(ProjectItems projectItems, out string guid)
        {
            guid = string.Empty;
            ProjectItem item;
            for (int i = 1; i <= projectItems.Count; i++)
            {
                item = projectItems.Item(i);
                // is it app.config file
                if (item.Name.Equals("app.config", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Index 0 gives the item's first file path on disk.
                    string brokerGuid = GetBrokerGUID(item.get_FileNames(0));
                    if (!String.IsNullOrEmpty(brokerGuid))
                    {
                        guid = brokerGuid;
                        return item;
                    }
                }
                // the item only may be a folder
                else if (item.ProjectItems != null)
                {
                    item = SearchForBrokerAppConfig(item.ProjectItems, out guid);
                    if (item != null) return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks solution folders through each item's SubProject and inspects only the three listed
        /// project kinds. A project qualifies when its output type reads 0. For the 8BC9CEB8 kind,
        /// this means a late-bound configuration type of 1. If the property read fails, outputType
        /// stays -1 and the project is skipped.
        /// </summary>
        private void SearchForBrokerProjects(Project project, SortedList projectPathList)
        {
            if (project == null) return;
            if (project.Object != null)
            {
                if (IsSolutionFolder(project))
                {
                    ProjectItem item;
                    for (int i = 1; i <= project.ProjectItems.Count; i++)
                    {
                        item = project.ProjectItems.Item(i);
                        if (item.SubProject != null) SearchForBrokerProjects(item.SubProject, projectPathList);
                    }
                }
                else if (project.Kind.Equals("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", StringComparison.InvariantCultureIgnoreCase) ||
                    project.Kind.Equals("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", StringComparison.InvariantCultureIgnoreCase) ||
                    project.Kind.Equals("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", StringComparison.InvariantCultureIgnoreCase))
                {
                    int outputType = -1;

                    try
                    {
                        if (project.Kind.Equals("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", StringComparison.InvariantCultureIgnoreCase))
                        {
                            object configurations = project.Object.GetType().InvokeMember("Configurations", BindingFlags.GetProperty, null, project.Object, null);
                            // Looks up the active configuration by its "Configuration|Platform"
                            // name.
                            object configuration = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod,
                                null, configurations, new object[] { GetProjectConfigurationName(project) });
                            if ((int)configuration.GetType().InvokeMember("ConfigurationType", BindingFlags.GetProperty, null, configuration, null) == 1)
                                outputType = 0;
                        }
                        else
                        {
                            outputType = (int)project.Properties.Item("OutputType").Value;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (outputType == 0)
                    {
                        if (project.ProjectItems != null)
                        {
                            string guid;
                            ProjectItem item = SearchForBrokerAppConfig(project.ProjectItems, out guid);
                            // Keys are project names; SortedList.Add throws if two qualifying
                            // projects share a name.
                            if (item != null) projectPathList.Add(project.Name, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is cleared before scanning, so the solution is scanned only on the first
        /// drop-down, even if that scan throws. The cursor is restored in finally. Names are added
        /// in the SortedList's sorted key order.
        /// </summary>
        private void cmbBrokerProjects_DropDown(object sender, EventArgs e)
        {
            if (scanBrokerApps)
            {
                scanBrokerApps = false;

                Cursor prevCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    Project project;
                    Solution solution = this.project.DTE.Solution;
                    for (int i = 1; i <= solution.Projects.Count; i++)
                    {
                        project = solution.Projects.Item(i);
                        SearchForBrokerProjects(project, projectPathList);
                    }

                    if (projectPathList.Count > 0)
                    {
                        string s;
                        for (int i = 0; i < projectPathList.Keys.Count; i++)
                        {
                            s = (string)projectPathList.GetKey(i);
                            cmbBrokerProjects.Items.Add(s);
                        }
                    }
                }
                finally
                {
                    this.Cursor = prevCursor;
                }
            }
        }
		#endregion

		/// <summary>
		/// Reads the project file as XML. The text of the first ProjectGuid element is returned if
		/// present; otherwise the ProjectGUID attribute of the first VisualStudioProject element is
		/// used. Load errors are not caught, and the result is empty when neither is present.
		/// </summary>
		private string GetProjectGuid(Project project)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(project.FileName);
			XmlNodeList list = doc.GetElementsByTagName("ProjectGuid");
			if ((list != null) && (list.Count > 0))
			{
				XmlNode node = list[0];
				return node.FirstChild.Value;
			}
			list = doc.GetElementsByTagName("VisualStudioProject");
			if ((list != null) && (list.Count > 0))
			{
				XmlNode node = list[0];
				XmlAttribute att = node.Attributes["ProjectGUID"];
				if (att != null) return att.Value;
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the output file path according to project kind; unlisted kinds return an empty
		/// string. For the first group of kinds, FullPath "C:\P\" with OutputPath "bin\Debug\" and
		/// OutputFileName "A.dll" gives "C:\P\bin\Debug\A.dll". A rooted OutputPath is used as is.
		/// An empty OutputPath puts the file in the project folder.
		/// </summary>
		internal static string GetPrimaryOutput(Project project)
		{
			string primary = string.Empty;

			SolutionBuild sb = project.DTE.Solution.SolutionBuild;

			switch (project.Kind)
			{
				// Visual C# || Visual Basic || Web Site
				case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
				case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
				case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
				{
					Property prop;
					string path = string.Empty;
					string filename = string.Empty;

					for (int i = 1; i <= project.Properties.Count; i++)
					{
						prop = project.Properties.Item(i);
						if (!string.IsNullOrEmpty(prop.Name))
						{
							if (prop.Name.Equals("FullPath", StringComparison.InvariantCultureIgnoreCase))
								path = (string)prop.Value;
							else if (prop.Name.Equals("OutputFileName", StringComparison.InvariantCultureIgnoreCase))
								filename = (string)prop.Value;
						}
					}
                        
					Configuration c;
					c = project.ConfigurationManager.ActiveConfiguration;

					string outputPath = Convert.ToString(c.Properties.Item("OutputPath").Value);

					if (outputPath != string.Empty)
					{
						if (Path.IsPathRooted(outputPath))
						{
							primary = Path.Combine(outputPath, filename);
						}
						else
						{
							// GetFullPath collapses segments such as "..\" in the relative output
							// path.
							primary = Path.GetFullPath(Path.Combine(path, outputPath));
							primary = Path.Combine(primary, filename);
						}
					}
					else
					{
						primary = Path.Combine(path, filename);
					}
				}
				break;

				// C++ project
				case @"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":
				{
					object projectObject = project.Object;
					object configurations = projectObject.GetType().InvokeMember("Configurations",
						BindingFlags.GetProperty, null, projectObject, null);

					int configCount = System.Convert.ToInt32(configurations.GetType().InvokeMember("Count",
						 BindingFlags.GetProperty, null, configurations, null));

					object configuration;
					string configurationName;
					for (int i = 1; i <= configCount; i++)
					{
						configuration = configurations.GetType().InvokeMember("Item",
						BindingFlags.InvokeMethod,
						null, configurations, new object[] { i });

						configurationName = System.Convert.ToString(configuration.GetType().InvokeMember("Name",
							BindingFlags.GetProperty, null, configuration, null));
						// Takes the first configuration whose name contains the active
						// "Configuration|Platform" string, ignoring case. If none matches, primary
						// stays empty.
						if (configurationName.IndexOf(GetProjectConfigurationName(project), StringComparison.InvariantCultureIgnoreCase) >= 0)
						{
							primary = System.Convert.ToString(configuration.GetType().InvokeMember("PrimaryOutput",
								BindingFlags.GetProperty, null, configuration, null));
							break;
						}
					}
				}
				break;

				// Oxygene project
				case @"{656346D9-4656-40DA-A068-22D5425D4639}":
				{
					Property prop;
					string path = string.Empty;
					string filename = string.Empty;

					// the project files are saved so that the output path is read from the actual file
					SaveSolution(project);

					for (int i = 1; i <= project.Properties.Count; i++)
					{
						prop = project.Properties.Item(i);
						if (!string.IsNullOrEmpty(prop.Name))
						{
							if (prop.Name.Equals("FullPath", StringComparison.InvariantCultureIgnoreCase))
								path = (string)prop.Value;
							else if (prop.Name.Equals("AssemblyName", StringComparison.InvariantCultureIgnoreCase))
								filename = (string)prop.Value;
						}
					}

					Configuration c = null;
					try
					{
						c = project.ConfigurationManager.ActiveConfiguration;
					}
					catch { }
					string outputPath = string.Empty;
					// If the active configuration cannot be read, the solution's active
					// configuration name is used to find the output path in the project file.
					if (c == null) outputPath = GetChromeOutputPath(project.FullName, project.DTE.Solution.SolutionBuild.ActiveConfiguration.Name);
					else outputPath = GetChromeOutputPath(project.FullName, c.ConfigurationName);
					if (outputPath != string.Empty)
					{
						if (Path.IsPathRooted(outputPath))
						{
							// The extension is always replaced with ".dll", so AssemblyName "App"
							// or "App.exe" both give "App.dll".
							primary = Path.Combine(outputPath, Path.GetFileNameWithoutExtension(filename) + ".dll");
						}
						else
						{
							primary = Path.GetFullPath(Path.Combine(path, outputPath));
							primary = Path.Combine(primary, Path.GetFileNameWithoutExtension(filename) + ".dll");
						}
					}
					else
					{
						primary = Path.Combine(path, filename);
					}
				}
				break;
			}
			return primary;
		}

		/// <summary>
		/// Runs File.SaveAll only when the command exists and is available. A failed lookup is
		/// ignored, and nothing is saved in that case.
		/// </summary>
		private static void SaveSolution(Project project)
		{
			Command save_all = null;
			try
			{
				// "File.SaveAll"
				save_all = project.DTE.Commands.Item("File.SaveAll", -1);
			}
			catch { }
			if ((save_all != null) && (save_all.IsAvailable))
				project.DTE.ExecuteCommand("File.SaveAll", "");
		}

		/// <summary>
		/// Scans the project file as a stream. Each PropertyGroup start resets the match flag, and
		/// a Condition containing the configuration name after its first character sets it, as in "
		/// '$(Configuration)' == 'Debug' ". The flag is reset only at the next PropertyGroup. The
		/// first non-empty OutputPath read while the flag is set is returned; read errors give an
		/// empty string.
		/// </summary>
		private static string GetChromeOutputPath(string fullPath, string configuration)
		{
			bool foundConfiguration = false;
			XmlTextReader reader = null;
			string result = string.Empty;
			try
			{
				reader = new XmlTextReader(fullPath);
				reader.XmlResolver = null;
				reader.MoveToContent();
				reader.Read();
				while (!reader.EOF)
				{
					reader.Read();
					reader.MoveToContent();
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name.Equals("PropertyGroup", StringComparison.InvariantCultureIgnoreCase))
						{
							foundConfiguration = false;
							if (reader.HasAttributes)
							{
								string attrVal = reader.GetAttribute("Condition");
								// ' '$(Configuration)' == 'Debug''
								if (attrVal != null && attrVal.IndexOf(configuration, StringComparison.InvariantCultureIgnoreCase) > 0)
									foundConfiguration = true;
							}
						}
						else if (foundConfiguration && reader.Name.Equals("OutputPath", StringComparison.InvariantCultureIgnoreCase))
						{
							if (!reader.IsEmptyElement)
								return reader.ReadElementString();
						}
					}
				}
			}
			catch { }
			finally
			{
				if (reader != null) reader.Close();
			}
			return string.Empty;
		}

		/// <summary>
		/// Acts only when a specific culture is selected. Unchecking that culture is blocked by
		/// forcing it back to Checked. CheckedIndices still shows the state before this change, so
		/// lock_lang predicts whether more than one entry will be checked afterwards. For example,
		/// with count 1 a check gives 2 and locks; with count 2 an uncheck gives 1 and does not
		/// lock.
		/// </summary>
		private void chkLangList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			string languageName = (string)chkLangList.Items[e.Index];
			if (cmbCultures.SelectedIndex > 0)
			{
				if (languageName == (string)cmbCultures.SelectedItem)
				{
					e.NewValue = System.Windows.Forms.CheckState.Checked;
				}
				else
				{
					bool lock_lang = false;
					if (chkLangList.CheckedIndices.Count > 1)
					{
						if ((chkLangList.CheckedIndices.Count != 2) || (e.NewValue != System.Windows.Forms.CheckState.Unchecked))
							lock_lang = true;
					}
					else if ((chkLangList.CheckedIndices.Count == 1) &&
						 (e.NewValue == System.Windows.Forms.CheckState.Checked))
					{
						lock_lang = true;
					}
					string previousFilePostfix = filePostfix;
					string previousPathPostfix = pathPostfix;
					string filePostfixValue = string.Empty;
					string pathPostfixValue = string.Empty;
					// A locked (multi-language) result drops the culture from both suffixes.
					// Otherwise the suffixes follow the same rules as the culture combo handler.
					if (lock_lang)
					{
						filePostfixValue = "(" + assemblyVersion + ")";
					}
					else
					{
						filePostfixValue = "(" + ((cmbCultures.SelectedIndex != 0) ? GetLCIDByEnglishName((string)cmbCultures.SelectedItem).ToString() + ")(" : null) + assemblyVersion + ")";
					}
					if (lock_lang)
					{
						pathPostfixValue = assemblyVersion;
					}
					else
					{
						pathPostfixValue = (cmbCultures.SelectedIndex == 0 ? assemblyVersion : GetLCIDByEnglishName((string)cmbCultures.SelectedItem).ToString() + @"\" + assemblyVersion);
					}
					filePostfix = filePostfixValue;
					pathPostfix = pathPostfixValue;
					UpdateOutputs(previousFilePostfix, previousPathPostfix);
				}
			}
		}

        /// <summary>
        /// Exposes the DTE main window's HWnd as an IWin32Window, for use as a dialog owner. The
        /// handle is captured once, when the object is created.
        /// </summary>
        internal class DTEWindow : IWin32Window
        {
            private IntPtr handle = IntPtr.Zero;

            private DTEWindow(DTE dte)
            {
                handle = dte.MainWindow.HWnd;
            }

            public IntPtr Handle
            {
                get { return handle; }
            }

            public static IWin32Window GetHandle(DTE dte)
            {
                return new DTEWindow(dte);
            }
        }
    }
}

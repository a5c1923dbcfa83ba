/*
 * Fills the placeholder tokens of two WiX templates for a setup project, one for the build project
 * file (setupText) and one for the product source (productText), from the form's fields, the
 * target project and registry lookups. The single method works by repeated string Replace calls,
 * and each call swaps every match of a token. Order matters in places: fragments inserted early
 * can carry tokens that a later Replace fills. Both texts come back through ref parameters. In the
 * multi-language case, supportedLangs is also extended and rewritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

using EnvDTE;
using ObroVik.IE.Wizard;
using ObroVik.Projects.Common;

namespace ObroVik.SetupWizard
{
	public partial class SetupWizardForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each branch fills its own set of tokens, so template tokens that no branch handles stay
		/// in the output as written. supportedLangs is appended to rather than reset, so any value
		/// the caller passes in ends up at the front of the language list.
		/// </summary>
		void ProcessWiXSetupTemplate(bool supportProjectGroups, string targetFramework, string obdelixInstallDir,
			string primaryOutputPath, string patchPath, string projectGuid, string upgradeGuid, string setupFile,
			string dependencies, string wixNamespace, string brokerProjectName, string brokerCfgFileName, bool multiLanguage,
			bool dualPurpose, 
			ref string setupText, ref string productText, ref string supportedLangs)
		{
			// A name that already ends in ".wixproj" loses its extension first. For example,
			// "MySetup.wixproj" gives the project name "MySetup" and "MySetup.msi", and plain
			// "MySetup" gives the same two values.
			if (tbFileName.Text.EndsWith(".wixproj"))
			{
				setupText = setupText.Replace("$ProjectName$", Path.GetFileNameWithoutExtension(tbFileName.Text));
				setupText = setupText.Replace("$OutputFileName$", Path.GetFileNameWithoutExtension(tbFileName.Text) + ".msi");
			}
			else
			{
				setupText = setupText.Replace("$ProjectName$", tbFileName.Text);
				setupText = setupText.Replace("$OutputFileName$", tbFileName.Text + ".msi");
			}

			// The installer version is always the fixed value "200", whatever the form holds.
			productText = productText.Replace("$Version$", assemblyVersion);
			productText = productText.Replace("$InstallerVersion$", "200");
			productText = productText.Replace("$WiXNamespace$", wixNamespace);

			string lngID;
			// Index 0 of the culture combo is the default entry, which takes its LCID from the
			// current UI culture. Any other index is looked up by the English name shown in the
			// combo.
			if (this.cmbCultures.SelectedIndex != 0)
			{
				lngID = GetLCIDByEnglishName((string)this.cmbCultures.SelectedItem).ToString();
			}
			else
				lngID = GetDefaultLCID(CultureInfo.CurrentUICulture);
			string shortLangID = this.cmbCultures.SelectedIndex == 0 ? string.Empty : GetShortNameByEnglishName((string)this.cmbCultures.SelectedItem);
			// supportedWiXCodePages is indexed with the combo's own SelectedIndex, so its entries
			// must stay in step with the combo items.
			string codePage = this.cmbCultures.SelectedIndex == 0 ? GetDefaultANSICodePage(CultureInfo.CurrentUICulture) : this.supportedWiXCodePages[this.cmbCultures.SelectedIndex].ToString();

			// For multi-language output the product language becomes the WiX localization
			// reference !(loc.ID), which is resolved from the .wxl files at build time. Otherwise
			// the numeric LCID is written directly.
			if (multiLanguage)
				productText = productText.Replace("$LanguageId$", "!(loc.ID)");
			else
				productText = productText.Replace("$LanguageId$", lngID);
			productText = productText.Replace("$CodePage$", codePage);

			// The default culture entry produces no short name, and then the Culture attribute is
			// left out instead of being written empty.
			if (string.IsNullOrEmpty(shortLangID))
				setupText = setupText.Replace("$Culture$", string.Empty);
			else
				setupText = setupText.Replace("$Culture$", "Culture=\"" + shortLangID + "\"");

			// setup project
			string projGuid = this.GetProjectGuid();
			// The output project's name is used with spaces removed, the same way it is used below
			// for the cabinet name and the TargetDir variable.
			setupText = setupText.Replace("$OutputProjectGuid$", projGuid);
			setupText = setupText.Replace("$OutputProjectName$", project.Name.Replace(" ", string.Empty));

			// When a relative directory from the setup file to the target project can be computed,
			// the reference becomes that directory joined with the project file name. Otherwise
			// the absolute project path is used.
			string relativePath = GetRelativeDirectory(Path.GetDirectoryName(setupFile), Path.GetDirectoryName(this.project.FullName));
			if (!string.IsNullOrEmpty(relativePath))
				setupText = setupText.Replace("$ProjectReference$", Path.Combine(relativePath, Path.GetFileName(this.project.FullName)));
			else
				setupText = setupText.Replace("$ProjectReference$", this.project.FullName);

			// toolsVer also decides, further down, whether the .NET Framework registry key is
			// searched for a bootstrapper.
			string toolsVer = this.GetProjectToolsVersion();
			if (!string.IsNullOrEmpty(toolsVer))
			{
				setupText = setupText.Replace("$ToolsVersion$", "ToolsVersion=\"" + toolsVer + "\"");
				// Both attributes are written only when a tools version exists. Without one, both
				// tokens are cleared.
				setupText = setupText.Replace("$RequiresElevation$", this.admin ? "ApplicationRequiresElevation=\"True\"" : "ApplicationRequiresElevation=\"False\"");
			}
			else
			{
				setupText = setupText.Replace("$ToolsVersion$", string.Empty);
				setupText = setupText.Replace("$RequiresElevation$", string.Empty);
			}

			// setup product
			productText = productText.Replace("$InstallScope$", this.admin ? "perMachine" : "perUser");
			// Every token in this group follows the admin flag: per-machine, elevated, Program
			// Files and HKLM for admin, and per-user, limited, LocalAppData and HKCU otherwise.
			productText = productText.Replace("$InstallPrivileges$", this.admin ? "elevated" : "limited");
			productText = productText.Replace("$Privileges$", this.admin ? "admin" : "user");
			productText = productText.Replace("$ApplicationDir$", this.admin ? "ProgramFilesFolder" : "LocalAppDataFolder");
			productText = productText.Replace("$RootRegistryKey$", this.admin ? "HKLM" : "HKCU");
			// Exactly one of the two KeyPath tokens gets KeyPath="yes", so the key path sits on
			// the user component or the admin component, never both.
			productText = productText.Replace("$UserKeyPath$", this.admin ? string.Empty : "KeyPath=\"yes\"");
			productText = productText.Replace("$AdminKeyPath$", this.admin ? "KeyPath=\"yes\"" : string.Empty);
			productText = productText.Replace("$CabinetName$", project.Name.Replace(" ", string.Empty) + ".cab");

			// setup.wxs
			setupText = setupText.Replace("$OBDELIX_PATH$", obdelixInstallDir);

			// If the Loader folder next to the project has no plain adxloader.dll, the name gets
			// the primary output's base name as a suffix. For example, output "MyAddin.dll" gives
			// "adxloader.MyAddin".
			string loaderName = "adxloader";
			string loader64Name = "adxloader64";
			string projName = Path.GetFileNameWithoutExtension(primaryOutputPath);
			string loadersDir = Path.Combine(Path.GetDirectoryName(this.project.FullName), "Loader");
			if (!File.Exists(Path.Combine(loadersDir, loaderName + ".dll")))
				loaderName = "adxloader." + projName;
			if (!File.Exists(Path.Combine(loadersDir, loader64Name + ".dll")))
				loader64Name = "adxloader64." + projName;
			productText = productText.Replace("$LoaderName$", loaderName);
			productText = productText.Replace("$Loader64Name$", loader64Name);
			// The ID forms swap dots for underscores, so "adxloader.MyAddin" becomes
			// "adxloader_MyAddin".
			productText = productText.Replace("$LoaderNameID$", loaderName.Replace(".", "_"));
			productText = productText.Replace("$Loader64NameID$", loader64Name.Replace(".", "_"));
			// Each ID token gets its own CreateWiXFileID call, so no two tokens share one call's
			// result.
			productText = productText.Replace("$LoaderFileID$", this.CreateWiXFileID());
			productText = productText.Replace("$Loader64FileID$", this.CreateWiXFileID());
			productText = productText.Replace("$LoaderManifestFileID$", this.CreateWiXFileID());
			productText = productText.Replace("$InstallActionID$", this.CreateWiXFileID());
			productText = productText.Replace("$RollbackActionID$", this.CreateWiXFileID());
			productText = productText.Replace("$UninstallActionID$", this.CreateWiXFileID());
			// A dual-purpose package gets a second set of action IDs plus a search ID. In
			// single-language mode it also gets an inline base UI picked by LCID.
			if (dualPurpose)
			{
				productText = productText.Replace("$InstallActionID2$", this.CreateWiXFileID());
				productText = productText.Replace("$RollbackActionID2$", this.CreateWiXFileID());
				productText = productText.Replace("$UninstallActionID2$", this.CreateWiXFileID());
				productText = productText.Replace("$SearchForProgramFilesID$", this.CreateWiXFileID());
				if (!multiLanguage)
				{
					string ui = string.Empty;
					// The switch matches the LCID as a string. An LCID not listed leaves ui empty,
					// so $BaseUI$ is replaced with nothing.
					switch (lngID)
					{
						case "0": ui = UIMultiLangResources.BaseUI_0; break;
						case "1028": ui = UIMultiLangResources.BaseUI_1028; break;
						case "1029": ui = UIMultiLangResources.BaseUI_1029; break;
						case "1031": ui = UIMultiLangResources.BaseUI_1031; break;
						case "1033": ui = UIMultiLangResources.BaseUI_1033; break;
						case "1036": ui = UIMultiLangResources.BaseUI_1036; break;
						case "1040": ui = UIMultiLangResources.BaseUI_1040; break;
						case "1041": ui = UIMultiLangResources.BaseUI_1041; break;
						case "1042": ui = UIMultiLangResources.BaseUI_1042; break;
						case "1045": ui = UIMultiLangResources.BaseUI_1045; break;
						case "1046": ui = UIMultiLangResources.BaseUI_1046; break;
						case "1049": ui = UIMultiLangResources.BaseUI_1049; break;
						case "1055": ui = UIMultiLangResources.BaseUI_1055; break;
						case "2052": ui = UIMultiLangResources.BaseUI_2052; break;
						case "3082": ui = UIMultiLangResources.BaseUI_3082; break;
					}
					// The tokens inside the chosen UI fragment are filled before the fragment is
					// inserted, because it would not be scanned for these tokens afterwards.
					ui = ui.Replace("{BannerBitmapPlaceholder}", "Text=\"DefBannerBitmap\" ");
					ui = ui.Replace("$DefBannerBitmap$", "Resources\\WiXDefBannerBitmap.bmp");
					ui = ui.Replace("$NewFldrBtn$", "Resources\\WiXNewFolderBtn.ico");
					ui = ui.Replace("$UpFldrBtn$", "Resources\\WiXUpFolderBtn.ico");
					productText = productText.Replace("$BaseUI$", ui);
				}
			}
			// With project groups the template needs target-directory search IDs (two for dual
			// purpose). Without them it needs a single project-output ID.
			if (supportProjectGroups)
			{
				productText = productText.Replace("$TargetDirSearchID$", this.CreateWiXFileID());
				if (dualPurpose)
					productText = productText.Replace("$PrevTargetDirSearchID$", this.CreateWiXFileID());
			}
			else
			{
				productText = productText.Replace("$ProjectOutputID$", this.CreateWiXFileID());
			}

			// A company field that is blank or only whitespace becomes "Default Company".
			string manufacturer = tbCompany.Text.Trim();
			if (string.IsNullOrEmpty(manufacturer))
				manufacturer = "Default Company";
			productText = productText.Replace("$Manufacturer$", manufacturer);
			productText = productText.Replace("$Description$", tbDescription.Text);
			productText = productText.Replace("$ProductName$", tbProductName.Text);
			productText = productText.Replace("$Title$", tbTitle.Text);
			// The product code is parsed from projectGuid and written in braces ("B" format). A
			// string that is not a valid GUID makes the Guid constructor throw. The upgrade code,
			// by contrast, is inserted exactly as given.
			productText = productText.Replace("$ProductCode$", new Guid(projectGuid).ToString("B"));
			productText = productText.Replace("$UpgradeCode$", upgradeGuid);
			// These GUIDs are new on every run, so the product component ID and install folder ID
			// differ each time the wizard runs.
			productText = productText.Replace("$ProductComponentId$", Guid.NewGuid().ToString("B"));
			productText = productText.Replace("$MainComponentId$", this.CreateWiXComponentID());
			productText = productText.Replace("$MainComponentGuid$", this.CreateWiXGuid());
			productText = productText.Replace("$InstallFolderId$", Guid.NewGuid().ToString("B"));

			setupText = setupText.Replace("$ProjectGuid$", Guid.NewGuid().ToString("B"));
			setupText = setupText.Replace("$ProductName$", tbProductName.Text);

			// Each framework maps to a PropertyRef, a launch condition and an image runtime
			// version. 4.5.1 uses the same values as 4.5, and any other value falls back to the
			// 2.0 settings.
			if (TargetFramework == VSProjectTargetFramework.NETFramework20)
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK20\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK20");
				productText = productText.Replace("$ImageRuntimeVersion$", "2.0");
			}
			else if (TargetFramework == VSProjectTargetFramework.NETFramework30)
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK30\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK30");
				productText = productText.Replace("$ImageRuntimeVersion$", "3.0");
			}
			else if (TargetFramework == VSProjectTargetFramework.NETFramework35)
			{
				// For 3.5 and 4.0 the condition is met by either the full or the client profile,
				// so both properties are referenced.
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK35_SP_LEVEL\"/>\r\n\t\t<PropertyRef Id=\"NETFRAMEWORK35_CLIENT_SP_LEVEL\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK35_SP_LEVEL OR NETFRAMEWORK35_CLIENT_SP_LEVEL");
				productText = productText.Replace("$ImageRuntimeVersion$", "3.5");
			}
			else if (TargetFramework == VSProjectTargetFramework.NETFramework40)
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK40FULL\"/>\r\n\t\t<PropertyRef Id=\"NETFRAMEWORK40CLIENT\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK40FULL OR NETFRAMEWORK40CLIENT");
				productText = productText.Replace("$ImageRuntimeVersion$", "4.0");
			}
			else if (TargetFramework == VSProjectTargetFramework.NETFramework45)
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK45\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK45");
				productText = productText.Replace("$ImageRuntimeVersion$", "4.5");
			}
			else if (TargetFramework == VSProjectTargetFramework.NETFramework451)
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK45\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK45");
				productText = productText.Replace("$ImageRuntimeVersion$", "4.5");
			}
			else
			{
				productText = productText.Replace("$NetFramework$", "<PropertyRef Id=\"NETFRAMEWORK20\"/>");
				productText = productText.Replace("$NetFrameworkCondition$", "NETFRAMEWORK20");
				productText = productText.Replace("$ImageRuntimeVersion$", "2.0");
			}
			// With project groups, the broker project's output is pulled in as .Binaries and
			// .Satellites directory and group references. Only the broker library gets an explicit
			// component, sourced from the product bin directory.
			if (supportProjectGroups)
			{
				productText = productText.Replace("$BrokerAppTargetFile$", string.Empty);
				productText = productText.Replace("$BrokerAppConfigFile$", string.Empty);
				if (!string.IsNullOrEmpty(brokerProjectName))
				{
					string id = this.CreateWiXFileID();
					// The component ID is "comp" plus the file ID, so the ComponentRef built below
					// can point to it with the same id.
					string broker = "\r\n\t\t\t\t<Component Id=\"comp" + id + "\" Guid=\"" + this.CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
					broker += "\r\n\t\t\t\t\t<File Id=\"" + id + "\" DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" Name=\"ObroVik.IE.Broker.dll\" Source=\"" + Utilities.GetOBDELIXProductBinDirectory() + "\\ObroVik.IE.Broker.dll\" />";
					broker += "\r\n\t\t\t\t</Component>";
					productText = productText.Replace("$BrokerLibFile$", broker);

					// For a broker project named "Broker", this yields Directory elements
					// "Broker.Binaries" and "Broker.Satellites" and matching ComponentGroupRef
					// entries.
					productText = productText.Replace("$BrokerProjectOutput$", string.Concat("\r\n\t\t\t<!-- The \"", brokerProjectName, "\" project output. -->\r\n\t\t\t<Directory Id=\"", brokerProjectName, ".Binaries\" />\r\n\t\t\t<Directory Id=\"", brokerProjectName, ".Satellites\" />"));
					productText = productText.Replace("$BrokerProjectOutputRef$", string.Concat("\r\n\t\t\t<ComponentGroupRef Id=\"", brokerProjectName, ".Binaries\" />\r\n\t\t\t<ComponentGroupRef Id=\"", brokerProjectName, ".Satellites\" />\r\n\t\t\t<ComponentRef Id=\"comp", id, "\" />"));
				}
				else
				{
					productText = productText.Replace("$BrokerProjectOutput$", string.Empty);
					productText = productText.Replace("$BrokerProjectOutputRef$", string.Empty);
					productText = productText.Replace("$BrokerLibFile$", string.Empty);
				}
			}
			else
			{
				// Without project groups, three explicit components are built: the broker's target
				// file, its config file and the broker library. Their references are gathered into
				// one ComponentRef list.
				if (!string.IsNullOrEmpty(brokerProjectName))
				{
					string id = this.CreateWiXFileID();
					string brokerProjectOutputRef = "\r\n\t\t\t<ComponentRef Id=\"comp" + id + "\" />";
					string broker = "\r\n\t\t\t\t<Component Id=\"comp" + id + "\" Guid=\"" + this.CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
					// Name and Source use the broker project's TargetFileName and TargetPath
					// preprocessor variables, so they are resolved at build time.
					broker += "\r\n\t\t\t\t\t<File Id=\"" + id + "\" DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" Name=\"$(var." + brokerProjectName + ".TargetFileName)\" Source=\"$(var." + brokerProjectName + ".TargetPath)\" />";
					broker += "\r\n\t\t\t\t</Component>";
					productText = productText.Replace("$BrokerAppTargetFile$", broker);

					id = this.CreateWiXFileID();
					brokerProjectOutputRef = brokerProjectOutputRef + "\r\n\t\t\t<ComponentRef Id=\"comp" + id + "\" />";
					broker = "\r\n\t\t\t\t<Component Id=\"comp" + id + "\" Guid=\"" + this.CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
					// The config file is taken from the broker project's TargetDir with the given
					// config file name appended.
					broker += "\r\n\t\t\t\t\t<File Id=\"" + this.CreateWiXFileID() + "\" DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" Name=\"" + brokerCfgFileName + "\" Source=\"$(var." + brokerProjectName + ".TargetDir)" + brokerCfgFileName + "\" />";
					broker += "\r\n\t\t\t\t</Component>";
					productText = productText.Replace("$BrokerAppConfigFile$", broker);

					id = this.CreateWiXFileID();
					brokerProjectOutputRef = brokerProjectOutputRef + "\r\n\t\t\t<ComponentRef Id=\"comp" + id + "\" />";
					broker = "\r\n\t\t\t\t<Component Id=\"comp" + id + "\" Guid=\"" + this.CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
					broker += "\r\n\t\t\t\t\t<File Id=\"" + this.CreateWiXFileID() + "\" DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" Name=\"ObroVik.IE.Broker.dll\" Source=\"" + Utilities.GetOBDELIXProductBinDirectory() + "\\ObroVik.IE.Broker.dll\" />";
					broker += "\r\n\t\t\t\t</Component>";
					productText = productText.Replace("$BrokerLibFile$", broker);

					productText = productText.Replace("$BrokerProjectOutputRef$", brokerProjectOutputRef);
				}
				else
				{
					productText = productText.Replace("$BrokerAppTargetFile$", string.Empty);
					productText = productText.Replace("$BrokerAppConfigFile$", string.Empty);
					productText = productText.Replace("$BrokerLibFile$", string.Empty);
					productText = productText.Replace("$BrokerProjectOutputRef$", string.Empty);
				}
			}
			// The dependency list starts from the semicolon-separated input. Then every top-level
			// file in the primary output's folder is added, unless it already matches an entry
			// exactly.
			string dependenciesStr = string.Empty;
			string dependenciesRefsStr = string.Empty;
			string outDir = Path.GetDirectoryName(primaryOutputPath);
			string[] outFiles = System.IO.Directory.GetFiles(outDir, "*", System.IO.SearchOption.TopDirectoryOnly);
			List<string> dependenciesList = new List<string>(dependencies.Split(new char[] {';'}));
			for (int i = 0; i < outFiles.Length; i++)
			{
				// A file is skipped if its name starts with "adxloader", or if its base name
				// starts with the primary output's base name and it is not a .config file. With
				// "MyAddin.dll", this skips "MyAddin.pdb", keeps "MyAddin.dll.config" and keeps
				// "Helper.dll".
				if (!dependenciesList.Contains(outFiles[i]))
					if (!Path.GetFileName(outFiles[i]).StartsWith("adxloader", StringComparison.InvariantCultureIgnoreCase) &&
						(!Path.GetFileNameWithoutExtension(outFiles[i]).StartsWith(Path.GetFileNameWithoutExtension(primaryOutputPath), StringComparison.InvariantCultureIgnoreCase) ||
						Path.GetExtension(outFiles[i]).Equals(".config", StringComparison.InvariantCultureIgnoreCase)))
						dependenciesList.Add(outFiles[i]);
			}
			if (dependenciesList.Count > 0)
				for (int i = 0; i < dependenciesList.Count; i++)
				{
					// Empty entries, such as the one a trailing ';' leaves after Split, produce no
					// component.
					if (!string.IsNullOrEmpty(dependenciesList[i]))
					{
						string depStr = string.Empty;
						string depName = Path.GetFileName(dependenciesList[i]);
						// The file name is checked against the output folder, whatever directory
						// the dependency entry itself names.
						string depFullName = Path.Combine(outDir, depName);
						// The separator goes only between entries, so the first component starts
						// without a leading line break.
						if (!string.IsNullOrEmpty(dependenciesStr))
							dependenciesStr += "\r\n\t\t\t\t";
						string fileId = CreateWiXFileID();
						// Files present in the build output folder are sourced through the
						// project's TargetDir preprocessor variable. Others come from the product
						// bin directory when the name starts with "ObroVik.", or else from the
						// path given in the dependency list.
						if (File.Exists(depFullName))
						{
							depStr += "<Component Id=\"comp" + fileId + "\" Guid=\"" + CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
							depStr += "\r\n\t\t\t\t<File " +
								"Id=\"" + fileId + "\" " +
								"DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" " +
								"Name=\"" + depName + "\" ";
							// The $OutputProjectName$ inside this Source is filled later, when the
							// same token is replaced across productText. That Replace must come
							// after $Dependencies$ is inserted.
							depStr += "Source=\"$(var.$OutputProjectName$.TargetDir)" + depName + "\" />";
							depStr += "\r\n\t\t\t</Component>";
						}
						else
						{
							depStr += "<Component Id=\"comp" + fileId + "\" Guid=\"" + CreateWiXGuid() + "\" Permanent=\"no\" SharedDllRefCount=\"no\" Transitive=\"no\">";
							depStr += "\r\n\t\t\t\t<File " +
								"Id=\"" + fileId + "\" " +
								"DiskId=\"1\" Hidden=\"no\" ReadOnly=\"no\" System=\"no\" Vital=\"yes\" Compressed=\"yes\" " +
								"Name=\"" + depName + "\" ";
							if (depName.StartsWith("ObroVik.", StringComparison.InvariantCulture))
								depStr += "Source=\"" + Utilities.GetOBDELIXProductBinDirectory() + "\\" + depName + "\" />";
							else
								depStr += "Source=\"" + Path.GetDirectoryName(dependenciesList[i]) + "\\" + depName + "\" />";
							depStr += "\r\n\t\t\t</Component>";
						}
						dependenciesStr += depStr;
						// Each component gets a matching ComponentRef, built from the same fileId,
						// in the same order as the components.
						dependenciesRefsStr = dependenciesRefsStr + "\r\n\t\t\t<ComponentRef Id=\"comp" + fileId + "\" />";
					}
				}
			productText = productText.Replace("$Dependencies$", dependenciesStr);
			productText = productText.Replace("$DependenciesRefs$", dependenciesRefsStr);

			productText = productText.Replace("$OutputProjectName$", project.Name.Replace(" ", string.Empty));

			// The names of the Windows SDK subkeys under HKLM are collected. They are searched
			// below, from last to first.
			ArrayList sdks = new ArrayList();
			string bootstrapDir = string.Empty;
			using (OBDELIXRegistry keyWin = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Microsoft SDKs\\Windows", false))
			{
				if (keyWin.CurrentKey != null)
				{
					if (keyWin.CurrentKey.SubKeyCount > 0)
						sdks.InsertRange(0, keyWin.CurrentKey.GetSubKeyNames());
				}
			}
			// The .NET Framework SDK root is consulted only when the project has no tools version.
			// It counts only if it contains Bootstrapper\Engine\setup.bin.
			if (string.IsNullOrEmpty(toolsVer))
			{
				using (OBDELIXRegistry keyFW = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\.NETFramework", false))
				{
					if (keyFW.CurrentKey != null)
					{
						string installRoot = (string)keyFW.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
						string binPath = Path.Combine(installRoot, "Bootstrapper\\Engine\\");
						if (File.Exists(Path.Combine(binPath, "setup.bin")))
						{
							bootstrapDir = Path.Combine(installRoot, "Bootstrapper");
							if (!bootstrapDir.EndsWith("\\"))
								bootstrapDir += "\\";
						}
					}
				}
			}
			// When nothing was found, or for a non-admin install, the SDKs are searched and the
			// first with setup.bin wins. If none has it, a directory already found through the
			// .NET Framework key is kept.
			if (string.IsNullOrEmpty(bootstrapDir) || !this.admin)
			{
				if (sdks.Count > 0)
				{
					for (int i = sdks.Count - 1; i >= 0; i--)
					{
						string installRoot = Utilities.GetSDKRootDirectory((string)sdks[i]);
						if (!string.IsNullOrEmpty(installRoot))
						{
							string binPath = Path.Combine(installRoot, "Bootstrapper\\Engine\\");
							if (File.Exists(Path.Combine(binPath, "setup.bin")))
							{
								bootstrapDir = Path.Combine(installRoot, "Bootstrapper");
								if (!bootstrapDir.EndsWith("\\"))
									bootstrapDir += "\\";
								break;
							}
						}
					}
				}
			}
			if (!string.IsNullOrEmpty(bootstrapDir))
			{
				// A found directory is inserted, and the comment markers are removed so that the
				// bootstrapper block in the project stays active.
				setupText = setupText.Replace("$BootstrapperDir$", bootstrapDir);

				setupText = setupText.Replace("$OpenComment1$", string.Empty);
				setupText = setupText.Replace("$CloseComment1$", string.Empty);
			}
			else
			{
				setupText = setupText.Replace("$BootstrapperDir$", string.Empty);

				// Without a bootstrapper directory, the block is wrapped in an XML comment
				// instead, so it stays in the file but takes no effect.
				setupText = setupText.Replace("$OpenComment1$", "<!--");
				setupText = setupText.Replace("$CloseComment1$", "-->");
			}
			// Multi-language output with project groups adds the neutral and per-language .wxl
			// files, localization properties and post-build transform steps to the project file.
			if (multiLanguage && supportProjectGroups)
			{
				string multiLangSupport = string.Empty;
				string multiLangFiles = "<ItemGroup>\r\n    <EmbeddedResource Include=\"StandardUI_neutral.wxl\" />";
				string multiLangSupportFormat = "  <PropertyGroup Label=\"WiXDesignerProperties\" >\r\n    <MakeProjectLocalizable>True</MakeProjectLocalizable>\r\n    <CurrentUILanguage>{0}</CurrentUILanguage>\r\n    <SupportedUILanguages>{1}</SupportedUILanguages>";
				string multiLangTransforms = "<RemoveDir Directories=\"$(IntermediateOutputPath)Harvested MST\" Condition=\"'$(OutputType)'=='Package' OR '$(OutputType)'=='Module'\" />\r\n    <MakeDir Directories=\"$(IntermediateOutputPath)Harvested MST\" Condition=\"'$(OutputType)'=='Package' OR '$(OutputType)'=='Module'\" />";

				string[] langs = GetSelectedCultures();
				if (langs != null && langs.Length > 0)
				{
					foreach (string lcid in langs)
					{
						// A selected LCID with no culture name is dropped entirely: it gets no
						// .wxl file, no transform and no entry in supportedLangs.
						string lngShortID = GetCultureNameByLCID(lcid);
						if (!string.IsNullOrEmpty(lngShortID))
						{
							if (!string.IsNullOrEmpty(supportedLangs))
								supportedLangs += ",";
							supportedLangs += lcid;

							string fn = "StandardUI_" + lngShortID + ".wxl";
							multiLangFiles += "\r\n    <EmbeddedResource Include=\"" + fn + "\" />";
							// For each language, torch.exe compares the base .msi with that
							// language's .msi to produce "<culture>.mst" under "Harvested MST".
							// vdwtool.exe then runs with the base .msi and that transform. A
							// culture named "de-DE", for example, gives "StandardUI_de-DE.wxl" and
							// "de-DE.mst".
							multiLangTransforms += string.Format("\r\n    <Exec Command=\"&quot;$(Wix)Bin\\torch.exe&quot; -nologo -serr f &quot;$(OutputPath)$(OutputName).msi&quot; &quot;$(OutputPath){0}\\$(OutputName).msi&quot; -o &quot;$(IntermediateOutputPath)Harvested MST\\{0}.mst&quot;\" IgnoreExitCode=\"false\" WorkingDirectory=\"$(MSBuildProjectDirectory)\" Condition=\"('$(OutputType)'=='Package' OR '$(OutputType)'=='Module') AND Exists('$(OutputPath)$(OutputName).msi') AND Exists('$(OutputPath){0}\\$(OutputName).msi')\" />", lngShortID);
							multiLangTransforms += string.Format("\r\n    <Exec Command=\"&quot;$(MSBuildProjectDirectory)\\Resources\\vdwtool.exe&quot; -nologo -noconsole &quot;$(OutputPath)$(OutputName).msi&quot; &quot;$(IntermediateOutputPath)Harvested MST\\{0}.mst&quot;\" IgnoreExitCode=\"false\" WorkingDirectory=\"$(MSBuildProjectDirectory)\" Condition=\"('$(OutputType)'=='Package' OR '$(OutputType)'=='Module') AND Exists('$(OutputPath)$(OutputName).msi') AND Exists('$(IntermediateOutputPath)Harvested MST\\{0}.mst')\" />", lngShortID);
						}
					}
				}
				multiLangFiles += "\r\n  </ItemGroup>";
				// The default combo entry writes a current UI language of "0". Any other entry
				// writes its LCID.
				string lngCaption = this.cmbCultures.SelectedIndex == 0 ? "0" : lngID;
				multiLangSupport = string.Format(multiLangSupportFormat, lngCaption, supportedLangs);
				multiLangSupport += "\r\n  </PropertyGroup>";
				setupText = setupText.Replace("$MultiLangFiles$", multiLangFiles);
				setupText = setupText.Replace("$MultiLangSupport$", multiLangSupport);
				setupText = setupText.Replace("$MultiLangUI$", "<Compile Include=\"StandardUI.wxs\" />");
				setupText = setupText.Replace("$MultiLangTool$", "<Content Include=\"Resources\\vdwtool.exe\" />");
				setupText = setupText.Replace("$MultiLangTransforms$", multiLangTransforms);
				setupText = setupText.Replace("$WixUIExtension$", string.Empty);

				// 1033 is moved to the front, then 3072 and 0 are appended. "1031,1033,1036"
				// becomes "1031,,1036", then "1033,1031,,1036". Appending gives
				// "1033,1031,,1036,3072,0", and removing ",," gives "1033,1031,1036,3072,0".
				if (supportedLangs.Contains("1033") && !supportedLangs.StartsWith("1033"))
				{
					supportedLangs = supportedLangs.Substring(0, supportedLangs.IndexOf("1033")) + supportedLangs.Substring(supportedLangs.IndexOf("1033") + 4);
					supportedLangs = "1033," + supportedLangs;
				}
				supportedLangs += ",3072,0";
				supportedLangs = supportedLangs.Replace(",,", ",");
				productText = productText.Replace("$LanguageIds$", supportedLangs);
			}
			else
			{
				setupText = setupText.Replace("$MultiLangFiles$", string.Empty);
				setupText = setupText.Replace("$MultiLangSupport$", string.Empty);
				setupText = setupText.Replace("$MultiLangTool$", string.Empty);
				setupText = setupText.Replace("$MultiLangTransforms$", string.Empty);
				// Dual-purpose packages compile the StandardUI.wxs source for their UI. Other
				// single-language packages instead reference the WixUIExtension library from the
				// WiX extension folder.
				if (dualPurpose)
				{
					setupText = setupText.Replace("$MultiLangUI$", "<Compile Include=\"StandardUI.wxs\" />");
					setupText = setupText.Replace("$WixUIExtension$", string.Empty);
				}
				else
				{
					setupText = setupText.Replace("$MultiLangUI$", string.Empty);
#region WiX Extension context
					setupText = setupText.Replace("$WixUIExtension$",
						"<WixExtension Include=\"WixUIExtension\">\r\n" +
						"\t\t<HintPath>$(WixExtDir)\\WixUIExtension.dll</HintPath>\r\n" +
						"\t\t<Name>WixUIExtension</Name>\r\n" +
						"\t</WixExtension>");
#endregion
				}

			}
		}
	}
}

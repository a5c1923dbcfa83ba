/*
 * Turns the wizard's choices into a setup project on disk and adds it to the open solution. The
 * code first works out the setup file name and, in the solution, takes out any old project whose
 * directory is the output folder; it stops on a project-name clash. It then clears and recreates
 * the output folder, derives an upgrade GUID from the project GUID, and fills an MSI,
 * InstallShield or WiX template for the chosen setup type. The WiX branch also writes companion
 * files. The main setup file is written last. MSI projects then get broker-app outputs, are added
 * to the solution and get a dependency refresh.
 */
namespace ObroVik.SetupWizard {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    public partial class SetupWizardForm : System.Windows.Forms.Form {
        
        /// <summary>
        /// Builds the setup project for the built add-in at primaryOutputPath, using the wizard
        /// controls and form state (setupType, projLang, installShieldVersion, project, vsVersion).
        /// On a user refusal, a name clash, an unremovable old project or protected files in the
        /// output folder, it returns early after showing a message. After the output folder is
        /// cleared, the files written here are the setup file and, by setup type, the .ism,
        /// Product.wxs, StandardUI files and the Resources and XSLT folders.
        /// </summary>
        private void CreateSetupProject(string primaryOutputPath) {
            string outputDir = this.tbOutputDir.Text.Trim();
            bool multiLanguage = this.IsMultiLanguage;
            // An empty or whitespace-only output directory makes the whole method do nothing, and
            // no message is shown.
            if (!string.IsNullOrEmpty(outputDir)) {
                if (!System.IO.Directory.Exists(outputDir)) {
                    System.IO.Directory.CreateDirectory(outputDir);
                }

                string fileName = this.tbFileName.Text.Trim();
                // Selected index 0, or -1 when nothing is selected, gives an empty postfix; any
                // later entry gives its LCID in parentheses, for example "(1031)".
                string languagePostfix = (this.cmbCultures.SelectedIndex <= 0) ? string.Empty : string.Concat("(", this.GetLCIDByEnglishName((string)this.cmbCultures.SelectedItem).ToString(), ")");
                // The extension is appended only when missing, and the check is on the lowercased
                // name, so "Setup" becomes "Setup.vdproj" and "Setup.VDPROJ" is kept as it is.
                if (this.setupType == OBDELIXSetupType.MSI) {
                    if (!fileName.ToLowerInvariant().EndsWith(".vdproj")) {
                        fileName += ".vdproj";
                    }
                } else if (this.setupType == OBDELIXSetupType.InstallShield) {
                    // Versions below 16 use a single .ism file. Versions 16 and up use an .isproj
                    // wrapper, and a matching .ism is written beside it further down.
                    if (this.installShieldVersion < 16) {
                        if (!fileName.ToLowerInvariant().EndsWith(".ism")) {
                            fileName += ".ism";
                        }
                    } else {
                        if (!fileName.ToLowerInvariant().EndsWith(".isproj")) {
                            fileName += ".isproj";
                        }
                    }
                } else if (this.setupType == OBDELIXSetupType.InstallShieldLE) {
                    if (!fileName.ToLowerInvariant().EndsWith(".isproj")) {
                        fileName += ".isproj";
                    }
                } else if (this.setupType == OBDELIXSetupType.WiX) {
                    if (!fileName.ToLowerInvariant().EndsWith(".wixproj")) {
                        fileName += ".wixproj";
                    }
                    // For a multi-language WiX setup the culture postfix is stripped from the
                    // name, so "Setup(1031).wixproj" becomes "Setup.wixproj".
                    if (multiLanguage) {
                        if (!string.IsNullOrEmpty(languagePostfix) && fileName.Contains(languagePostfix)) {
                            fileName =  fileName.Replace(languagePostfix, string.Empty);
                        }
                    }
                }

                string setupFilePath = System.IO.Path.Combine(outputDir, fileName);
                // The prompt comes before anything in the solution or the folder is changed.
                // Answering No leaves both as they were, apart from the folder created above.
                if (System.IO.File.Exists(setupFilePath)) {
                    if (System.Windows.Forms.MessageBox.Show(this, "There is already a setup file with the same name in this location.\r\nDo you want to replace it?", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                        return;
                    }
                }

                string oldLocation = string.Empty;

                EnvDTE.Solution sln = this.project.DTE.Solution;
                
                // Scans the loaded projects for an old setup project in the output folder, which
                // it removes, or for a name clash, which aborts.
                foreach (Microsoft.VisualStudio.Shell.Interop.IVsHierarchy item in LoadedProjects) {
                    
                    // Reset on each pass so a location found for one hierarchy is not tested again
                    // against the next.
                    oldLocation = string.Empty;

                    EnvDTE.Project prj = GetProject(item, false);
                    
                    if (prj != null) {
                        
                        // Miscellaneous projects keep an empty location, so they are never removed
                        // and never count as a clash.
                        if (!IsMiscellaneousProject(prj)) {
                            // Reading FullName can throw for some projects. UniqueName is tried
                            // next, and if both fail the item is skipped.
                            try {
                                oldLocation = prj.FullName;
                            } catch (Exception) { }
                            if (string.IsNullOrEmpty(oldLocation)) {
                                try {
                                    oldLocation = prj.UniqueName;
                                } catch (Exception) { } 
                            }
                        }
                    } else {
                        // With no automation Project object, the unique name is read from the
                        // hierarchy itself, so such items can still match below.
                        oldLocation = GetProjectUniqueName(item, false);
                    }

                    if (!string.IsNullOrEmpty(oldLocation)) {
                        
                        // A project matches when its directory equals the output directory,
                        // compared lowercased, or when its location is relative and the output
                        // path ends with that directory. Example: unique name "Setup\Setup.vdproj"
                        // has directory "Setup", and "C:\Sol\Setup" ends with it.
                        if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetDirectoryName(oldLocation).ToLowerInvariant(), outputDir.ToLowerInvariant()) 
                                 || (!System.IO.Path.IsPathRooted(oldLocation) && outputDir.EndsWith(System.IO.Path.GetDirectoryName(oldLocation), StringComparison.OrdinalIgnoreCase))) {
                            try {
                                // Only the first matching project is removed, because the loop
                                // breaks after it. If removal throws, the user is warned and
                                // nothing further is done.
                                sln.Remove(prj);
                            } catch (Exception) {
                                System.Windows.Forms.MessageBox.Show(this, string.Format("Cannot remove the existing '{0}' setup project. It may be unloaded.", oldLocation), 
                                    "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            break;
                        } else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetFileNameWithoutExtension(prj != null ? prj.UniqueName : oldLocation).ToLowerInvariant(), System.IO.Path.GetFileNameWithoutExtension(fileName.ToLowerInvariant()))) {
                            System.Windows.Forms.MessageBox.Show(this, "Cannot create the setup project because a project with the same name already exists in this solution.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                }

                // Before clearing, the whole folder tree is checked. One file with a listed
                // extension anywhere aborts the wizard, and nothing is deleted.
                if (System.IO.Directory.Exists(outputDir)) {
                    try {
                        string[] paths = System.IO.Directory.GetFiles(outputDir, "*.*", System.IO.SearchOption.AllDirectories);
                        foreach (string path in paths) {
                            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
                            // The extension is lowercased first, so "Main.CS" is caught as well as
                            // "Main.cs".
                            if (ext == ".sln" || ext == ".csproj" || ext == ".vbproj" || ext == ".vjsproj" || ext == ".vcproj" || ext == ".vcxproj" 
                                    || ext == ".cs" || ext == ".vb" || ext == ".jsl" || ext == ".c" || ext == ".h" || ext == ".cpp" || ext == ".hpp") {
                                System.Windows.Forms.MessageBox.Show(this, "The wizard cannot clear the output directory because it contains important files. Please choose another directory.", 
                                    "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }
                        // Errors from listing or deleting are swallowed, so a folder that cannot
                        // be cleared does not stop the wizard. Generation simply goes on into
                        // whatever is left.
                        ObroVik.Projects.Common.Utilities.SafelyDeleteDirectory(outputDir, true);
                    } catch { }
                }

                // Recreates the folder that the clearing step just deleted, so the files written
                // below have somewhere to go.
                System.IO.Directory.CreateDirectory(outputDir);

                // obdelixInstallDir is the parent of the product's bin directory. adxpatch.exe and
                // Redistributables are resolved relative to it.
                string obdelixInstallDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(ObroVik.Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), "..\\"));
                // Passed to every template processor below, together with the install directory.
                string obdelixPatchPath = System.IO.Path.Combine(obdelixInstallDir, "Bin\\adxpatch.exe");
                
                string upgradeGuid;
                string projectGuid = this.GetProjectGuid();
                
                // Generating a new GUID
                upgradeGuid = projectGuid.Replace("{", string.Empty);
                upgradeGuid = upgradeGuid.Replace("}", string.Empty);
                // The upgrade GUID is the project GUID with its last character moved one step
                // forward in hexSymbols, wrapping from the final entry back to hexSymbols[0]. The
                // match is an exact char comparison. If the character is not found, it stays
                // unchanged and the result equals the project GUID.
                char lastSymbol = upgradeGuid[upgradeGuid.Length - 1];
                for (int i = 0; i < this.hexSymbols.Length; i++) {
                    if (this.hexSymbols[i].Equals(lastSymbol)) {
                        if (i == this.hexSymbols.Length - 1) lastSymbol = this.hexSymbols[0]; else lastSymbol = this.hexSymbols[i + 1];
                        break;
                    }
                }

                // The original last character is dropped and the shifted one appended, and the
                // braces are put back so the value has the same form as projectGuid.
                upgradeGuid = upgradeGuid.Substring(0, upgradeGuid.Length - 1);
                upgradeGuid = string.Concat("{", upgradeGuid, lastSymbol, "}");

                string setupText = string.Empty;
                // Oxygene projects get the _PO_free variant of each template, and all other
                // languages get the standard one. The same split applies to the InstallShield
                // templates below.
                if (this.setupType == OBDELIXSetupType.MSI) {
                    if (this.projLang == OBDELIXProjectLang.Oxygene) {
                        setupText = ObroVik.IE.SetupWizard.SetupProject.Setup_PO_free;
                    } else {
                        setupText = ObroVik.IE.SetupWizard.SetupProject.Setup;
                    }
                    // The template is passed by ref and comes back with its placeholders filled
                    // in. It is written to setupFilePath only at the end.
                    this.ProcessMSISetupTemplate(this.GetTargetFramework(), obdelixInstallDir, primaryOutputPath, obdelixPatchPath, projectGuid, upgradeGuid, ref setupText);
                } else if(this.setupType == OBDELIXSetupType.InstallShield) {
                    // Broker values stay empty when the solution has no broker-app config item,
                    // and the template processor receives empty strings.
                    string brokerAppName = string.Empty;
                    string brokerAppPath = string.Empty;
                    EnvDTE.ProjectItem brokerAppConfigItem = GetBrokerAppConfigItem();
                    if (brokerAppConfigItem != null) {
                        brokerAppName = brokerAppConfigItem.ContainingProject.Name;
                        brokerAppPath = brokerAppConfigItem.ContainingProject.UniqueName;
                    }

                    if (this.installShieldVersion < 16) {
                        if (this.projLang == OBDELIXProjectLang.Oxygene) {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.SetupIs10_PO_free;
                        } else {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.SetupIs10;
                        }
                        this.ProcessISSetupTemplate(this.GetTargetFramework(), obdelixInstallDir, primaryOutputPath, obdelixPatchPath, projectGuid, upgradeGuid, brokerAppName, brokerAppPath, ref setupText);
                    } else {
                        string ismText = string.Empty;
                        // Template choice by version: 20 and above use the 2013 template, 18 and
                        // 19 use 2012, 17 uses 2011, and anything else that reaches here (16) uses
                        // 2010.
                        if (this.installShieldVersion >= 20) {
                            if (this.projLang == OBDELIXProjectLang.Oxygene) {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2013_PO_free;
                            } else {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2013;
                            }
                        } else if (this.installShieldVersion == 18 || this.installShieldVersion == 19) {
                            if (this.projLang == OBDELIXProjectLang.Oxygene) {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2012_PO_free;
                            } else {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2012;
                            }
                        } else if (this.installShieldVersion == 17) {
                            if (this.projLang == OBDELIXProjectLang.Oxygene) {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2011_PO_free;
                            } else {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2011;
                            }
                        } else {
                            if (this.projLang == OBDELIXProjectLang.Oxygene) {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2010_PO_free;
                            } else {
                                ismText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2010;
                            }
                        }

                        this.ProcessISSetupTemplate(this.GetTargetFramework(), obdelixInstallDir, primaryOutputPath, obdelixPatchPath, projectGuid, upgradeGuid, brokerAppName, brokerAppPath, ref ismText);
                        // The filled .ism is written with a UTF-8 byte order mark under the setup
                        // file's base name. For example, "Setup.isproj" gets "Setup.ism" in the
                        // same folder.
                        int byteCount = System.Text.Encoding.UTF8.GetByteCount(ismText);
                        byte[] utf8Bytes = new byte[byteCount + 3];
                        utf8Bytes[0] = 0xEF;
                        utf8Bytes[1] = 0xBB;
                        utf8Bytes[2] = 0xBF;
                        Array.Copy(System.Text.Encoding.UTF8.GetBytes(ismText), 0, utf8Bytes, 3, byteCount);
                        ObroVik.Projects.Common.Utilities.SaveDataItem(System.IO.Path.Combine(outputDir, string.Concat(System.IO.Path.GetFileNameWithoutExtension(fileName), ".ism")), utf8Bytes);

                        // From here setupText holds the .isproj wrapper, not the .ism. The wrapper
                        // is what is saved at setupFilePath and added to the solution.
                        setupText = ObroVik.IE.SetupWizard.SetupProject.SetupIs2010_prj;
                        setupText = setupText.Replace("$ProjectName$", this.project.Name);
                        setupText = setupText.Replace("$ProjectUniqueName$", this.project.UniqueName);
                        // Only version 20 and above get a ToolsVersion attribute; older versions
                        // get the placeholder removed.
                        if (this.installShieldVersion >= 20) {
                            setupText = setupText.Replace("$ToolsVersion$", "ToolsVersion=\"3.5\"");
                        } else {
                            setupText = setupText.Replace("$ToolsVersion$", string.Empty);
                        }
                    }
                } else if(this.setupType == OBDELIXSetupType.WiX) {
                    // loopController starts at 0 and is handed by ref to ExamineAssembly. vdwMode
                    // is fixed to true here, so every vdw branch below is the one taken.
                    int loopController = 0;
                    bool vdwMode = true;

                    string schemaDeclaration, schemaLocalizationDeclaration;
                    
                    // The WiX version decides both the project template and the schema namespaces.
                    // The namespaces are later put into Product, StandardUI and localization files
                    // so they match the toolset.
                    if (ObroVik.Projects.Common.WixSettings.Instance.IsUsingWix3()) {
                        if (vdwMode) {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.Setup_vdw;
                        } else {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.Setup_wix;
                        }
                        schemaDeclaration = "http://schemas.microsoft.com/wix/2006/wi";
                        schemaLocalizationDeclaration = "http://schemas.microsoft.com/wix/2006/localization";
                    } else {
                        if (vdwMode) {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.Setup_vdw_v4;
                        } else {
                            setupText = ObroVik.IE.SetupWizard.SetupProject.Setup_wix_v4;
                        }
                        schemaDeclaration = "http://wixtoolset.org/schemas/v4/wxs";
                        schemaLocalizationDeclaration = "http://wixtoolset.org/schemas/v4/wxl";
                    }

                    string brokerAppName = string.Empty;
                    string brokerAppConfig = string.Empty;
                    
                    EnvDTE.ProjectItem brokerAppConfigItem = GetBrokerAppConfigItem();
                    
                    if (brokerAppConfigItem != null) {
                        string brokerAppRef = string.Empty;
                        
                        // Spaces are removed from the broker project name so it matches the
                        // "_Name.xml" file written into the XSLT folder further down.
                        brokerAppName = brokerAppConfigItem.ContainingProject.Name.Replace(" ", string.Empty);
                        // The reference path is relative from the setup file's folder to the
                        // broker project's folder, plus the broker project's file name.
                        string projectReference = System.IO.Path.Combine(GetRelativeDirectory(System.IO.Path.GetDirectoryName(setupFilePath), System.IO.Path.GetDirectoryName(brokerAppConfigItem.ContainingProject.FullName)), System.IO.Path.GetFileName(brokerAppConfigItem.ContainingProject.FullName));
                        
                        brokerAppRef += "<ProjectReference Include=\"" + projectReference + "\">\r\n";
                        brokerAppRef += "      <Name>" + brokerAppName + "</Name>\r\n";
                        brokerAppRef += "      <Project>" + GetProjectGuid(brokerAppConfigItem.ContainingProject) + "</Project>\r\n";
                        brokerAppRef += "      <Private>True</Private>\r\n";
                        if (vdwMode) {
                            brokerAppRef += "      <DoNotHarvest />\r\n";
                        } else {
                            brokerAppRef += "      <DoNotHarvest>True</DoNotHarvest>\r\n";
                        }
                        brokerAppRef += "      <RefProjectOutputGroups>Binaries;Satellites</RefProjectOutputGroups>\r\n";
                        brokerAppRef += "      <RefTargetDir>INSTALLFOLDER</RefTargetDir>\r\n";
                        brokerAppRef += "    </ProjectReference>\r\n";
                        setupText = setupText.Replace("$BrokerAppRef$", brokerAppRef);

                        // The config file name is the broker's primary output file name with
                        // ".config" added, for example "Broker.exe" gives "Broker.exe.config".
                        brokerAppConfig = System.IO.Path.GetFileName(GetPrimaryOutput(brokerAppConfigItem.ContainingProject)) + ".config";

                        // Adds the broker's XSLT reference file as content. Its name "_Name.xml"
                        // is the same one the vdw block writes to disk.
                        setupText = setupText.Replace("$BrokerAppRefXML$", "<Content Include=\"XSLT\\_" + brokerAppName + ".xml\" />");

                    } else {
                        // Both broker placeholders are still removed when there is no broker app,
                        // so no $...$ token is left in the project file.
                        setupText = setupText.Replace("$BrokerAppRef$", string.Empty);
                        setupText = setupText.Replace("$BrokerAppRefXML$", string.Empty);
                    }

                    // In vdw mode a multi-language setup gets its own Product template; otherwise
                    // the single-language one is used.
                    string productText;
                    if (vdwMode) {
                        if (multiLanguage) {
                            productText = ObroVik.IE.SetupWizard.SetupProject.Product_vdw_multilang;
                        } else {
                            productText = ObroVik.IE.SetupWizard.SetupProject.Product_vdw;
                        }
                    } else {
                        productText = ObroVik.IE.SetupWizard.SetupProject.Product_wix;
                    }

                    string asm = string.Empty;
                    string asmCore = string.Empty;
                    string assemblyReferencesFolder = string.Empty;
                    string dependencyLocations = string.Empty;
                    string bindingRedirects = string.Empty;
                    string exceptions = string.Empty;
                    string externalFileLinks = string.Empty;
                    string outputErrors = string.Empty;
                    string culturesInfo = string.Empty;

                    // Examines the built primary output and the assemblies it references. Of what it
                    // finds, only the referenced files beside it fill the WiX templates, as dependencies.
                    ObroVik.Projects.Common.Utilities.ExamineAssembly(true, primaryOutputPath, this.project.DTE.MainWindow.HWnd, ref asm, ref asmCore, ref bindingRedirects, ref exceptions, ref externalFileLinks, ref assemblyReferencesFolder, ref outputErrors, ref loopController, ref dependencyLocations);

                    // Fills the project and Product templates in place. It also returns
                    // culturesInfo, the comma-separated LCID list that drives the localization
                    // files written below.
                    this.ProcessWiXSetupTemplate(vdwMode, this.GetTargetFramework(), obdelixInstallDir, primaryOutputPath, obdelixPatchPath, projectGuid, upgradeGuid, setupFilePath, externalFileLinks, schemaDeclaration, brokerAppName, brokerAppConfig, multiLanguage, this.chkDualSetup.Checked, ref setupText, ref productText, ref culturesInfo);

                    // Product.wxs goes in the same folder as the setup project file.
                    SaveAsUTF8(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(setupFilePath), "Product.wxs"), productText);

                    if (vdwMode) {
                        // In vdw mode the Resources and XSLT folders are created next to the
                        // project file and filled from embedded resources.
                        string outputResDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(setupFilePath), "Resources");
                        if (!System.IO.Directory.Exists(outputResDir)) {
                            System.IO.Directory.CreateDirectory(outputResDir);
                        }

                        string outputXsltDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(setupFilePath), "XSLT");
                        if (!System.IO.Directory.Exists(outputXsltDir)) {
                            System.IO.Directory.CreateDirectory(outputXsltDir);
                        }

                        ObroVik.Projects.Common.Utilities.SaveDataItem(System.IO.Path.Combine(outputResDir, "WiXDefBannerBitmap.bmp"), ObroVik.IE.SetupWizard.SetupProject.WiXDefBannerBitmap);
                        ObroVik.Projects.Common.Utilities.SaveDataItem(System.IO.Path.Combine(outputResDir, "WiXNewFolderBtn.ico"), ObroVik.IE.SetupWizard.SetupProject.WiXNewFolderBtn);
                        ObroVik.Projects.Common.Utilities.SaveDataItem(System.IO.Path.Combine(outputResDir, "WiXUpFolderBtn.ico"), ObroVik.IE.SetupWizard.SetupProject.WiXUpFolderBtn);
                        
                        // The add-in's own XSLT reference is named "_" plus the project name
                        // without spaces, for example "My Addin" gives "_MyAddin.xml".
                        string projectName = this.project.Name.Replace(" ", string.Empty);
                        
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, string.Concat("_", projectName, ".xml")), ObroVik.IE.SetupWizard.SetupProject.XSLTRef_vdw.Replace("$RefName$", projectName));
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, "readme.txt"), ObroVik.IE.SetupWizard.SetupProject.readme_vdw);
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, "RegisterForCOM.xml"), ObroVik.IE.SetupWizard.SetupProject.RegisterForCOM);
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, "XslFile.xslt"), ObroVik.IE.SetupWizard.SetupProject.XslFile);
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, "XslProjectOutput.xslt"), ObroVik.IE.SetupWizard.SetupProject.XslProjectOutput);
                        ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, "XslRegisterForCOM.xslt"), ObroVik.IE.SetupWizard.SetupProject.XslRegisterForCOM);

                        // A broker project gets its own XSLT reference file built from the same
                        // template, with its name in place of $RefName$.
                        if (brokerAppConfigItem != null) {
                            string brokerProjectName = brokerAppConfigItem.ContainingProject.Name.Replace(" ", string.Empty);
                            ObroVik.Projects.Common.Utilities.SaveItem(System.IO.Path.Combine(outputXsltDir, string.Concat("_",brokerProjectName, ".xml")), ObroVik.IE.SetupWizard.SetupProject.XSLTRef_vdw.Replace("$RefName$", brokerProjectName));
                        }
                        
                        // With dual setup checked, dpca.dll is taken from an embedded resource
                        // stream and saved into Resources.
                        if (this.chkDualSetup.Checked) {
                            byte[] dpcaImage = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Resources.dpca.dll");
                            string dpcaPath = System.IO.Path.Combine(outputResDir, "dpca.dll");
                            ObroVik.Projects.Common.Utilities.SaveDataItem(dpcaPath, dpcaImage);
                        }

                        if (multiLanguage) {
                            // LCID 3072 is always part of a multi-language set, so the neutral
                            // strings file is written too. The check is a substring test on the
                            // whole list.
                            if (!culturesInfo.Contains("3072")) {
                                culturesInfo = string.Concat(culturesInfo, ",", "3072");
                            }

                            // For example, "1031,1033" becomes "1031,1033,3072" and produces
                            // StandardUI_de-DE.wxl, StandardUI_en-US.wxl and
                            // StandardUI_neutral.wxl. An empty list becomes ",3072", and its empty
                            // first entry produces nothing.
                            string[] cultures = culturesInfo.Split(',');
                            
                            string outputSourceDir = System.IO.Path.GetDirectoryName(setupFilePath);

                            foreach (string lcid in cultures) {

                                string fileContentStandardUI = string.Empty;
                                string outputStandardUIPath = string.Empty;

                                // Each supported LCID maps to one embedded strings resource and
                                // one .wxl file name; any other LCID falls to the default case.
                                switch (lcid) {
                                    case "3072":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_0;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_neutral.wxl");
                                        break;
                                    case "1028":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1028;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_zh-TW.wxl");
                                        break;
                                    case "1029":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1029;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_cs-CZ.wxl");
                                        break;
                                    case "1031":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1031;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_de-DE.wxl");
                                        break;
                                    case "1033":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1033;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_en-US.wxl");
                                        break;
                                    case "1036":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1036;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_fr-FR.wxl");
                                        break;
                                    case "1040":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1040;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_it-IT.wxl");
                                        break;
                                    case "1041":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1041;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_ja-JP.wxl");
                                        break;
                                    case "1042":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1042;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_ko-KR.wxl");
                                        break;
                                    case "1045":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1045;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_pl-PL.wxl");
                                        break;
                                    case "1046":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1046;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_pt-BR.wxl");
                                        break;
                                    case "1049":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1049;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_ru-RU.wxl");
                                        break;
                                    case "1055":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_1055;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_tr-TR.wxl");
                                        break;
                                    case "2052":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_2052;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_zh-CN.wxl");
                                        break;
                                    case "3082":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.Strings_3082;
                                        outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI_es-ES.wxl");
                                        break;
                                    // An unsupported LCID leaves both values empty, so no .wxl
                                    // file is written for it, and that is not reported.
                                    default:
                                        fileContentStandardUI = string.Empty;
                                        outputStandardUIPath = string.Empty;
                                        break;
                                }

                                // Localization files get the localization namespace, while the
                                // .wxs files below get the main schema namespace.
                                if (!string.IsNullOrEmpty(fileContentStandardUI)) {
                                    fileContentStandardUI = fileContentStandardUI.Replace("$WiXNamespace$", schemaLocalizationDeclaration);
                                    SaveAsUTF8(outputStandardUIPath, fileContentStandardUI);
                                }
                            }
                            
                            string standardUIPath;
                            string standardUIText;
                            // The dual-setup variant of the multi-language UI source is used when
                            // dual setup is checked; both are saved as StandardUI.wxs.
                            if (this.chkDualSetup.Checked) {
                                standardUIText = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_multilang_dual;
                            } else {
                                standardUIText = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_multilang;
                            }

                            standardUIText = standardUIText.Replace("$WiXNamespace$", schemaDeclaration);
                            standardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI.wxs");
                            SaveAsUTF8(standardUIPath, standardUIText);
                            
                            // vdwtool.exe is copied only when it exists under Redistributables,
                            // and its absence is skipped without a message.
                            string vdwToolPath = System.IO.Path.Combine(obdelixInstallDir, "Redistributables\\vdwtool.exe");
                            if (System.IO.File.Exists(vdwToolPath)) {
                                System.IO.File.Copy(vdwToolPath, System.IO.Path.Combine(outputResDir, "vdwtool.exe"));
                            }
                        } else {
                            //single language setup
                            if (this.chkDualSetup.Checked) {

                                string fileContentStandardUI = string.Empty;

                                string primaryLCID;
                                // The culture chosen in the combo box is used; at index 0 the LCID
                                // comes from the current UI culture through GetDefaultLCID.
                                if (this.cmbCultures.SelectedIndex != 0) {
                                    primaryLCID = GetLCIDByEnglishName((string)cmbCultures.SelectedItem).ToString();
                                } else {
                                    primaryLCID = GetDefaultLCID(System.Globalization.CultureInfo.CurrentUICulture);
                                }

                                // There is no default case, so an LCID without a matching resource
                                // leaves the text empty and no StandardUI.wxs is written.
                                switch (primaryLCID) {
                                    case "0":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_0;
                                        break;
                                    case "1028":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1028;
                                        break;
                                    case "1029":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1029;
                                        break;
                                    case "1031":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1031;
                                        break;
                                    case "1033":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1033;
                                        break;
                                    case "1036":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1036;
                                        break;
                                    case "1040":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1040;
                                        break;
                                    case "1041":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1041;
                                        break;
                                    case "1042":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1042;
                                        break;
                                    case "1045":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1045;
                                        break;
                                    case "1046":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1046;
                                        break;
                                    case "1049":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1049;
                                        break;
                                    case "1055":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_1055;
                                        break;
                                    case "2052":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_2052;
                                        break;
                                    case "3082":
                                        fileContentStandardUI = ObroVik.IE.Wizard.UIMultiLangResources.StandardUI_3082;
                                        break;
                                }

                                if (!string.IsNullOrEmpty(fileContentStandardUI)) {
                                    fileContentStandardUI = fileContentStandardUI.Replace("$WiXNamespace$", schemaDeclaration);
                                    
                                    string outputSourceDir = System.IO.Path.GetDirectoryName(setupFilePath);
                                    string outputStandardUIPath = System.IO.Path.Combine(outputSourceDir, "StandardUI.wxs");
                                    SaveAsUTF8(outputStandardUIPath, fileContentStandardUI);
                                }
                            }
                        }

                        
                    }
                }

                // The main setup file is written only after every template branch has finished,
                // with a UTF-8 byte order mark. For InstallShield 16 and up this is the .isproj
                // wrapper.
                SaveAsUTF8(setupFilePath, setupText);

                // For Oxygene MSI setups the primary output is registered as a dependency file in
                // the saved .vdproj.
                if (this.setupType == OBDELIXSetupType.MSI) {
                    if (this.projLang == OBDELIXProjectLang.Oxygene) {
                        this.AddDependencyFile(System.IO.Path.GetFileName(primaryOutputPath), System.IO.Path.GetDirectoryName(primaryOutputPath), setupFilePath);
                    }
                }

                // For MSI setups of languages other than J# and Oxygene, the broker app's outputs
                // are linked into the saved .vdproj, provided it has a primary output path.
                if (this.projLang != OBDELIXProjectLang.JSharp && this.projLang != OBDELIXProjectLang.Oxygene) {
                    if (this.setupType == OBDELIXSetupType.MSI) {
                        EnvDTE.ProjectItem brokerAppConfigItem = GetBrokerAppConfigItem();
                        if (brokerAppConfigItem != null) {
                            string brokerPath = GetPrimaryOutput(brokerAppConfigItem.ContainingProject);
                            if (!string.IsNullOrEmpty(brokerPath)) {
                                string brokerProjectGuid = GetProjectGuid(brokerAppConfigItem.ContainingProject);
                                // The output path is relative from the setup folder to the
                                // broker's output folder, plus the output file name.
                                string projectOutputPath = System.IO.Path.Combine(GetRelativeDirectory(System.IO.Path.GetDirectoryName(setupFilePath), System.IO.Path.GetDirectoryName(brokerPath)), System.IO.Path.GetFileName(brokerPath));
                                // The broker is added twice, once for the Built output group and
                                // once for LocalizedResourceDlls, both under the broker project's
                                // GUID.
                                this.AddProjectOutput(brokerProjectGuid, "Built", projectOutputPath, setupFilePath);
                                this.AddProjectOutput(brokerProjectGuid, "LocalizedResourceDlls", projectOutputPath, setupFilePath);
                                
                                // Only when the broker project's Kind equals this fixed GUID is
                                // its config file added, with the path taken relative to the
                                // config item's own folder.
                                if (brokerAppConfigItem.ContainingProject.Kind.Equals("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", StringComparison.InvariantCultureIgnoreCase)) {
                                    string subPath = GetRelativeDirectory(System.IO.Path.GetDirectoryName(setupFilePath), System.IO.Path.GetDirectoryName(brokerAppConfigItem.get_FileNames(0)));
                                    this.AddFileToVDPROJ(brokerAppConfigItem.Name, System.IO.Path.GetFileName(brokerPath) + ".config", subPath, setupFilePath);
                                }
                            }
                        }
                    }
                }

                // Passing false for Exclusive adds the new project to the open solution and does
                // not close the solution first.
                EnvDTE.Project setupProject = this.project.DTE.Solution.AddFromFile(setupFilePath, false);

                if (this.setupType == OBDELIXSetupType.MSI) {

                    DeployPluginsLib80.IVsdDeployable deploy = setupProject.Object as DeployPluginsLib80.IVsdDeployable;

                    // skipRefresh picks between two ways of refreshing an MSI project. For
                    // vsVersion "10.0" a postponed refresh worker is started together with a
                    // build. In every other case, or if that path throws, RefreshDependencies runs
                    // directly.
                    bool skipRefresh = true;
                    
                    if (Projects.Common.Utilities.CompareOBDELIXStrings(this.vsVersion, "10.0")) {
                        SetupWizardForm.PostponeSetupRefresh fixWorker = null;
                        
                        try {

                            skipRefresh = false;

                            // The worker is created before the build so it is already running when
                            // the build starts. It is disposed if the build call throws.
                            fixWorker = SetupWizardForm.PostponeSetupRefresh.Run(this, setupProject, setupFilePath);

                            // The last argument false means BuildProject does not wait for the
                            // build to finish, so control returns right away.
                            setupProject.DTE.Solution.SolutionBuild.BuildProject(setupProject.ConfigurationManager.ActiveConfiguration.ConfigurationName, setupProject.UniqueName, false);
                        } catch (Exception) {
                            skipRefresh = true;
                            if (fixWorker != null) {
                                fixWorker.Dispose();
                            }
                        }
                        // Once the worker and build have started without an exception, the method
                        // returns and RefreshDependencies is not called here.
                        if (!skipRefresh) {
                            return;
                        }
                    }

                    if (skipRefresh) {
                        RefreshDependencies(setupProject, setupFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Writes text as UTF-8 with a byte order mark. The buffer is three bytes longer than the
        /// encoded text: for example "abc" gives 6 bytes, EF BB BF 61 62 63, which are handed to
        /// SaveDataItem.
        /// </summary>
        private void SaveAsUTF8(string filePath, string text) {
            int byteCount = System.Text.Encoding.UTF8.GetByteCount(text);
            byte[] utf8Bytes = new byte[byteCount + 3];
            utf8Bytes[0] = 0xEF;
            utf8Bytes[1] = 0xBB;
            utf8Bytes[2] = 0xBF;
            // The encoded text is copied in after the three mark bytes, and byteCount is used as
            // the length, so the buffer is filled exactly.
            Array.Copy(System.Text.Encoding.UTF8.GetBytes(text), 0, utf8Bytes, 3, byteCount);
            ObroVik.Projects.Common.Utilities.SaveDataItem(filePath, utf8Bytes);
        }
    }
}

/*
 * Runs a modal three-page wizard that collects settings for a setup project built around a Visual
 * Studio project's compiled output. The static CreateSetupProject entry point checks that the
 * output file exists, shows the form and, on OK, hands the output path to the instance method of
 * the same name. The Load handler probes the registry for the MSI, InstallShield and WiX options
 * and selects the first one found. It then reads the output assembly's version and descriptive
 * attributes inside a temporary AppDomain, which is unloaded afterwards. DisplayPage, the two
 * button handlers and CheckState drive page navigation and gate the Create button.
 * ProcessMSISetupTemplate fills the $Token$ placeholders from the form fields and from values that
 * Load stores (assemblyVersion, imageRuntimeVersion, admin, vsVersion, projectContent).
 */
namespace ObroVik.SetupWizard
{
	#region Using Directives

	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Resources;
	using System.Reflection;
	using System.Security.Policy;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Text.RegularExpressions;
	using System.Xml;	
	using EnvDTE;
	using ObroVik.IE.SetupWizard;
	using ObroVik.Projects.Common;
	
	#endregion

	public partial class SetupWizardForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The dialog is shown owned by the DTE main window, and creation runs only when it returns
		/// OK. If the primary output file is missing, a warning is shown instead and no form is
		/// created. The msg value returned by GetPrimaryOutput is not used here.
		/// </summary>
		internal static void CreateSetupProject(Project project, uint targetFramework, IServiceProvider serviceProvider)
		{
			String msg;
			SetupWizardForm frmSetup = null;

			try
			{
				String outputPath = Registrator.GetPrimaryOutput(project, out msg);
				if (File.Exists(outputPath))
				{
					frmSetup = new SetupWizardForm(project, outputPath, serviceProvider);
					// Set before ShowDialog so the value is already in place when ShowDialog
					// raises the Load event.
					frmSetup.TargetFramework = (VSProjectTargetFramework) targetFramework;
					if (frmSetup.ShowDialog(DTEWindow.GetHandle(project.DTE)) == DialogResult.OK)
					{
						frmSetup.CreateSetupProject(outputPath);
					}
				}
				else
				{
					Utilities.MessageBox(DTEWindow.GetHandle(project.DTE), "The project is not built.\t\t", "ObroVik for Internet Explorer and .NET",
						MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
				}
			}
			finally
			{
				// frmSetup stays null when the output is missing or the constructor throws. The
				// form is closed and disposed even if CreateSetupProject throws.
				if (frmSetup != null)
				{
					frmSetup.Close();
					frmSetup.Dispose();
				}
			}
		}

		/// <summary>
		/// All setup steps run inside one try block. Any exception disables Create and every
		/// installer option and shows a message, which leaves the dialog usable only for
		/// cancelling. The inner exception's message is preferred because LoadAssemblyInfo wraps
		/// the real failure in an outer exception.
		/// </summary>
		private void SetupWizardForm_Load(object sender, System.EventArgs e)
		{
			Evidence evidence = null;
			AppDomain domain = null;
			AppDomain parentDomain = null;

			try
			{
				cmbBrokerProjects.Visible = true;
				lblBrokerProjects.Visible = true;
				chkDualSetup.Visible = false;
				lblDualSetup.Visible = false;

				// Grows the language list's height by 40 percent, e.g. a height of 150 gives 150 /
				// 100.0 * 40 = 60, so the new height is 210.
				chkLangList.Size = new System.Drawing.Size(chkLangList.Width, chkLangList.Height + (int)(chkLangList.Height / 100.0 * 40));

				pictureBox1.Image = SetupProject.SetupWizard;
				label8.Text = " Welcome to the ObroVik for Internet Explorer and .NET Setup Project Wizard ";

				infoPage.BorderStyle = BorderStyle.None;
				outputPage.BorderStyle = BorderStyle.None;
				multiLangPage.BorderStyle = BorderStyle.None;
				
				infoPage.Dock = DockStyle.Fill;
				outputPage.Dock = DockStyle.Fill;
				multiLangPage.Dock = DockStyle.Fill;

				// Runs before the project file is read from disk on the next lines. GetProjectGuid
				// and GetProjectToolsVersion later work only on this loaded XML copy.
				SaveSolution();

				projectContent = new XmlDocument();
				projectContent.Load(project.FullName);

				admin = IsAdmin();
				#region IsSetupAvailable
				vsVersion = project.DTE.RegistryRoot;
				// Path.GetFileName keeps the last backslash-separated segment, e.g.
				// "Software\Microsoft\VisualStudio\9.0" becomes "9.0". This version string is
				// inserted into every registry probe below.
				vsVersion = Path.GetFileName(vsVersion);
				MSI.Enabled = IsSetupAvailable(vsVersion);
				#endregion
				#region IsISInstalled
				InstallShield.Enabled = IsISInstalled(vsVersion, ref installShieldVersion);
				#endregion
				#region IsWiXInstalled
				WiX.Enabled = IsWiXInstalled(vsVersion, ref wixVersion);
				// Even when its package is found, WiX is switched off for C++ projects if
				// vsVersion matches "8.0" or "9.0".
				if ((Utilities.CompareOBDELIXStrings(vsVersion, "8.0") || Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) && projLang == OBDELIXProjectLang.CPP)
					WiX.Enabled = false;
				#endregion

				// The preference order is MSI, then InstallShield, then WiX. Each chosen option's
				// click handler is called directly, so it gets the same handling as a user click.
				if (MSI.Enabled)
				{
					MSI.Checked = true;
					MSI_Click(MSI, EventArgs.Empty);
				}
				else if (InstallShield.Enabled)
				{
					InstallShield.Checked = true;
					InstallShield_Click(InstallShield, EventArgs.Empty);
				}
				else if (WiX.Enabled)
				{
					WiX.Checked = true;
					WiX_Click(WiX, EventArgs.Empty);
				}

				// When no installer is available, the link is shown right-aligned with the title
				// box's right edge.
				if (!MSI.Enabled && !InstallShield.Enabled && !WiX.Enabled)
				{
					availableInstallersLink.Visible = true;
					availableInstallersLink.Location = new System.Drawing.Point(tbTitle.Right - availableInstallersLink.Width, availableInstallersLink.Top);
				}

				PopulateCultures();

				DisplayPage(1);

				string friendlyName = "adxiesetupwizard";
				string fileName = Path.GetFileNameWithoutExtension(assemblyPath);

				// While the proxy exists, every assembly resolve request in this domain is
				// answered with the assembly that holds SetupWizardForm. The handler is detached
				// again in finally.
				parentDomain = AppDomain.CurrentDomain;
				parentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

				// Passing null evidence gives the new domain the current domain's evidence.
				domain = AppDomain.CreateDomain(friendlyName, evidence);

				if (domain == null) throw new ApplicationException("Unable to create AppDomain for the Primary Output.");

				// Form derives from MarshalByRefObject, so the unwrapped object is a proxy and
				// every call on it runs inside the child domain.
				SetupWizardForm proxy = domain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(SetupWizardForm)).Location, typeof(SetupWizardForm).FullName) as SetupWizardForm;

				if (proxy != null)
				{
					Exception ex;
					string title, description;
					string company, productName;

					// Assembly.LoadFile therefore loads the primary output only into the child
					// domain. Only strings come back, and unloading the domain in finally releases
					// the assembly again.
					ex = proxy.LoadAssemblyInfo(assemblyPath, out assemblyVersion, out imageRuntimeVersion, out title, out description, out company, out productName);

					if (ex != null) throw ex;

					tbTitle.Text = title;
					tbDescription.Text = description;
					tbCompany.Text = company;
					tbProductName.Text = productName;

					// Index 0 is the default culture. ProcessMSISetupTemplate treats it as
					// "Default" with language id 0.
					if (cmbCultures.Items.Count > 0) cmbCultures.SelectedIndex = 0;
				
					// E.g. for project "MyAddin" at C:\Src\MyAddin\MyAddin.csproj, the output
					// directory becomes C:\Src\MyAddin\MyAddinSetup, combined with pathPostfix.
					tbFileName.Text = project.Name + "Setup" + this.filePostfix;
					tbOutputDir.Text = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), project.Name + "Setup");
					tbOutputDir.Text = System.IO.Path.Combine(tbOutputDir.Text, this.pathPostfix);
					folderBrowserDialog.SelectedPath = System.IO.Path.GetDirectoryName(project.FullName);
				}
				else
				{
					throw new ApplicationException("Unable to create proxy for the SetupWizardForm class.");
				}
			}
			catch (Exception ex)
			{
				btnCreate.Enabled = false;
				MSI.Enabled = false;
				InstallShield.Enabled = false;
				WiX.Enabled = false;

				if (ex.InnerException != null)
					MessageBox.Show(this, ex.InnerException.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
					MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Removing a new delegate instance works because delegates compare equal by target
				// and method, and the handler is static. The domain is unloaded whether or not the
				// proxy call succeeded.
				if (parentDomain != null) parentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				if (domain != null) AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// Ignores the requested name in args and always returns the assembly that holds
		/// SetupWizardForm.
		/// </summary>
		public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			return typeof(SetupWizardForm).Assembly;
		}

		/// <summary>
		/// Reports failure through its return value instead of throwing, so the caller in the other
		/// domain receives one wrapped exception. All out values start empty, so missing attributes
		/// or a failure leave empty strings.
		/// </summary>
		public Exception LoadAssemblyInfo(string filePath, out string version, out string imageRuntimeVersion, out string title, out string description, out string company, out string productName)
		{
			Assembly resultAssembly = null;

			version = string.Empty;
			imageRuntimeVersion = string.Empty;
			title = string.Empty;
			description = string.Empty;
			company = string.Empty;
			productName = string.Empty;

			try
			{
				resultAssembly = Assembly.LoadFile(filePath);

				version = resultAssembly.GetName().Version.Major.ToString() + "." + resultAssembly.GetName().Version.Minor.ToString() + "." + resultAssembly.GetName().Version.Build.ToString();
				imageRuntimeVersion = resultAssembly.ImageRuntimeVersion;

				object[] attributes = resultAssembly.GetCustomAttributes(true);
				// Only the title, description, product and company attributes are picked out.
				// Every other attribute is skipped.
				for (int i = 0; i < attributes.Length; i++)
				{
					Attribute att = (Attribute) attributes[i];

					if (att is System.Reflection.AssemblyTitleAttribute)
					{
						title = ((System.Reflection.AssemblyTitleAttribute) att).Title;
					}
					else
						if (att is System.Reflection.AssemblyDescriptionAttribute)
					{
						description = ((System.Reflection.AssemblyDescriptionAttribute) att).Description;
					}
					else
						if (att is System.Reflection.AssemblyProductAttribute)
					{
						productName = ((System.Reflection.AssemblyProductAttribute) att).Product;
					}
					else
						if (att is System.Reflection.AssemblyCompanyAttribute)
					{
						company = ((System.Reflection.AssemblyCompanyAttribute) att).Company;
					}
				}
			}
			catch (Exception ex)
			{
				// The original exception becomes the inner exception, and the Load handler
				// displays that inner message.
				return new Exception("The 'LoadAssemblyInfo' function failed.", ex);
			}
			finally
			{
				resultAssembly = null;
			}

			return null;
		}

		/// <summary>
		/// The combo box index is used as a position into projectPathList's keys, so the combo
		/// items must be in the same order as the list. Returns null when nothing is selected, the
		/// list is empty or the index is out of range.
		/// </summary>
		private ProjectItem GetBrokerAppConfigItem()
		{
			if (cmbBrokerProjects.SelectedIndex >= 0 && projectPathList.Count > 0)
			{
				if (cmbBrokerProjects.SelectedIndex < projectPathList.Count)
					return ((ProjectItem) projectPathList[projectPathList.GetKey(cmbBrokerProjects.SelectedIndex)]);
			}

			return null;
		}

		private void DisplayPage(int pageNumber)
		{
			// Asking for the page that is already active does nothing, including skipping the
			// CheckState call.
			if (activePage != pageNumber)
			{
				activePage = pageNumber;

				// Stays true for the whole switch, while controls are shown, hidden and selected,
				// so code that reads the flag can tell a page change is in progress.
				lockPopulateCultures = true;
				switch (activePage)
				{
					case 1:
						infoPage.Visible    = true;
						outputPage.Visible  = false;
						multiLangPage.Visible = false;

						btnCreate.Text      = "Next >";
						btnPrev.Enabled     = false;
						btnCreate.Enabled   = (MSI.Enabled || InstallShield.Enabled) || WiX.Enabled;
						tbTitle.Select();
						
						CheckState();
						break;

					case 2:
						outputPage.Visible = true;
						infoPage.Visible   = false;
						multiLangPage.Visible = false;

						// Only the WiX option has a third page (languages), so the output page
						// becomes the last page for the other options.
						if (WiX.Checked)
							btnCreate.Text     = "Next >";
						else
							btnCreate.Text     = "Finish";
						btnPrev.Enabled    = true;
						tbFileName.Select();

						CheckState();
						break;

					case 3:
						multiLangPage.Visible = true;
						outputPage.Visible = false;
						infoPage.Visible = false;

						btnCreate.Text = "Finish";
						btnPrev.Enabled = true;

						// Selects the checked language that matches the culture chosen in the
						// combo box. The default entry at index 0 and unchecked items are skipped.
						if (cmbCultures.SelectedIndex > 0)
						{
							for (int i = 0; i < chkLangList.CheckedIndices.Count; i++)
							{
								int index = chkLangList.CheckedIndices[i];
								if ((string) chkLangList.Items[index] == (string) cmbCultures.SelectedItem)
								{
									chkLangList.SelectedIndex = index;
									break;
								}
							}
						}

						chkLangList.Select();

						CheckState();
						break;
				}
				lockPopulateCultures = false;
			}
		}

		private void tbBrowse_Click(object sender, System.EventArgs e)
		{
			if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
				tbOutputDir.Text = folderBrowserDialog.SelectedPath;
		}

		/// <summary>
		/// Two package keys are probed in order, and the second is read only when the first gives
		/// no existing file. A ProductName containing " express " (lower-cased, with the spaces) is
		/// rejected. ProductVersion defaults to "10" when the value is absent.
		/// </summary>
		private bool IsISInstalled(string vsVersion, ref int version)
		{
			bool res = false;

			string productString = String.Empty;

			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "\\Packages\\{AE39794B-B2C0-4242-B922-A14BD0BD41C1}", false))
			{
				if (key.CurrentKey != null)
				{
					String path = (String) key.CurrentKey.GetValue("InprocServer32", String.Empty);
					if (!String.IsNullOrEmpty(path))
					{
						String name = (String) key.CurrentKey.GetValue("ProductName", String.Empty);
						if (!String.IsNullOrEmpty(name) && !name.ToLowerInvariant().Contains(" express "))
						{
							res = File.Exists(path);
							productString = (String) key.CurrentKey.GetValue("ProductVersion", "10");
						}
					}
				}
			}

			if (!res)
			{
				using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "\\Packages\\{CAFFC347-45B6-474A-9AD5-3103CEEFD7D0}", false))
				{
					if (key.CurrentKey != null)
					{
						String path = (String) key.CurrentKey.GetValue("InprocServer32", String.Empty);
						if (!String.IsNullOrEmpty(path))
						{
							String name = (String) key.CurrentKey.GetValue("ProductName", String.Empty);
							if (!String.IsNullOrEmpty(name) && !name.ToLowerInvariant().Contains(" express "))
							{
								res = File.Exists(path);
								productString = (String) key.CurrentKey.GetValue("ProductVersion", "10");
							}
						}
					}
				}
			}

			// Parses the major number from the text before the first dot, e.g. "12.0.58" gives 12.
			// This happens whenever a product name matched, even if the file was missing. Text
			// that is not numeric is ignored and leaves version unchanged.
			if (!String.IsNullOrEmpty(productString))
			{
				try
				{
					String[] versionValues = productString.Split('.');
					if (versionValues.Length > 0) version = Convert.ToInt32(versionValues[0]);
				}
				catch {}
			}

			return res;
		}

		/// <summary>
		/// Returns true only when the package key exists, its InprocServer32 value is non-empty and
		/// that file exists.
		/// </summary>
		private bool IsISInstalledLE(string vsVersion)
		{
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "\\Packages\\{0743BEE2-585D-413C-A129-73A561DBA1DC}", false))
			{
				if (key.CurrentKey != null)
				{
					String path = (String) key.CurrentKey.GetValue("InprocServer32", String.Empty);
					if (!String.IsNullOrEmpty(path))
					{
						return File.Exists(path);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only checks that the Package value is non-empty. Unlike the other probes, it does not
		/// check that the file exists. Registry errors are swallowed and give false.
		/// </summary>
		private bool IsSetupAvailable(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{54435603-DBB4-11D2-8724-00A0C9A8B90C}", false))
				{
					if (key.CurrentKey != null)
					{
						String path = (String) key.CurrentKey.GetValue("Package", String.Empty);
						if (!String.IsNullOrEmpty(path)) return true;
					}
				}
			}
			catch { }

			return false;
		}

		/// <summary>
		/// Probes three locations in order: the machine-wide package key, then the same package
		/// under the per-user "_Config" hive, then a second package under that hive. Each requires
		/// an existing CodeBase file, and ProductVersion defaults to "3.0".
		/// </summary>
		private bool IsWiXInstalled(string vsVersion, ref int wixMajorVersion)
		{
			bool res = false;
			string productString = String.Empty;

			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "\\Packages\\{E0EE8E7D-F498-459E-9E90-2B3D73124AD5}", false))
			{
				if (key.CurrentKey != null)
				{
					String path = (String)key.CurrentKey.GetValue("CodeBase", String.Empty);
					if(!String.IsNullOrEmpty(path))
					{
						productString = (String)key.CurrentKey.GetValue("ProductVersion", "3.0");
						res = File.Exists(path) && (!String.IsNullOrEmpty(productString));
					}
				}
			}

			if (!res)
			{
				using (OBDELIXRegistry cu = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "_Config\\Packages\\{E0EE8E7D-F498-459E-9E90-2B3D73124AD5}", false))
				{
					if (cu.CurrentKey != null)
					{
						String path = (String)cu.CurrentKey.GetValue("CodeBase", String.Empty);
						if(!String.IsNullOrEmpty(path))
						{
							productString = (String)cu.CurrentKey.GetValue("ProductVersion", "3.0");
							res = File.Exists(path) && (!String.IsNullOrEmpty(productString));
						}
					}
				}
			}

			if (!res)
			{
				using (OBDELIXRegistry cu = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\" + vsVersion + "_Config\\Packages\\{F6DA3055-95AC-4CC6-8B24-748198CAC4DF}", false))
				{
					if (cu.CurrentKey != null)
					{
						String path = (String)cu.CurrentKey.GetValue("CodeBase", String.Empty);
						if(!String.IsNullOrEmpty(path))
						{
							productString = (String)cu.CurrentKey.GetValue("ProductVersion", "3.0");
							res = File.Exists(path) && (!String.IsNullOrEmpty(productString));
						}
					}
				}
			}

			// res is reset, so a major version below 3 or a version that is not numeric gives
			// false, e.g. "3.5.2519.0" gives true and "2.0" gives false. wixMajorVersion is still
			// assigned whenever the parse succeeds.
			if (res)
			{
				res = false;
				try
				{
					String[] versionValues = productString.Split('.');
					if (versionValues.Length > 0)
					{
						wixMajorVersion = Convert.ToInt32(versionValues[0]);
						if (wixMajorVersion >= 3) res = true;
					}
				}
				catch {}
			}

			return res;
		}

		private void CheckState()
		{
			// A field containing only spaces counts as filled here. CheckProjectPath later trims
			// and validates the values.
			if (!( (tbFileName.Text == String.Empty) || (tbOutputDir.Text == String.Empty) || (tbProductName.Text == String.Empty) ))
			{
				btnCreate.Enabled = (MSI.Enabled || InstallShield.Enabled) || WiX.Enabled;
			}
			else
			{
				btnCreate.Enabled = false;
			}
		}

		private void tbFileName_TextChanged(object sender, System.EventArgs e)
		{
			CheckState ();		
		}

		private void tbOutputDir_TextChanged(object sender, System.EventArgs e)
		{
			CheckState ();		
		}

		/// <summary>
		/// Advances from page 1 to page 2. Page 2 validates the path first and then goes to the
		/// languages page for WiX or finishes otherwise. The OK result is what makes the static
		/// CreateSetupProject continue with creation.
		/// </summary>
		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			if (this.activePage == 3)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
			else if (this.activePage == 2)
			{
				if (this.CheckProjectPath() == true)
				{
					if(WiX.Checked)
					{
						DisplayPage(3);
					}
					else
					{
						DialogResult = DialogResult.OK;
						Close();
					}
				}
			}
			else
			{
				DisplayPage(2);
			}
		}

		private bool IsValidFileName(string path)
		{
			// Rejects names that are a reserved device name (PRN, AUX, CLOCK$, NUL, CON, COMn,
			// LPTn), with or without an extension. It also rejects any name starting with a dot,
			// control characters, and backslash, ? * : " ; | and /. An empty name fails because at
			// least one character is required. Matching is case-sensitive.
			string pattern = @"^(?!^(PRN|AUX|CLOCK\$|NUL|CON|COM\d|LPT\d|\..*)(\..+)?$)[^\x00-\x1f\\?*:\"";|/]+$";
			return Regex.IsMatch(path, pattern, RegexOptions.CultureInvariant);
		}

		private bool IsValidPath(string path)
		{
			// An empty path passes this check.
			char[] invalidChars = Path.GetInvalidPathChars();
			return path.IndexOfAny(invalidChars) < 0;
		}

		private bool CheckProjectPath()
		{
			try
			{
				String fileName = tbFileName.Text.Trim();
				String outputDir = tbOutputDir.Text.Trim();
				
				if (!IsValidFileName(fileName)) throw new ArgumentException("The file name contains one or more invalid characters.");
				if (!IsValidPath(outputDir)) throw new ArgumentException("The output directory contains one or more invalid characters.");

				// Path.Combine throws ArgumentException on bad characters, which the general catch
				// reports. A relative directory such as "Setup\out" makes the Uri constructor
				// throw UriFormatException, so only absolute paths such as C:\x\y pass.
				String fullName = Path.Combine(outputDir, fileName);
				Uri uri = new Uri(fullName);

				if (!uri.IsFile) throw new ArgumentException("The project path is not well-formed.");
			}
			catch (UriFormatException)
			{
				MessageBox.Show(this, "The output directory path is not well-formed.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			catch (System.Exception e)
			{
				MessageBox.Show(this, e.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Goes from page 3 back to page 2, and from any other page to page 1.
		/// </summary>
		private void btnPrev_Click(object sender, System.EventArgs e)
		{
			if (activePage == 3)
			{
				DisplayPage(2);
			}
			else
			{
				DisplayPage(1);
			}
		}

		private string GetProjectGuid()
		{
			// Looks first for an MSBuild-style ProjectGuid element and returns its text. Otherwise
			// it falls back to the ProjectGUID attribute of an older VisualStudioProject root, and
			// returns empty when neither is present.
			XmlNodeList nodeList = projectContent.GetElementsByTagName("ProjectGuid");
			XmlNode node;
			if (nodeList != null && nodeList.Count > 0)
			{
				node = nodeList[0];
				return node.FirstChild.Value;
			}
			else
			{
				nodeList = projectContent.GetElementsByTagName("VisualStudioProject");
				
				if (nodeList != null && nodeList.Count > 0)
				{
					node = nodeList[0];
					XmlAttribute attr = node.Attributes["ProjectGUID"];
					if (attr != null)
						return attr.Value;
				}
				
				return string.Empty;
			}
		}

		private string GetProjectToolsVersion()
		{
			// Reads ToolsVersion from the first Project element and returns empty when the element
			// or the attribute is missing.
			XmlNodeList nodeList = projectContent.GetElementsByTagName("Project");
			if (nodeList != null && nodeList.Count > 0)
			{
				XmlAttribute attr = nodeList[0].Attributes["ToolsVersion"];
				if (attr != null)
					return attr.Value;
			}
			
			return string.Empty;
		}

		private int GetLCIDByEnglishName(string name)
		{
			int i;

			// The lookup table depends on the WiX choice. English names are compared
			// case-insensitively, and 1033 is returned when no entry matches.
			if (WiX.Checked)
			{
				for (i = 0; i < supportedWiXLocals.Length; i++)
					if (supportedWiXLocals[i].EnglishName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return supportedWiXLocals[i].LCID;
			}
			else
			{
				for (i = 0; i < supportedVSLocals.Length; i++)
					if (supportedVSLocals[i].EnglishName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return supportedVSLocals[i].LCID;
			}
			return 1033;
		}

		private string GetShortNameByEnglishName(string name)
		{
			int i;

			// Unlike GetLCIDByEnglishName, the WiX table is used only when the WiX option is also
			// visible. Returns an empty string when no entry matches.
			if (WiX.Visible && WiX.Checked)
			{
				for (i = 0; i < supportedWiXLocals.Length; i++)
					if (supportedWiXLocals[i].EnglishName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return supportedWiXLocals[i].Name;
			}
			else
			{
				for (i = 0; i < supportedVSLocals.Length; i++)
					if (supportedVSLocals[i].EnglishName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return supportedVSLocals[i].Name;
			}
			return String.Empty;
		}

		private void ProcessMSISetupTemplate(string targetFramework, string obdelixInstallDir, string primaryOutputPath, string patchPath, string projectGuid, string upgradeGuid, ref string setupText)
		{
			// Rewrites setupText in place by replacing each $Token$ placeholder.
			// supportedVSCodePages is indexed by the combo box position, so it must line up with
			// the culture items, index 0 included.
			String locName = (cmbCultures.SelectedIndex == 0) ? "Default" : (string)cmbCultures.SelectedItem;

			// A trailing ".vdproj" is removed, e.g. "MySetup.vdproj" becomes "MySetup".
			if (tbFileName.Text.EndsWith(".vdproj"))
				setupText = setupText.Replace("$ProjectName$", Path.GetFileNameWithoutExtension(tbFileName.Text));
			else
				setupText = setupText.Replace("$ProjectName$", tbFileName.Text);
			setupText = setupText.Replace("$ProductVersion$", this.assemblyVersion);
			// Fixed at "800" whatever vsVersion was detected.
			setupText = setupText.Replace("$VSVersion$", "800");
			string languageId = (cmbCultures.SelectedIndex == 0) ? "0" :
				(GetLCIDByEnglishName((string)cmbCultures.SelectedItem)).ToString();
			setupText = setupText.Replace("$LanguageId$", languageId);
			setupText = setupText.Replace("$CodePage$", supportedVSCodePages[cmbCultures.SelectedIndex].ToString());
			string outputProjectGuid = GetProjectGuid();
			setupText = setupText.Replace("$OutputProjectGuid$", outputProjectGuid);
			setupText = setupText.Replace("$privileges$", admin ? "admin" : "user");
			// Backslashes are doubled so each path is written with escaped separators, e.g.
			// C:\a\b.dll becomes C:\\a\\b.dll.
			setupText = setupText.Replace("$OutputDllName$", Path.GetFileName(assemblyPath).Replace("\\", "\\\\"));
			setupText = setupText.Replace("$OBDELIXLoaderDir$", Path.Combine(Path.GetDirectoryName(project.FullName), "Loader").Replace("\\", "\\\\"));
			setupText = setupText.Replace("$SourcePath$", assemblyPath.Replace("\\", "\\\\"));
			if (tbFileName.Text.EndsWith(".vdproj"))
				setupText = setupText.Replace("$SetupFileName$", Path.GetFileNameWithoutExtension(tbFileName.Text));
			else
				setupText = setupText.Replace("$SetupFileName$", tbFileName.Text);
			setupText = setupText.Replace("$OBDELIXRedistributablesDir$", Path.Combine(obdelixInstallDir, "Redistributables").Replace("\\", "\\\\"));
			setupText = setupText.Replace("$RequiresElevation$", admin ? "TRUE" : "FALSE");
			//
			String loaderName = "adxloader.dll";
			String loader64Name = "adxloader64.dll";
			String outputFile = Path.GetFileNameWithoutExtension(primaryOutputPath);
			String loaderDesignDir = Path.Combine(Path.GetDirectoryName(project.FullName), "Loader");
			// When the generic loader file is absent from the project's Loader folder, the
			// per-output name is used instead, e.g. output "MyAddin.dll" gives
			// "adxloader.MyAddin.dll". The 32-bit and 64-bit names are checked independently.
			if (!File.Exists(Path.Combine(loaderDesignDir, loaderName))) loaderName = "adxloader." + outputFile + ".dll";
			if (!File.Exists(Path.Combine(loaderDesignDir, loader64Name))) loader64Name = "adxloader64." + outputFile + ".dll";
			//
			setupText = setupText.Replace("$LoaderName$", loaderName);
			setupText = setupText.Replace("$Loader64Name$", loader64Name);

			// For "10.0" a target moniker is written, e.g. "v4.0" gives
			// .NETFramework,Version=v4.0. Other versions write a plain version number instead.
			if (Utilities.CompareOBDELIXStrings(vsVersion, "10.0"))
			{
				setupText = setupText.Replace("$FrameworkVersion$", "\"FrameworkVersion\" = \"8:.NETFramework,Version=" + targetFramework + "\"");
			}
			else
			{
				// Starts from the runtime version without its "v", e.g. "v2.0.50727" becomes
				// "2.0.50727". It is refined from the registry only for targets other than v2.0.
				string frameworkVersion = this.imageRuntimeVersion.Replace("v", string.Empty);
				if (!targetFramework.StartsWith("v2.0"))
				{
					using (OBDELIXRegistry ndpKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false))
					{
						if (ndpKey.CurrentKey != null)
						{
							string[] subKeyNames = ndpKey.CurrentKey.GetSubKeyNames();
							for (int i = 0; i < subKeyNames.Length; i++)
							{
								// The first subkey whose name starts with the target is used, and
								// its Version value is cut to three parts, e.g. "3.5.30729.01"
								// gives "3.5.30729". The loop stops at that subkey even if no
								// version could be read from it.
								if (subKeyNames[i].StartsWith(targetFramework))
								{
									using (OBDELIXRegistry frameworkKey = OBDELIXRegistry.OpenSubKey(ndpKey, subKeyNames[i], false))
									{
										if (frameworkKey.CurrentKey != null)
										{
											string version = (string)frameworkKey.CurrentKey.GetValue("Version", string.Empty);
											if (!string.IsNullOrEmpty(version))
											{
												string[] versions = version.Split('.');
												if (versions.Length >= 3)
													frameworkVersion = versions[0] + "." + versions[1] + "." + versions[2];
											}
										}
									}
									break;
								}
							}
						}
					}
				}
				setupText = setupText.Replace("$FrameworkVersion$", "\"Version\" = \"8:" + frameworkVersion + "\"");
			}

			// An empty company falls back to "Default Company", which is used for both Author and
			// Manufacturer.
			string author = tbCompany.Text.Trim();
			if (string.IsNullOrEmpty(author)) author = "Default Company";

			setupText = setupText.Replace("$Author$", author);
			setupText = setupText.Replace("$Manufacturer$", author);
			setupText = setupText.Replace("$Description$", tbDescription.Text);
			setupText = setupText.Replace("$ProductName$", tbProductName.Text);
			setupText = setupText.Replace("$Title$", tbTitle.Text);
			setupText = setupText.Replace("$DetectNewerInstalledVersion$", "TRUE");
			setupText = setupText.Replace("$InstallAllUsers$", admin ? "TRUE" : "FALSE");
			patchPath = patchPath.Replace("\\", "\\\\");
			// Wraps the escaped patch path and the output macro in escaped quotes, e.g.
			// \"C:\\Tools\\p.exe\" \"$(BuiltOuputPath)\" /UAC=On /RunActionsAsInvoker=true for an
			// admin setup.
			string patchCommandLine = "\\\"" + patchPath + "\\\" \\\"$(BuiltOuputPath)\\\" " +
				(admin ? "/UAC=On " : "/UAC=Off ") + "/RunActionsAsInvoker=true";
			setupText = setupText.Replace("$PostBuildEvent$", patchCommandLine);
			setupText = setupText.Replace("$RemovePreviousVersions$", "TRUE");
			// Product and upgrade codes come from the caller. The package code reuses the GUID
			// read from the project file, the same value written for $OutputProjectGuid$.
			setupText = setupText.Replace("$ProductCode$", projectGuid);
			setupText = setupText.Replace("$UpgradeCode$", upgradeGuid);
			setupText = setupText.Replace("$PackageCode$", outputProjectGuid);
		}
	}
}

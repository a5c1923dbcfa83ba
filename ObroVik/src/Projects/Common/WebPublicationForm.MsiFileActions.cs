/*
 * Partial form code that drives the MSI publishing tab. Small dialog launchers (prerequisites,
 * preferences, custom actions, icon) copy form fields into a modal dialog and copy them back only
 * when the user presses OK. MsiOpenDatabase first resets every package-related field and
 * preference, then reads the chosen .msi through MsiInterop: summary information, then the
 * Property, Control, File and Component tables, and finally the saved publish options. After each
 * load, MsiCheckState and CheckMsiSHASelectorState refresh the UI. GetTempDir, UpdateStatusInfo
 * and SetUIState support the publish run by preparing a scratch folder, reporting progress and
 * locking or unlocking the tab's controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using EnvDTE;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Resources;
using ObroVik.MSI;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Xml.XPath;
using System.ComponentModel.Design;
using System.Security;

namespace ObroVik.Projects.Common
{
	public partial class WebPublicationForm : System.Windows.Forms.Form, IWin32Window, IApplicationContext
	{
		#region msiFile actions
		/// <summary>
		/// Fills the prerequisites dialog from the form's fields, shows it modally, and writes the
		/// install-source settings back through ref parameters and the list back into
		/// msiPrerequisitesList only on OK; Cancel leaves every field as it was.
		/// </summary>
		private void MsiOpenPrerequisites()
		{
			PrerequisitesForm dlg = null;

			try
			{
				dlg = new PrerequisitesForm(this.serviceProvider);
				dlg.SetPrerequisitesList(this.msiPrerequisitesList);
				dlg.SetInstallFrom(this.msiCreatePrerequisites
					, this.msiInstallFromVendor
					, this.msiInstallFromCustomLocation
					, this.msiPrerequisitesCustomLocation
					, this.msiBootstrapperPath);

				// The dialog gets the host IDE version and the runtime version of the built image
				// alongside the lists.
				dlg.DTEVersion = ((EnvDTE._DTE)this.project.DTE).Version;
				dlg.ImageRuntimeVersion = this.imageRuntimeVersion;
				// Language IDs 0 and 3072 both map to "en". Any other value goes through
				// CultureInfo.GetCultureInfo, so 1031 becomes "de-DE", while an ID unknown to .NET
				// throws and the finally still disposes the dialog.
				dlg.Culture = (msiLanguage == 3072
					|| msiLanguage == 0) ? "en"
					: System.Globalization.CultureInfo.GetCultureInfo(msiLanguage).Name;

				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					dlg.GetInstallFrom(ref this.msiCreatePrerequisites
						, ref this.msiInstallFromVendor
						, ref this.msiInstallFromCustomLocation
						, ref this.msiPrerequisitesCustomLocation
						, ref this.msiBootstrapperPath);

					dlg.GetPrerequisitesList(this.msiPrerequisitesList);
				}
			}
			finally
			{
				// The dialog is disposed whether ShowDialog returned or something above it threw.
				if (dlg != null)
					dlg.Dispose();
			}
		}

		/// <summary>
		/// Edits installer preferences and FTP settings in a modal dialog, copying them in before
		/// it opens and back out only when the result is OK.
		/// </summary>
		private void MsiOpenPreferences()
		{
			PreferencesForm dlg = null;

			try
			{
				dlg = new PreferencesForm();
				// The dialog shows "silent" checkboxes while the preferences store "show UI"
				// flags, so both values are negated here and again on the way back.
				dlg.ChkSilentInstall.Checked = !msiPreferences.showInstallUI;
				dlg.ChkSilentUninstall.Checked = !msiPreferences.showUninstallUI;
				dlg.WebPageTbx.Text = msiPreferences.webPage.Trim();
				dlg.ChkDownloaderWindow.Checked = msiPreferences.showDownloaderWindow;
				dlg.ChkShowAppsWarning.Checked = msiPreferences.showRunningApplicationsWarning;
				dlg.ChkSign.Checked = msiPreferences.sign;
				// The multi-language option can only be enabled for a package whose template
				// listed several languages, and it shows as checked only when both that flag and
				// the saved preference are true.
				dlg.ChkMultiLangPrerequisites.Checked = msiPreferences.multiLangSetup && msiMultiLangSetup;
				dlg.ChkMultiLangPrerequisites.Enabled = msiMultiLangSetup;

				// The FTP options are kept as the integers 1 and 0 rather than bools.
				dlg.ChkFTPAnonymous.Checked = ftpAnonimous == 1;
				dlg.ChkFTPPassive.Checked = ftpPassiveMode == 1;
				dlg.FTPUserNameTbx.Text = ftpUserName;
				if (!String.IsNullOrEmpty(ftpPassword))
					dlg.FTPPasswordTbx.Text = ftpPassword;

				String editions = String.Empty;
				// Builds a comma list of real editions by skipping combo entries that start with
				// "<". For example, the items "<All>", "Std" and "Pro" produce "Std,Pro".
				foreach (string item in msiEditionCmb.Items)
				{
					if (!item.StartsWith("<"))
					{
						if (!String.IsNullOrEmpty(editions))
							editions += ",";
						editions += item;
					}
				}

				dlg.SetEditions(msiEditionCmb.Text, msiPreferences.supportedEditions, editions);

				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					msiPreferences.showInstallUI = !dlg.ChkSilentInstall.Checked;
					msiPreferences.showUninstallUI = !dlg.ChkSilentUninstall.Checked;
					msiPreferences.webPage = dlg.WebPageTbx.Text.Trim();
					msiPreferences.showDownloaderWindow = dlg.ChkDownloaderWindow.Checked;
					msiPreferences.showRunningApplicationsWarning = dlg.ChkShowAppsWarning.Checked;
					msiPreferences.sign = dlg.ChkSign.Checked;
					msiPreferences.multiLangSetup = dlg.ChkMultiLangPrerequisites.Checked;
					msiPreferences.supportedEditions = dlg.SupportedEditions;
					ftpAnonimous = dlg.ChkFTPAnonymous.Checked ? 1 : 0;
					ftpPassiveMode = dlg.ChkFTPPassive.Checked ? 1 : 0;
					ftpUserName = dlg.FTPUserNameTbx.Text.Trim();
					// A password that is blank after trimming is stored as null, which is the same
					// value MsiOpenDatabase resets it to.
					ftpPassword = String.IsNullOrEmpty(dlg.FTPPasswordTbx.Text.Trim()) ? null : dlg.FTPPasswordTbx.Text.Trim();
				}
			}
			finally
			{
				if (dlg != null)
					dlg.Dispose();
			}
		}

		/// <summary>
		/// Edits the custom-action assembly and class name. The dropdown is seeded with only the
		/// currently saved class name, selected when present, and both values are trimmed on OK.
		/// </summary>
		private void MsiOpenCustomAction()
		{
			CustomActionsForm dlg = null;

			try
			{
				dlg = new CustomActionsForm(this);
				dlg.CAAssemblyText.Text = msiCAAssemblyText;
				dlg.CAClassNameDropDown.Items.Clear();
				if (!String.IsNullOrEmpty(msiCAClassNameDropDownText))
				{
					dlg.CAClassNameDropDown.Items.Add(msiCAClassNameDropDownText);
					dlg.CAClassNameDropDown.SelectedIndex = 0;
				}

				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					msiCAAssemblyText = dlg.CAAssemblyText.Text.Trim();
					msiCAClassNameDropDownText = dlg.CAClassNameDropDown.Text.Trim();
				}
			}
			finally
			{
				if (dlg != null)
					dlg.Dispose();
			}
		}

		private string GetCurrentIP()
		{
			return "127.0.0.1";
		}

		/// <summary>
		/// Copies the chosen icon path into the text box only when the user confirms the file
		/// dialog.
		/// </summary>
		private void MsiOpenIcon()
		{
			if (this.openIconDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.msiIconFileText.Text = this.openIconDialog.FileName;
			}
		}

		/// <summary>
		/// Loads package details from an .msi into the form. With silent true the file dialog is
		/// skipped and the path already in msiPathText is used. Every field is reset before
		/// anything is read, so values from a previously opened package cannot survive a partial
		/// read.
		/// </summary>
		private void MsiOpenDatabase(bool silent)
		{
			if (silent
				|| this.openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.msiUrlText.Text = String.Empty;
				this.msiLanguagesText = String.Empty;
				this.msiVersionText.Text = String.Empty;
				this.msiProductNameText.Text = String.Empty;
				this.msiCertFileText.Text = String.Empty;
				this.msiCertPwdText.Text = String.Empty;
				this.msiTimestampText.Text = String.Empty;
				this.msiTimestampSHA256Text.Text = String.Empty;
				this.msiVersion = String.Empty;

				// Default preferences for a freshly opened package. LoadPublishOptions, called
				// near the end of a successful read, may replace them with saved values.
				this.msiPreferences.showInstallUI = true;
				this.msiPreferences.showUninstallUI = false;
				this.msiPreferences.webPage = String.Empty;
				this.msiPreferences.showDownloaderWindow = true;
				this.msiPreferences.showRunningApplicationsWarning = true;
				this.msiPreferences.sign = false;
				this.msiPreferences.multiLangSetup = false;
				this.msiPreferences.supportedEditions = String.Empty;

				this.msiProductCodeText.Text = String.Empty;
				this.msiProductLanguages.Text = String.Empty;
				this.msiIconFileText.Text = String.Empty;
				this.msiPublishingLocationText.Text = String.Empty;
				this.msiMultiLangSetup = false;

				this.ftpUserName = String.Empty;
				this.ftpPassword = null;
				this.ftpPassiveMode = 0;
				this.ftpAnonimous = 0;

				// After a silent call the path box keeps its current contents, which are then
				// checked for existence like a dialog-chosen path.
				if (!silent)
					this.msiPathText.Text = this.openFileDialog.FileName.Trim();

				if (File.Exists(this.msiPathText.Text))
				{
					MsiError err;
					uint bufferSize;
					IntPtr view = IntPtr.Zero;
					IntPtr propertyView = IntPtr.Zero;
					IntPtr record = IntPtr.Zero;
					IntPtr dbHandle = IntPtr.Zero;
					IntPtr summaryInformationHandle = IntPtr.Zero;
					IntPtr controlView = IntPtr.Zero;
					IntPtr componentView = IntPtr.Zero;

					// Set before reading and not cleared in this method, so it stays true even
					// when the read below fails.
					this.msiFileWasBeingOpened = true;

					try
					{
						int returnValue = 0;
						int updatedCount = 0;
						// Shared 256-character buffer. Before each MsiInterop string call its
						// Length is reset to 0 and the in/out size variable is reset to its
						// capacity.
						StringBuilder temp = new StringBuilder(256);

						System.Runtime.InteropServices.ComTypes.FILETIME ft = new System.Runtime.InteropServices.ComTypes.FILETIME();
						VariantType vType = VariantType.Empty;

						// open database
						err = MsiInterop.MsiOpenDatabase(this.msiPathText.Text, MsiDbPersistMode.ReadOnly, out dbHandle);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						this.databasePath = this.msiPathText.Text;

						// open summary information
						err = MsiInterop.MsiGetSummaryInformation(dbHandle, null, 0, out summaryInformationHandle);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						#region read summary information

						// Each summary-information string read needs updatedCount set to the
						// buffer capacity, because the call overwrites it with the length actually
						// returned.
						returnValue = 0;
						vType = VariantType.LPStr;
						temp.Length = 0;
						updatedCount = temp.Capacity;

						// PID_REVNUMBER : get the product code
						err = MsiInterop.MsiSummaryInfoGetProperty(summaryInformationHandle,
							(uint)SummaryProperty.PIDSI_REVNUMBER, out vType, 
							out returnValue, out ft, temp, ref updatedCount);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// PID_AUTHOR : get product author
						temp.Length = 0;
						updatedCount = temp.Capacity;

						err = MsiInterop.MsiSummaryInfoGetProperty(summaryInformationHandle,
							(uint)SummaryProperty.PIDSI_AUTHOR, out vType,
							out returnValue, out ft, temp, ref updatedCount);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						this.msiProductAuthorText.Text = temp.ToString();

						// PID_COMMENTS : get product description
						temp.Length = 0;
						updatedCount = temp.Capacity;

						err = MsiInterop.MsiSummaryInfoGetProperty(summaryInformationHandle,
							(uint)SummaryProperty.PIDSI_COMMENTS, out vType,
							out returnValue, out ft, temp, ref updatedCount);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						this.msiDescription = temp.ToString();

						// PID_TEMPLATE : get template (language)
						temp.Length = 0;
						updatedCount = temp.Capacity;

						err = MsiInterop.MsiSummaryInfoGetProperty(summaryInformationHandle,
							(uint)SummaryProperty.PIDSI_TEMPLATE, out vType,
							out returnValue, out ft, temp, ref updatedCount);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// The template property has the form "platform;lang,lang". When it holds a
						// comma the setup counts as multi-language: the text before ";" is dropped
						// and IDs 0 and 3072 are filtered out. For example, "Intel;1033,0,1031"
						// shows "1033, 1031" and stores "1033,1031".
						this.msiLanguagesText = String.Empty;
						string templateLanguages = temp.ToString();

						if (templateLanguages.Contains(","))
						{
							this.msiMultiLangSetup = true;

							int separatorIndex = templateLanguages.IndexOf(";");
							if (separatorIndex >= 0)
								templateLanguages = templateLanguages.Substring(separatorIndex + 1);

							string[] languages = templateLanguages.Split(',');

							templateLanguages = String.Empty;
							foreach (string item in languages)
							{
								if (item != "0" && item != "3072")
								{
									if (!String.IsNullOrEmpty(templateLanguages))
										templateLanguages += ", ";
									templateLanguages += item;
								}
							}

							this.msiLanguagesText = templateLanguages.Replace(" ", String.Empty);
							this.msiProductLanguages.Text = templateLanguages;
						}

						// The elevation flag comes from the loader manifest in the project's
						// Loader folder, not from the package itself.
						string strManifest = Path.Combine(Path.GetDirectoryName(this.project.FullName), "Loader");
						strManifest = Path.Combine(strManifest, "adxloader.dll.manifest");
						this.elevation = IsAdminPrivileges(strManifest);

						// PID_CODEPAGE : get code page
						returnValue = 0;
						vType = VariantType.I2;
						err = MsiInterop.MsiSummaryInfoGetProperty(summaryInformationHandle,
							(uint)SummaryProperty.PIDSI_CODEPAGE, out vType,
							out returnValue, out ft, null,  ref updatedCount);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						this.msiCodepage = (ushort)returnValue;

						#endregion

						#region read Property table

						// open property table
						err = MsiInterop.MsiDatabaseOpenView(dbHandle, "SELECT * FROM Property"
							, out propertyView);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// execute view
						err = MsiInterop.MsiViewExecute(propertyView, IntPtr.Zero);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						try
						{
							// Scans every Property row, where column 1 is the property name and
							// column 2 its value, and keeps only the four names tested below.
							while (MsiInterop.MsiViewFetch(propertyView, ref record) == MsiError.NoError)
							{
								// get property name
								temp.Length = 0;
								bufferSize = (uint)temp.Capacity;
								err = MsiInterop.MsiRecordGetString(record, 1, temp, ref bufferSize);
								if (err != MsiError.NoError)
									throw new Win32Exception((int)err);

								// is the ProductName?
								if (Utilities.CompareOBDELIXStrings(temp.ToString(), "ProductName"))
								{
									// retrieve the product name
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									this.msiProductNameText.Text = temp.ToString();
								}
								// is the ProductCode?
								else if (Utilities.CompareOBDELIXStrings(temp.ToString(), "ProductCode"))
								{
									// retrieve the product code
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									this.msiProductCodeText.Text = temp.ToString();
								}
								// is the ProductVersion ?
								else if (Utilities.CompareOBDELIXStrings(temp.ToString(), "ProductVersion"))
								{
									// retrieve the version
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									this.msiVersionText.Text = temp.ToString();
									this.msiVersion = this.msiVersionText.Text;
								}
								// is the ProductLanguage ?
								else if (Utilities.CompareOBDELIXStrings(temp.ToString(), "ProductLanguage"))
								{
									// A language of 0 shows "Neutral". A positive language sets
									// the display text only when the template loop did not already
									// fill it, with 3072 also shown as "Neutral". msiLanguagesText
									// falls back to this single ID when no multi-language list was
									// found.
									this.msiLanguage = (ushort)MsiInterop.MsiRecordGetInteger(record, 2);
									if (msiLanguage > 0)
									{
										if (String.IsNullOrEmpty(this.msiProductLanguages.Text))
										{
											if (this.msiLanguage == 3072)
												this.msiProductLanguages.Text = "Neutral";
											else
												this.msiProductLanguages.Text = this.msiLanguage.ToString();
										}
									}
									else
									{
										this.msiLanguage = 0;
										this.msiProductLanguages.Text = "Neutral";
									}

									if (String.IsNullOrEmpty(this.msiLanguagesText))
										this.msiLanguagesText = msiLanguage.ToString();
								}
							}
						}
						finally
						{
							// Only the last fetched record handle is still open here, so it is the
							// one closed.
							if (record != IntPtr.Zero)
								MsiInterop.MsiCloseHandle(record);
						}

						#endregion

						#region read Control table

						// open control table
						err = MsiInterop.MsiDatabaseOpenView(
							dbHandle, "SELECT * FROM Control WHERE Type='PushButton'"
							, out controlView);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// execute view
						err = MsiInterop.MsiViewExecute(controlView, IntPtr.Zero);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						try
						{
							// Looks at push-button controls only. Column 2 is the control name and
							// column 10 its Text, and the first button whose name starts with
							// "Cancel" and has non-empty text supplies cancelText.
							while (MsiInterop.MsiViewFetch(controlView, ref record) == MsiError.NoError)
							{
								temp.Length = 0;
								bufferSize = (uint)temp.Capacity;
								err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
								if (err != MsiError.NoError)
									throw new Win32Exception((int)err);

								if (Utilities.IndexOfOBDELIXString(temp.ToString(), "Cancel") == 0)
								{
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 10, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									string item = temp.ToString();
									if (!String.IsNullOrEmpty(item))
									{
										// Removes "&" accelerator markers and any leading "{...}"
										// style prefix. For example, "{\Font}&Cancel" becomes
										// "Cancel".
										item = item.Replace("&", String.Empty);
										if (item.StartsWith("{", true, System.Globalization.CultureInfo.InvariantCulture))
										{
											int bracePos = item.LastIndexOf('}');
											item = item.Remove(0, bracePos + 1);
										}
										cancelText = item;
										break;
									}
								}
							}
						}
						finally
						{
							if (record != IntPtr.Zero)
								MsiInterop.MsiCloseHandle(record);
						}
						#endregion

						#region read File table

						// open File table
						err = MsiInterop.MsiDatabaseOpenView(dbHandle, "SELECT * FROM File"
							, out view);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// execute view
						err = MsiInterop.MsiViewExecute(view, IntPtr.Zero);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						string compId = String.Empty;

						try
						{
							string filename = Path.GetFileName(primaryOutput);

							// Finds the File row whose file name (column 3) ends with the primary
							// output's name, compared case-insensitively, and keeps its component
							// key from column 2. If several rows match, the last one wins, and if
							// none match compId stays empty.
							while (MsiInterop.MsiViewFetch(view, ref record) == MsiError.NoError)
							{
								// get File
								temp.Length = 0;
								bufferSize = (uint)temp.Capacity;
								err = MsiInterop.MsiRecordGetString(record, 3, temp, ref bufferSize);
								if (err != MsiError.NoError)
									throw new Win32Exception((int)err);

								if (temp.ToString().EndsWith(filename, true, System.Globalization.CultureInfo.InstalledUICulture))
								{
									// retrieve the component ID
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									compId = temp.ToString();
								}
							}
						}
						finally
						{
							if (record != IntPtr.Zero)
								MsiInterop.MsiCloseHandle(record);
						}
						#endregion

						#region read Component table
						// open Component table
						err = MsiInterop.MsiDatabaseOpenView(dbHandle, "SELECT * FROM Component"
							, out componentView);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						// execute view
						err = MsiInterop.MsiViewExecute(componentView, IntPtr.Zero);
						if (err != MsiError.NoError)
							throw new Win32Exception((int)err);

						try
						{
							// Matches that component key against column 1 of the Component table
							// and takes column 2, the component GUID, into componentId.
							while (MsiInterop.MsiViewFetch(componentView, ref record) == MsiError.NoError)
							{
								// get Component
								temp.Length = 0;
								bufferSize = (uint)temp.Capacity;
								err = MsiInterop.MsiRecordGetString(record, 1, temp, ref bufferSize);
								if (err != MsiError.NoError)
									throw new Win32Exception((int)err);

								if (Utilities.CompareOBDELIXStrings(temp.ToString(), compId))
								{
									// retrieve the component ID
									temp.Length = 0;
									bufferSize = (uint)temp.Capacity;
									err = MsiInterop.MsiRecordGetString(record, 2, temp, ref bufferSize);
									if (err != MsiError.NoError)
										throw new Win32Exception((int)err);

									this.componentId = temp.ToString();
								}
							}
						}
						finally
						{
							if (record != IntPtr.Zero)
								MsiInterop.MsiCloseHandle(record);
						}
						#endregion

						// The saved options are loaded only after the package has been read, so
						// values from the project's options file override the defaults set above.
						// An empty publishing location then falls back to ".\<publish
						// directory>\".
						string pubPath = ".\\" + this.msiPublishDirectoryName + "\\";
						string pPath = Path.GetDirectoryName(project.FileName);
						//Preferences
						this.LoadPublishOptions(Path.Combine(pPath, this.project.Name + this.msiConfigExtension));

						if (String.IsNullOrEmpty(this.msiPublishingLocationText.Text))
							this.msiPublishingLocationText.Text = pubPath;

						string pubLocation = this.msiPublishingLocationText.Text;
						string pubUrl = this.msiUrlText.Text;
						// An installation URL that points to the same path as the publishing
						// location is cleared.
						if (PathUtil.IsEqualPath(pubLocation, pubUrl))
							this.msiUrlText.Text = String.Empty;

					}
					catch(Exception e)
					{
						// Any interop failure, shown as a Win32Exception carrying the MSI error
						// code, is reported in a dialog and not rethrown. Fields read before the
						// failure keep their new values.
						OBDELIXExceptionManager.ShowDialog(this, e, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					finally
					{
						// cleanup
						this.MsiCheckState();
						this.CheckMsiSHASelectorState(false);

						if (componentView != IntPtr.Zero)
						{
							MsiInterop.MsiViewClose(componentView);
							MsiInterop.MsiCloseHandle(componentView);
						}

						if (view != IntPtr.Zero)
						{
							MsiInterop.MsiViewClose(view);
							MsiInterop.MsiCloseHandle(view);
						}

						if (controlView != IntPtr.Zero)
						{
							MsiInterop.MsiViewClose(controlView);
							MsiInterop.MsiCloseHandle(controlView);
						}

						if (propertyView != IntPtr.Zero)
						{
							MsiInterop.MsiViewClose(propertyView);
							MsiInterop.MsiCloseHandle(propertyView);
						}

						if (summaryInformationHandle != IntPtr.Zero)
							MsiInterop.MsiCloseHandle(summaryInformationHandle);

						if (dbHandle != IntPtr.Zero)
							MsiInterop.MsiCloseHandle(dbHandle);
					}
				}
				else
					MessageBox.Show(this, "The installer file '" + this.msiPathText.Text + "' doesn't exist.", "ObroVik for Internet Explorer and .NET",
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		#endregion

		/// <summary>
		/// Returns a "_temp" folder next to the project file, deleting any existing copy with its
		/// contents first so each call starts with an empty folder.
		/// </summary>
		private string GetTempDir() 
		{
			string systemTempDir = string.Empty;
			string tempDir = string.Empty;

			if (String.IsNullOrEmpty(tempDir))
			{
				tempDir = Path.GetDirectoryName(this.project.FullName);
				tempDir = Path.Combine(tempDir, "_temp");
				if (Directory.Exists(tempDir))
					SafelyDeleteDirectory(tempDir, true);
				if (!Directory.Exists(tempDir))
					Directory.CreateDirectory(tempDir);
			}
			return tempDir;
		}

		/// <summary>
		/// Does nothing unless the progress form, bar and label all exist. Update repaints the form
		/// at once, so the new text shows while long work runs on the UI thread. A percentage
		/// outside the bar's Minimum..Maximum makes the Value setter throw.
		/// </summary>
		private void UpdateStatusInfo(string text, int percentage)
		{
			if (this.progressForm != null && this.progressBar != null && this.progressLabel != null)
			{
				this.progressBar.Value = percentage;
				this.progressLabel.Text = text;
				this.progressForm.Update();
			}
		}

		/// <summary>
		/// Enables or disables every input and action control on the tab together, and records the
		/// locked state in msiUILocked as the inverse of state.
		/// </summary>
		private void SetUIState(bool state)
		{
			this.msiUILocked = !state;
			this.msiPathText.Enabled = state;
			this.msiPublishingLocationText.Enabled = state;
			this.msiUrlText.Enabled = state;
			this.msiIconFileText.Enabled = state;
			this.msiCertFileText.Enabled = state;
			this.msiCertPwdText.Enabled = state;
			this.msiTimestampText.Enabled = state;
			this.msiTimestampSHA256Text.Enabled = state;

			this.msiPathButton.Enabled = state;
			this.msiPublishingButton.Enabled = state;
			this.msiInstallationUrlButton.Enabled = state;
			this.msiIconFileButton.Enabled = state;
			this.msiNewCertFileButton.Enabled = state;

			this.msiPublishButton.Enabled = state;
			this.msiInstallButton.Enabled = state;
			this.msiUninstallButton.Enabled = state;
			this.msiPrerequisitesButton.Enabled = state;
			this.msiPreferencesButton.Enabled = state;
			this.msiMyPrerequisitesButton.Enabled = state;

			this.msiCloseButton.Enabled = state;
			this.msiCertFileButton.Enabled = state;
			this.msiCertStoreButton.Enabled = state;
			this.msiCustomActionsButton.Enabled = state;
			this.msiEditionCmb.Enabled = state;

			if (!state)
			{
				this.msiSHA1.Enabled = false;
				this.msiSHA256.Enabled = false;
			}
			else
			{
				// On unlock, SHA1 is always re-enabled while SHA256 follows the sha256Enabled
				// flag.
				this.msiSHA1.Enabled = true;
				this.msiSHA256.Enabled = this.sha256Enabled;
			}

		}
	}
}

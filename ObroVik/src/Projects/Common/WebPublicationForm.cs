/*
 * Drives a Windows Forms dialog for publishing an MSI package from a Visual Studio project,
 * recording the project, owner window and primary output it is given. On load it resets the
 * product labels, decides which signing-hash choices the OS allows, reads saved options from a
 * per-project ".publish" file and a registry setting, then posts itself a message to load the MSI
 * path if one was restored. On close it writes the options back to the same file. Buttons delegate
 * to the Msi* methods, and text changes rerun MsiCheckState. The certificate helpers turn a store
 * certificate into an "Issued To: …; Expiration Date: …" description and back.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using System.Reflection;
using EnvDTE;
using Microsoft.Win32;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Build.Tasks;

namespace ObroVik.Projects.Common {
	public partial class WebPublicationForm : Form, IWin32Window, ObroVik.Projects.Common.IApplicationContext
	{
		[DllImport("User32", CharSet = CharSet.Auto)]
		static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		/// <summary>
		/// The three resource-update imports are the Unicode ("W") entry points, taken by exact
		/// name so no A/W suffix lookup happens.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "BeginUpdateResourceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr BeginUpdateResource(string pFileName, bool bDeleteExistingResources);

		[DllImport("kernel32.dll", EntryPoint = "UpdateResourceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern bool UpdateResource(IntPtr hUpdate, IntPtr lpType, IntPtr lpName, ushort wLanguage, byte[] lpData, uint cbData);

		[DllImport("kernel32.dll", EntryPoint = "EndUpdateResourceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern bool EndUpdateResource(IntPtr hUpdate, bool fDiscard);

		const int WM_USER = 1024;
		/// <summary>
		/// Posted by PublishForm_Load to defer loading the MSI file named in msiPathText until the
		/// form is shown.
		/// </summary>
		const int WM_LOAD_MSI_FILE = 35591;

		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.OpenFileDialog openPfxDialog;
		private System.Windows.Forms.SaveFileDialog savePfxDialog;
		private System.Windows.Forms.OpenFileDialog openIconDialog;
		private System.Windows.Forms.Label pathLbl;
		private System.Windows.Forms.TextBox pathTbx;

		IWin32Window window = null;
		EnvDTE.Project project = null;
		private System.Windows.Forms.Label msiVersionText;
		private System.Windows.Forms.Label msiProductAuthorText;
		private System.Windows.Forms.Label msiProductCodeText;
		private System.Windows.Forms.Label msiProductNameText;
		private System.Windows.Forms.Label msiProjectAuthorLabel;
		private System.Windows.Forms.Label msiProductNameLabel;
		private System.Windows.Forms.Label msiVersionLabel;
		private System.Windows.Forms.Label msiProjectCodeLabel;
		private System.Windows.Forms.Button msiInstallationUrlButton;
		private System.Windows.Forms.Button msiUninstallButton;
		private System.Windows.Forms.Button msiPublishingButton;
		private System.Windows.Forms.Button msiInstallButton;
		private System.Windows.Forms.TextBox msiPublishingLocationText;
		private System.Windows.Forms.Label msiPublishingLocationLabel;
		private System.Windows.Forms.MaskedTextBox msiCertPwdText;
		private System.Windows.Forms.Button msiPrerequisitesButton;
		private System.Windows.Forms.Button msiIconFileButton;
		private System.Windows.Forms.Button msiPreferencesButton;
		private System.Windows.Forms.Label msiCertPwdLabel;
		private System.Windows.Forms.Button msiPublishButton;
		private System.Windows.Forms.Button msiCloseButton;
		private System.Windows.Forms.Button msiNewCertFileButton;
		private System.Windows.Forms.Button msiPathButton;
		private System.Windows.Forms.TextBox msiIconFileText;
		private System.Windows.Forms.TextBox msiPathText;
		private System.Windows.Forms.TextBox msiCertFileText;
		private System.Windows.Forms.Label msiPathLabel;
		private System.Windows.Forms.Button msiCertFileButton;
		private System.Windows.Forms.Label msiUrlLabel;
		private System.Windows.Forms.TextBox msiUrlText;
		private System.Windows.Forms.Label msiCertFileLabel;
		private System.Windows.Forms.Label msiIconFileLabel;
		private System.Windows.Forms.TextBox msiTimestampText;
		private System.Windows.Forms.Label msiTimestampLabel;
		private System.Windows.Forms.OpenFileDialog openCADialog;
		private System.Windows.Forms.Button msiCertStoreButton;
		private System.Windows.Forms.Button msiCustomActionsButton;
		private string msiPublishDirectoryName = "Publish";
		string primaryOutput = String.Empty;
		/// <summary>
		/// Appended to the project name to form the options file in the project folder that
		/// PublishForm_Load reads and PublishForm_FormClosing writes.
		/// </summary>
		string msiConfigExtension = ".publish";
		string msiBaseResourceName = "ObroVik.IE.Wizard";
		ObroVik.IE.Wizard.ADXIEPackage package = null;
		private int supportedApps = 0;
		bool msiUILocked = false;
		string imageRuntimeVersion = String.Empty;
		uint targetFramework = 0;
		string msiLanguagesText = String.Empty;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label msiLanguagesLabel;
		private System.Windows.Forms.Label msiProductLanguages;
		private System.IServiceProvider serviceProvider = null;
		private System.Windows.Forms.Label msiTimestampSHA256Label;
		private System.Windows.Forms.TextBox msiTimestampSHA256Text;
		private System.Windows.Forms.CheckBox msiSHA1;
		private System.Windows.Forms.CheckBox msiSHA256;
		private System.Windows.Forms.Button msiMyPrerequisitesButton;
		private System.Windows.Forms.Label msiEditionLabel;
		/// <summary>
		/// While true, msiEditionCmb_SelectedIndexChanged records nothing, so code can set the
		/// selection without it counting as the user's choice.
		/// </summary>
		bool lockEditionUpdate = false;
		/// <summary>
		/// -1 until an edition is recorded by msiEditionCmb_SelectedIndexChanged.
		/// </summary>
		int editionSelectedIndex = -1;
		private System.Windows.Forms.ComboBox msiEditionCmb;
		private System.ComponentModel.IContainer components = null;

		private ushort msiLanguage = 0;
		private string msiVersion = String.Empty;
		private ushort msiCodepage = 0;
		private string databasePath = String.Empty;
		private bool elevation = true;
		private ResourceManager resources = null;
		private SortedList msiPrerequisitesList = new SortedList();
		private bool msiInstallFromVendor = false;
		private bool msiCreatePrerequisites = false;
		private bool msiInstallFromCustomLocation = false;
		private bool msiMultiLangSetup = false;
		private string msiPrerequisitesCustomLocation = String.Empty;
		private string msiBootstrapperPath = String.Empty;
		private PreferencesData msiPreferences = new PreferencesData();
		private string componentId = String.Empty;
		private string ftpUserName = String.Empty;
		private string ftpPassword = null;
		private BackgroundWorker m_AsyncWorker = null;
		private BackgroundWorker msiPublishWorker = null;
		private Exception msiPublishException = null;
		private PublishProgressForm progressForm = null;
		private ProgressBar progressBar = null;
		private Label progressLabel = null;
		private string customActionFilePath = String.Empty;
		private string customActionClassName = String.Empty;
		private bool useUnmanagedDownloader = true;
		private StringResource downloaderStringResource = null;
		private string msiDescription = String.Empty;
		private string viAppName = String.Empty;
		private string downloaderFileName = String.Empty;
		private string msiCAAssemblyText = String.Empty;
		private string msiCAClassNameDropDownText = String.Empty;
		/// <summary>
		/// Cleared by PublishForm_Load on OS versions below 6.1, where the SHA256 checkbox is
		/// disabled and SHA1 is forced on.
		/// </summary>
		private bool sha256Enabled = true;
		/// <summary>
		/// Cleared on OS versions up to 6.1; when false, SHA1 and SHA256 are mutually exclusive
		/// instead of both selectable.
		/// </summary>
		private bool appendCertEnabled = true;
		/// <summary>
		/// Set while a SHA checkbox handler changes a Checked value, so the Checked change it
		/// causes does not re-enter either handler.
		/// </summary>
		private bool lockSHASelectors = false;
		private FtpWebRequest UploadFTPRequest = null;
		private FileStream UploadFileStream = null;
		private Stream UploadStream = null;
		private FileInfo UploadFileInfo = null;

		public WebPublicationForm(EnvDTE.Project project, IWin32Window window, string primaryOutput, System.IServiceProvider sp)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.window = window;
			this.project = project;
			this.primaryOutput = primaryOutput;
			this.serviceProvider = sp;
			// All three dialogs start in the folder holding the project file; project must be
			// non-null here.
			this.openFileDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);
			this.openPfxDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);
			this.openIconDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);
			// The caption gets the project name appended, e.g. "Publish" becomes "Publish -
			// MyAddin".
			this.Text += " - " + this.project.Name;
		}

		public int SupportedApps {
			get { return this.supportedApps; }
			set { this.supportedApps = value; }
		}

		/// <summary>
		/// Explicit implementation returns the owner window's handle, not this form's, so code that
		/// takes this form as an IWin32Window parents to the owner; this code uses base.Handle
		/// where it needs the form's own handle.
		/// </summary>
		IntPtr IWin32Window.Handle {
			get { return this.window.Handle; }
		}

		public ObroVik.IE.Wizard.ADXIEPackage Package {
			get { return this.package; }
			set { this.package = value; }
		}

		public string ImageRuntimeVersion {
			get { return this.imageRuntimeVersion; }
			set { this.imageRuntimeVersion = value; }
		}

		public uint TargetFramework {
			get { return this.targetFramework; }
			set { this.targetFramework = value; }
		}

		private void closeBtn_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void pathBtn_Click(object sender, EventArgs e) {
			MsiOpenDatabase(false);
		}

		private void publishBtn_Click(object sender, EventArgs e) {
			MsiPublish();
		}

		private void pathTbx_TextChanged(object sender, EventArgs e) {
			MsiCheckState();
		}

		private void urlTbx_TextChanged(object sender, EventArgs e) {
			MsiCheckState();
		}

		private void btnOpenPfx_Click(object sender, EventArgs e) {
			MsiOpenPfx();
		}

		private void btnNewPfx_Click(object sender, EventArgs e) {
			MsiNewPfx();
		}

		private void tbCertificate_TextChanged(object sender, EventArgs e) {
			MsiCheckState();
		}

		private void PublishForm_Load(object sender, EventArgs e) {
			this.msiProductNameText.Text = String.Empty;
			this.msiProductCodeText.Text = String.Empty;
			this.msiProductAuthorText.Text = String.Empty;
			this.msiVersionText.Text = String.Empty;
			this.msiProductLanguages.Text = String.Empty;
			try {
				this.msiEditionCmb.SelectedIndex = 0;
				// Major version below 6, or exactly 6.0, disables SHA256; e.g. 6.0 disables it
				// while 6.1 keeps it.
				if ((Environment.OSVersion.Version.Major < 6) || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 0)))
					this.sha256Enabled = false;
				// Uses <= 1, so 6.1 also disables appending a second signature, while 6.2 and
				// later keep it.
				if ((Environment.OSVersion.Version.Major < 6) || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor <= 1)))
					this.appendCertEnabled = false;
				this.msiSHA1.Enabled = true;
				this.msiSHA256.Enabled = this.sha256Enabled;
				resources = new ResourceManager("ObroVik.IE.Wizard.Publish.Resources", GetType().Assembly);
				string path = Path.GetDirectoryName(project.FileName);
				// Restores the options saved on close; any exception from here on skips the
				// remaining steps of the try block and is only shown in a message box.
				this.LoadLastOptions(Path.Combine(path, project.Name + msiConfigExtension));
#region UseUnmanagedDownloader
				using (OBDELIXRegistry userSettings = OBDELIXRegistry.CurrentUser.CreateKey(@"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\")) {
					if (userSettings.CurrentKey != null) {
						// Missing value defaults to 1; only exactly 1 selects the unmanaged
						// downloader, so 0 or any other number turns it off.
						int useUnmanaged = (int)userSettings.CurrentKey.GetValue("UseUnmanagedDownloader", 1);
						this.useUnmanagedDownloader = (useUnmanaged == 1);
					}
				}
#endregion
				this.CheckMsiSHASelectorState(true);
			}
			catch (Exception ex) {
				Utilities.MessageBox(this, ex.Message, ex.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
			}
			this.msiPathButton.Select();
			// Posting rather than loading inline lets Load finish and the form appear before the
			// MSI file is read.
			if (!String.IsNullOrEmpty(msiPathText.Text))
				PostMessage(base.Handle, WM_LOAD_MSI_FILE, IntPtr.Zero, IntPtr.Zero);
		}

		private void PublishForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Options are saved only when msiVersion is non-empty; otherwise nothing is written. A
			// save error is reported but does not cancel the close.
			if (!String.IsNullOrEmpty(this.msiVersion)) {
				try {
					string path = Path.GetDirectoryName(project.FileName);
					this.CreateMSIPublishOptions(Path.Combine(path, project.Name + msiConfigExtension));
				}
				catch (Exception ex) {
					MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return;
		}

		private void prerequisitesBtn_Click(object sender, EventArgs e) {
			MsiOpenPrerequisites();
		}

		private void preferencesBtn_Click(object sender, EventArgs e) {
			MsiOpenPreferences();
		}

		private void button1_Click(object sender, System.EventArgs e) {
			MsiOpenIcon();
		}

		private void msiPublishingLocationText_TextChanged(object sender, System.EventArgs e) {
			this.MsiCheckState();
		}

		private void msiPublishingButton_Click(object sender, System.EventArgs e) {
			// Obtains the shell's OLE service provider through Package, which must already be set;
			// if either lookup fails the click does nothing.
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = Package.GetServiceObject(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
			if (sp != null) {
				using (ObroVik.IE.Wizard.ServiceProvider serviceProvider = new ObroVik.IE.Wizard.ServiceProvider(sp)) {
					IVsWebConnectionDlgSvc wspsvc = serviceProvider.GetService(new Guid("{E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59}")) as IVsWebConnectionDlgSvc;
					if (wspsvc != null) {
						int fCancel = 1;
						int fChangedPath = 0;
						object objFtpConnectionInfo = null;
						String url = String.Empty;
						// On acceptance, fCancel comes back 0; the FTP credentials are copied only
						// when the dialog returned connection info, and the chosen URL replaces
						// the publishing location either way.
						wspsvc.WebConnectionDlg(28, out url, out fChangedPath, out objFtpConnectionInfo, out fCancel);
						if (fCancel == 0) {
							if (objFtpConnectionInfo != null) {
								IFTPConnectionInfo cinfo = objFtpConnectionInfo as IFTPConnectionInfo;
								if (cinfo != null) {
									cinfo.GetFtpConnectionInfo(out ftpUserName, out ftpPassword, out ftpAnonimous, out ftpPassiveMode);
								}
							}
							this.msiPublishingLocationText.Text = url;
						}
					}
				}
			}
		}

		private void msiInstallationUrlButton_Click(object sender, System.EventArgs e) {
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = Package.GetServiceObject(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
			if (sp != null) {
				using (ObroVik.IE.Wizard.ServiceProvider sProvider = new ObroVik.IE.Wizard.ServiceProvider(sp)) {
					IVsWebConnectionDlgSvc wspsvc = sProvider.GetService(new Guid("{E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59}")) as IVsWebConnectionDlgSvc;
					if (wspsvc != null) {
						int fCancel = 1;
						int fChangedPath = 0;
						object objFtpConnectionInfo = null;

						String url = String.Empty;
						// NoFtp limits this dialog to non-FTP locations, since the result becomes
						// the installation URL users download from.
						wspsvc.WebConnectionDlg((uint)BrowseFlags.NoFtp, out url, out fChangedPath, out objFtpConnectionInfo, out fCancel);
						if (fCancel == 0) {
							int indx = Utilities.IndexOfOBDELIXString(url, "//localhost");
							if (indx >= 0) {
								url = url.Substring(0, indx) + "//" + this.GetCurrentIP() + url.Substring(indx + 11);
							}
							this.msiUrlText.Text = url;
						}
					}
				}
			}
		}

		private void msiInstallButton_Click(object sender, System.EventArgs e) {
			this.MsiInstall();
		}

		private void msiUninstallButton_Click(object sender, System.EventArgs e) {
			this.MsiUninstall();
		}

		/// <summary>
		/// Returns true only when the ';'-separated text has both a non-empty "Issued To:" or
		/// "Issued By:" part and a non-empty "Expiration Date:" part, the form OpenCertStore
		/// produces; a later matching part overwrites an earlier one.
		/// </summary>
		bool IsCertificateStoreFormat(String certDescription) {
			String issuer = String.Empty;
			String expirationDate = String.Empty;
			String[] certParts = certDescription.Split(new Char[] { ';' });
			String trimPart;
			foreach (String p in certParts) {
				trimPart = p.Trim();
				if (trimPart.StartsWith("Issued By:", StringComparison.OrdinalIgnoreCase) || trimPart.StartsWith("Issued To:", StringComparison.OrdinalIgnoreCase)) {
					// 10 is the length of both "Issued By:" and "Issued To:", so the remainder
					// after the prefix is the name.
					issuer = trimPart.Substring(10).Trim();
				}
				else if (trimPart.StartsWith("Expiration Date:", StringComparison.OrdinalIgnoreCase)) {
					// 16 is the length of "Expiration Date:".
					expirationDate = trimPart.Substring(16).Trim();
				}
			}
			return (!String.IsNullOrEmpty(issuer) && !String.IsNullOrEmpty(expirationDate));
		}

		/// <summary>
		/// Looks in the current user's My store first, then Root. A certificate with no extensions
		/// is always a candidate. One with extensions must allow digital signature, carry the
		/// code-signing usage or the Authority Key Identifier. It matches when its friendly name (or CN, if there is none) and its
		/// expiration string both equal the description, ignoring case. Returns null without
		/// opening a store when the description has no issuer. When nothing matches, storeName is
		/// left as Root.
		/// </summary>
		X509Certificate2 GetCertificateByDescription(String certDescription, out StoreName storeName) {
			return StoreCertificates.GetCertificateByDescription(certDescription, out storeName);
		}

		/// <summary>
		/// Splits on separator except inside double quotes, keeping the quotes in the pieces; e.g.
		/// CN="A, B", O=C with ',' gives CN="A, B" and " O=C". Interior empty pieces are kept
		/// ("a,,b" gives "a", "", "b") but a trailing empty piece is dropped ("a," gives just "a").
		/// </summary>
		string[] SmartSplit(string text, char separator) {
			bool inQuotes = false;
			String s = String.Empty;
			List<String> result = new List<String>();
			foreach (Char c in text) {
				if (c == separator) {
					if (inQuotes)
						s += c;
					else {
						result.Add(s);
						s = String.Empty;
					}
				}
				else {
					if (c == '\"') inQuotes = !inQuotes;
					s += c;
				}
			}
			if (!String.IsNullOrEmpty(s))
				result.Add(s);
			return result.ToArray();
		}

		/// <summary>
		/// Shows a selection dialog over the code-signing candidates of one CurrentUser store and
		/// returns the chosen certificate's description, or the input unchanged when no certificate
		/// qualifies or the user cancels.
		/// </summary>
		string OpenCertStore(String currentCertDescription) {
			String certDescr = currentCertDescription;
			X509Certificate2 current = null;
			X509KeyUsageExtension keyUsage;
			X509EnhancedKeyUsageExtension enhancedUsage;
			X509Certificate2Collection filteredCerts = new X509Certificate2Collection();
			StoreName findCertInStore = StoreName.My;
			// With no issuer in the current description the My store is used; with one, the store
			// where that certificate is found is used, falling back to Root when it is not found.
			if (!String.IsNullOrEmpty(certDescr)) {
				int indx = certDescr.IndexOf("Issued To:", StringComparison.OrdinalIgnoreCase);
				if (indx == -1)
					indx = certDescr.IndexOf("Issued By:", StringComparison.OrdinalIgnoreCase);
				if (indx != -1) {
					StoreName storeName;
					if (GetCertificateByDescription(certDescr, out storeName) != null)
						findCertInStore = storeName;
					else
						findCertInStore = StoreName.Root;
				}
			}
			X509Store store = null;
			try {
				store = new X509Store(findCertInStore, StoreLocation.CurrentUser);
				// OpenExistingOnly makes Open throw rather than create the store if it does not
				// exist; the finally block still closes the store object.
				store.Open(OpenFlags.OpenExistingOnly);
				X509Certificate2Collection certs = store.Certificates;
				foreach (X509Certificate2 c in certs) {
					bool keepCert = true;
					// A certificate without extensions is kept; one with extensions is kept once
					// any single extension qualifies, and the loop stops at the first one that
					// does.
					if (c.Extensions.Count > 0) {
						keepCert = false;
						foreach (X509Extension ext in c.Extensions) {
							if (ext is X509KeyUsageExtension) {
								keyUsage = ext as X509KeyUsageExtension;
								if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
									keepCert = true;
							}
							else if (ext is X509EnhancedKeyUsageExtension) {
								enhancedUsage = ext as X509EnhancedKeyUsageExtension;
								foreach (Oid usage in enhancedUsage.EnhancedKeyUsages) {
									// Matches the code-signing enhanced usage either by its
									// friendly name or by its OID, since the friendly name can
									// vary with the OS language.
									if ((usage.FriendlyName == "Code Signing") || (usage.Value == "1.3.6.1.5.5.7.3.3"))
										keepCert = true;
								}
							}
							else if (ext.Oid.Value == "2.5.29.35") {
								keepCert = true;
							}
							if (keepCert)
								break;
						}
					}
					if (keepCert)
						filteredCerts.Add(c);
				}
				if (filteredCerts.Count > 0) {
					X509Certificate2Collection col = WinAPI.SelectFromCollection(filteredCerts, "Windows Security", "Select a certificate to sign your ClickOnce manifests", X509SelectionFlag.SingleSelection, base.Handle);
					if (col.Count > 0) {
						// SingleSelection means at most one certificate comes back, so only the
						// first element is read.
						IEnumerator colEnum = col.GetEnumerator();
						colEnum.MoveNext();
						current = colEnum.Current as X509Certificate2;
						bool shouldTrim = false;
						// The display name falls back from FriendlyName to the distinguished name
						// to Subject; when a CN= part exists it wins, so a friendly name with
						// commas and a CN part becomes just the CN value.
						String certName = current.FriendlyName;
						if (String.IsNullOrEmpty(certName) && (current.SubjectName != null))
							certName = current.SubjectName.Name;
						if (String.IsNullOrEmpty(certName))
							certName = current.Subject;
						if (!String.IsNullOrEmpty(certName)) {
							// Quotes mean a component may contain commas, so SmartSplit is used to
							// avoid splitting inside it; the quotes are removed after the CN value
							// is taken.
							shouldTrim = (certName.IndexOf("\"") >= 0);
							String[] fullCertName;
							if (shouldTrim)
								fullCertName = SmartSplit(certName, ',');
							else
								fullCertName = certName.Split(new Char[] { ',' });
							if (fullCertName.Length > 0) {
								foreach (String s in fullCertName) {
									String st = s.Trim();
									if (st.StartsWith("CN=")) {
										certName = st.Replace("CN=", String.Empty).Trim();
										break;
									}
								}
							}
						}
						if (shouldTrim)
							certName = certName.Replace("\"", String.Empty);
						// Builds the same format IsCertificateStoreFormat and
						// GetCertificateByDescription parse, so the choice can be found again
						// later.
						String descr = String.Format("Issued To: {0}; Expiration Date: {1}", certName, current.GetExpirationDateString());
						currentCertDescription = descr;
					}
				}
			}
			finally {
				if (store != null)
					store.Close();
			}
			return currentCertDescription;
		}

		private void msiCertStoreButton_Click(object sender, EventArgs e) {
			MsiOpenCertStore();
		}

		private void msiCustomActionsButton_Click(object sender, EventArgs e) {
			MsiOpenCustomAction();
		}

		bool msiFileWasBeingOpened = false;

		string cancelText = String.Empty;
		private int ftpPassiveMode = 0;
		private int ftpAnonimous = 0;

		private void msiSHA1_CheckedChanged(object sender, System.EventArgs e) {
			if (!this.lockSHASelectors) {
				this.lockSHASelectors = true;
				// Keeps at least one hash selected: unchecking SHA1 is undone unless SHA256 is
				// available, appending is allowed and SHA256 is checked. When appending is not
				// allowed, checking SHA1 clears SHA256, so the two behave as a pair of radio
				// buttons.
				if (this.msiSHA1.Checked) {
					if (this.sha256Enabled) {
						if (!this.appendCertEnabled) {
							if (this.msiSHA256.Checked)
								this.msiSHA256.Checked = false;
						}
					}
				}
				else {
					if (this.sha256Enabled) {
						if (!this.appendCertEnabled || !this.msiSHA256.Checked)
							this.msiSHA1.Checked = true;
					}
					else {
						// Without SHA256 support SHA1 can never be cleared.
						this.msiSHA1.Checked = true;
					}
				}
				this.lockSHASelectors = false;
			}
		}

		private void msiSHA256_CheckedChanged(object sender, System.EventArgs e) {
			if (!this.lockSHASelectors) {
				this.lockSHASelectors = true;
				// This branch does not test sha256Enabled, relying on the SHA256 checkbox being
				// disabled when SHA256 is unsupported.
				if (this.msiSHA256.Checked) {
					if (!this.appendCertEnabled) {
						if (this.msiSHA1.Checked)
							this.msiSHA1.Checked = false;
					}
				}
				else {
					if (this.sha256Enabled) {
						// Unchecking SHA256 is undone when appending is not allowed or SHA1 is not
						// checked, so the user switches to SHA1 by checking it rather than by
						// clearing SHA256.
						if (!this.appendCertEnabled || !this.msiSHA1.Checked)
							this.msiSHA256.Checked = true;
					}
				}
				this.lockSHASelectors = false;
			}
		}

		private void msiMyPrerequisitesButton_Click(object sender, System.EventArgs e) {
			MsiOpenMyPrerequisites();
		}

		private void msiEditionCmb_SelectedIndexChanged(object sender, System.EventArgs e) {
			// lockEditionUpdate lets code change the selection without it being recorded as the
			// user's choice. A choice in the dropped-down list is recorded when it is committed (Mono
			// raises this before SelectionChangeCommitted, which reads the edition recorded before),
			// and a command entry ("<New...>", "<Edit...>") is never recorded.
			if (!this.lockEditionUpdate && !this.msiEditionCmb.DroppedDown && !this.msiEditionCmb.Text.StartsWith("<")) {
				// Records the new index only when it differs from the one already held.
				if (!(this.editionSelectedIndex == this.msiEditionCmb.SelectedIndex)) {
					this.editionSelectedIndex = this.msiEditionCmb.SelectedIndex;
				}
			}
		}
	}
}

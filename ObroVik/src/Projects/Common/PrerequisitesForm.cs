using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The prerequisites of a published product, chosen from the bootstrapper packages
	/// (&lt;bootstrapper&gt;\Packages\*\product.xml), and where setup.exe installs them from. Made
	/// with the project's data instead of a service provider, it shows the packages of the
	/// bootstrapper folder with the cultures each one has ("My Prerequisites").
	/// </summary>
	internal class PrerequisitesForm : Form
	{
		private const string BootstrapperNamespace = "http://schemas.microsoft.com/developer/2004/01/bootstrapper";
		private readonly bool packagesView;
		private string dteVersion = String.Empty;
		private string imageRuntimeVersion = String.Empty;
		private string culture = "en";
		private string bootstrapperPath = String.Empty;
		/// <summary>
		/// Product code to display name. Checks are rebuilt from this map whenever the products are
		/// listed again.
		/// </summary>
		private SortedList chosen = new SortedList();

		private CheckBox chkCreateSetup;
		private CheckedListBox productsList;
		private RadioButton rbVendor;
		private RadioButton rbSameLocation;
		private RadioButton rbCustom;
		private TextBox tbCustomUrl;
		private TextBox tbBootstrapperPath;
		private ListView packagesList;

		/// <summary>
		/// This view is filled on Load because the bootstrapper path, culture and versions are set
		/// after construction.
		/// </summary>
		public PrerequisitesForm(System.IServiceProvider serviceProvider)
		{
			chkCreateSetup = new CheckBox();
			chkCreateSetup.Name = "chkCreateSetup";
			chkCreateSetup.Text = "Create setup program to install prerequisite components";
			chkCreateSetup.AutoSize = true;
			chkCreateSetup.Location = new Point(12, 12);
			chkCreateSetup.CheckedChanged += delegate { UpdateState(); };
			Label bootstrapperLabel = new Label();
			bootstrapperLabel.AutoSize = true;
			bootstrapperLabel.Location = new Point(12, 42);
			bootstrapperLabel.Text = "Bootstrapper folder:";
			tbBootstrapperPath = new TextBox();
			tbBootstrapperPath.Name = "tbBootstrapperPath";
			tbBootstrapperPath.Location = new Point(140, 39);
			tbBootstrapperPath.Size = new Size(300, 23);
			// A typed folder takes effect when focus leaves the box. The checks come back from
			// chosen, which changes only when the dialog closes with OK.
			tbBootstrapperPath.Leave += delegate { ListProducts(); };
			productsList = new CheckedListBox();
			productsList.Name = "productsList";
			productsList.CheckOnClick = true;
			productsList.Location = new Point(12, 70);
			productsList.Size = new Size(428, 150);
			rbVendor = NewRadio("rbVendor", "Download prerequisites from the component vendor's web site", 228);
			rbSameLocation = NewRadio("rbSameLocation", "Download prerequisites from the same location as my application", 252);
			rbCustom = NewRadio("rbCustom", "Download prerequisites from the following location:", 276);
			rbCustom.CheckedChanged += delegate { UpdateState(); };
			tbCustomUrl = new TextBox();
			tbCustomUrl.Name = "tbCustomUrl";
			tbCustomUrl.Location = new Point(30, 300);
			tbCustomUrl.Size = new Size(410, 23);
			Controls.AddRange(new Control[] { chkCreateSetup, bootstrapperLabel, tbBootstrapperPath, productsList, rbVendor, rbSameLocation, rbCustom, tbCustomUrl });
			AddButtons(336);
			Text = "Prerequisites";
			Load += delegate { ListProducts(); UpdateState(); };
		}

		/// <summary>
		/// Only the package list and buttons exist here. The choice controls stay null, so
		/// SetInstallFrom, GetInstallFrom and UpdateState need the other constructor.
		/// </summary>
		public PrerequisitesForm(string dteVersion, string projectName, string projectDirectory, string bootstrapperPath)
		{
			packagesView = true;
			this.dteVersion = dteVersion;
			this.bootstrapperPath = bootstrapperPath;
			packagesList = new ListView();
			packagesList.Name = "packagesList";
			packagesList.View = View.Details;
			packagesList.FullRowSelect = true;
			packagesList.Location = new Point(12, 12);
			packagesList.Size = new Size(428, 300);
			packagesList.Columns.Add("Package", 180);
			packagesList.Columns.Add("Cultures", 240);
			Controls.Add(packagesList);
			AddButtons(320);
			Text = "My Prerequisites - " + projectName;
			Load += delegate { ListPackages(); };
		}

		private RadioButton NewRadio(string name, string text, int y)
		{
			RadioButton radio = new RadioButton();
			radio.Name = name;
			radio.Text = text;
			radio.AutoSize = true;
			radio.Location = new Point(12, y);
			return radio;
		}

		private void AddButtons(int y)
		{
			Button btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new Point(284, y);
			Button btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(365, y);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(452, y + 36);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		public string DTEVersion
		{
			get { return dteVersion; }
			set { dteVersion = value; }
		}

		public string ImageRuntimeVersion
		{
			get { return imageRuntimeVersion; }
			set { imageRuntimeVersion = value; }
		}

		/// <summary>The culture whose package texts give the display names (falls back to "en").</summary>
		public string Culture
		{
			get { return culture; }
			set { culture = value; }
		}

		public void SetPrerequisitesList(SortedList list)
		{
			// A copy, so the caller's list stays untouched until GetPrerequisitesList.
			chosen = new SortedList(list);
		}

		/// <summary>Replaces the list's content with the checked products (code, display name).</summary>
		public void GetPrerequisitesList(SortedList list)
		{
			list.Clear();
			foreach (DictionaryEntry entry in chosen)
				list[entry.Key] = entry.Value;
		}

		public void SetInstallFrom(bool createSetup, bool fromVendor, bool fromCustomLocation, string customLocation, string bootstrapperPath)
		{
			chkCreateSetup.Checked = createSetup;
			rbVendor.Checked = fromVendor;
			// Exactly one radio ends up checked, and the vendor wins when both flags are set.
			rbCustom.Checked = !fromVendor && fromCustomLocation;
			rbSameLocation.Checked = !fromVendor && !fromCustomLocation;
			tbCustomUrl.Text = customLocation;
			this.bootstrapperPath = bootstrapperPath;
			tbBootstrapperPath.Text = bootstrapperPath;
		}

		public void GetInstallFrom(ref bool createSetup, ref bool fromVendor, ref bool fromCustomLocation, ref string customLocation, ref string bootstrapperPath)
		{
			createSetup = chkCreateSetup.Checked;
			fromVendor = rbVendor.Checked;
			fromCustomLocation = rbCustom.Checked;
			customLocation = tbCustomUrl.Text.Trim();
			bootstrapperPath = tbBootstrapperPath.Text.Trim();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only an OK close of the product view commits the checks; Cancel keeps the earlier
			// choice. Two folders with the same product code keep the name of the later folder.
			if (!packagesView && DialogResult == DialogResult.OK)
			{
				chosen.Clear();
				foreach (Product product in productsList.CheckedItems)
					chosen[product.Code] = product.DisplayName;
			}
			base.OnFormClosing(e);
		}

		private void UpdateState()
		{
			productsList.Enabled = chkCreateSetup.Checked;
			rbVendor.Enabled = rbSameLocation.Enabled = rbCustom.Enabled = chkCreateSetup.Checked;
			// The location box is usable only when setup creation is on and the custom source is
			// chosen.
			tbCustomUrl.Enabled = chkCreateSetup.Checked && rbCustom.Checked;
		}

		private string PackagesFolder(string path)
		{
			// An empty folder falls back to the one detected for the DTE and runtime versions. An
			// empty result means nothing is listed, since Directory.Exists is false for "".
			if (String.IsNullOrEmpty(path))
				path = Utilities.GetDetectedBootstrapperDirectory(dteVersion, imageRuntimeVersion);
			return String.IsNullOrEmpty(path) ? String.Empty : Path.Combine(path, "Packages");
		}

		private static string[] PackageFolders(string packages)
		{
			string[] dirs = Directory.GetDirectories(packages);
			// Sorted case-insensitively so the list order does not depend on the file system.
			Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
			return dirs;
		}

		private void ListProducts()
		{
			productsList.Items.Clear();
			string packages = PackagesFolder(tbBootstrapperPath.Text.Trim());
			if (Directory.Exists(packages))
				foreach (string dir in PackageFolders(packages))
				{
					Product product = Product.Read(dir, culture);
					// Folders without product.xml or a ProductCode give null and are skipped.
					if (product != null)
						productsList.Items.Add(product, chosen.ContainsKey(product.Code));
				}
		}

		/// <summary>Lists each package of the bootstrapper folder with the cultures it is made for.</summary>
		private void ListPackages()
		{
			packagesList.Items.Clear();
			string packages = PackagesFolder(bootstrapperPath);
			if (!Directory.Exists(packages))
				return;
			Engine engine = new Engine();
			foreach (string dir in PackageFolders(packages))
			{
				// Points Paths.Binaries at this folder before the shared engine is asked for its
				// cultures.
				Paths.Binaries = new DirectoryInfo(dir);
				string cultures = String.Empty;
				try
				{
					List<string> names = engine.InstalledCultures.ConvertAll(info => info.Name);
					names.Sort(StringComparer.OrdinalIgnoreCase);
					cultures = String.Join(", ", names.ToArray());
				}
				catch (CultureNotFoundException)
				{
					// A folder whose cultures cannot be resolved is shown with a marker instead of
					// ending the listing.
					cultures = "(not a package folder)";
				}
				packagesList.Items.Add(new ListViewItem(new string[] { Path.GetFileName(dir), cultures }));
			}
		}

		/// <summary>A bootstrapper package: its product code and the display name of one culture.</summary>
		private class Product
		{
			public string Code;
			public string DisplayName;

			public override string ToString()
			{
				return DisplayName;
			}

			public static Product Read(string dir, string culture)
			{
				string productFile = Path.Combine(dir, "product.xml");
				if (!File.Exists(productFile))
					return null;
				XmlDocument doc = new XmlDocument();
				doc.Load(productFile);
				string code = doc.DocumentElement.GetAttribute("ProductCode");
				if (String.IsNullOrEmpty(code))
					return null;
				Product product = new Product();
				product.Code = code;
				// The requested culture is tried first, then "en", then the bare code. For
				// example, culture "de" with only an en folder shows the English name.
				product.DisplayName = ReadDisplayName(Path.Combine(dir, culture)) ?? ReadDisplayName(Path.Combine(dir, "en")) ?? code;
				return product;
			}

			private static string ReadDisplayName(string cultureDir)
			{
				string packageFile = Path.Combine(cultureDir, "package.xml");
				if (!File.Exists(packageFile))
					return null;
				XmlDocument doc = new XmlDocument();
				doc.Load(packageFile);
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("b", BootstrapperNamespace);
				string key = doc.DocumentElement.GetAttribute("Name");
				// Apostrophes are removed so the name cannot close the quoted XPath literal.
				XmlNode text = doc.SelectSingleNode("/b:Package/b:Strings/b:String[@Name='" + key.Replace("'", String.Empty) + "']", ns);
				// No matching String gives null, so the caller moves on to the next fallback.
				return text != null ? text.InnerText.Trim() : null;
			}
		}
	}
}

namespace ObroVik.SetupWizard {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    partial class SetupWizardForm {
        #region State

        private Project project;
        private string assemblyPath;
        private XmlDocument projectContent;
        private IServiceProvider serviceProvider;
        private bool admin;
        private string vsVersion = string.Empty;
        private OBDELIXProjectLang projLang = OBDELIXProjectLang.CSharp;
        private OBDELIXSetupType setupType = OBDELIXSetupType.MSI;
        private int installShieldVersion;
        private int wixVersion;
        // Filled from the add-in assembly after the culture handlers have first run, so they start empty, never null.
        private string assemblyVersion = string.Empty;
        private string imageRuntimeVersion = string.Empty;
        private string filePostfix = string.Empty;
        private string pathPostfix = string.Empty;
        private int activePage;
        // Set until Load has shown the first page: the culture list is then filled once, and its
        // first entry chosen only when the add-in's version is known, which names the outputs.
        private bool lockPopulateCultures = true;
        private bool scanBrokerApps = true;
        private SortedList projectPathList = new SortedList();
        // The hex digits in the case Visual Studio writes project GUIDs, in order, to derive the upgrade code.
        private char[] hexSymbols = "0123456789ABCDEF".ToCharArray();

        // The languages a setup can be made in. Entry 0 stands for the "Default" item of the culture
        // combo; English is entry 3 of the Visual Studio list, the entry InstallShield is fixed to.
        private static readonly int[] vsLCIDs = { 0, 2052, 1028, 1033, 1029, 1031, 1036, 1040, 1041, 1042, 1045, 1046, 1049, 1055, 3082 };
        private static readonly int[] wixLCIDs = { 0, 1028, 1029, 1031, 1033, 1036, 1040, 1041, 1042, 1045, 1046, 1049, 1055, 2052, 3082 };
        private CultureInfo[] supportedVSLocals = GetLocals(vsLCIDs);
        private CultureInfo[] supportedWiXLocals = GetLocals(wixLCIDs);
        private int[] supportedVSCodePages = GetCodePages(vsLCIDs);
        private int[] supportedWiXCodePages = GetCodePages(wixLCIDs);

        internal VSProjectTargetFramework TargetFramework { get; set; }

        #endregion

        /// <summary>Used to create the helper that reads the add-in assembly in a child application domain.</summary>
        public SetupWizardForm() {
            InitializeComponent();
        }

        public SetupWizardForm(Project project, string assemblyPath, IServiceProvider serviceProvider) : this() {
            this.project = project;
            this.assemblyPath = assemblyPath;
            this.serviceProvider = serviceProvider;
            switch (project.Kind.ToUpperInvariant()) {
                case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": projLang = OBDELIXProjectLang.VB; break;
                case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": projLang = OBDELIXProjectLang.CPP; break;
                case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": projLang = OBDELIXProjectLang.JSharp; break;
                case "{656346D9-4656-40DA-A068-22D5425D4639}": projLang = OBDELIXProjectLang.Oxygene; break;
                default: projLang = OBDELIXProjectLang.CSharp; break;
            }
        }

        private static CultureInfo[] GetLocals(int[] lcids) {
            CultureInfo[] result = new CultureInfo[lcids.Length];
            for (int i = 0; i < lcids.Length; i++)
                result[i] = lcids[i] == 0 ? CultureInfo.InvariantCulture : new CultureInfo(lcids[i]);
            return result;
        }

        private static int[] GetCodePages(int[] lcids) {
            int[] result = new int[lcids.Length];
            for (int i = 0; i < lcids.Length; i++)
                result[i] = (lcids[i] == 0 ? new CultureInfo(1033) : new CultureInfo(lcids[i])).TextInfo.ANSICodePage;
            return result;
        }

        /// <summary>The projects loaded in the solution, one hierarchy each.</summary>
        private sealed class LoadedProjectList : IEnumerable<IVsHierarchy> {
            public SetupWizardForm owner;

            // The enumerator state the caller starts it in; enumeration always begins at the first project.
            public LoadedProjectList(int state) {
            }

            public IEnumerator<IVsHierarchy> GetEnumerator() {
                IVsSolution solution = (IVsSolution)owner.serviceProvider.GetService(typeof(SVsSolution));
                IEnumHierarchies hierarchies;
                Guid any = Guid.Empty;
                ErrorHandler.ThrowOnFailure(solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref any, out hierarchies));
                IVsHierarchy[] one = new IVsHierarchy[1];
                uint fetched;
                while (hierarchies.Next(1, one, out fetched) == VSConstants.S_OK && fetched == 1)
                    yield return one[0];
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }

        private partial class PostponeSetupRefresh {
            private PostponeSetupRefresh(SetupWizardForm owner, Project deplProject, string setupFile) {
                this.owner = owner;
                this.deplProject = deplProject;
                this.setupFile = setupFile;
                timer = new System.Windows.Forms.Timer();
                timer.Interval = 500;
                timer.Tick += new EventHandler(timer_Tick);
                events = owner.project.DTE.Events.BuildEvents;
                events.OnBuildProjConfigBegin += new _dispBuildEvents_OnBuildProjConfigBeginEventHandler(events_OnBuildProjConfigBegin);
            }

            public void Dispose() {
                if (disposed) return;
                disposed = true;
                timer.Enabled = false;
                timer.Dispose();
                events.OnBuildProjConfigBegin -= new _dispBuildEvents_OnBuildProjConfigBeginEventHandler(events_OnBuildProjConfigBegin);
                if (instance == this) instance = null;
            }
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.headerPanel = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.btnPrev = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.infoPage = new System.Windows.Forms.Panel();
            this.installerGroup = new System.Windows.Forms.GroupBox();
            this.MSI = new System.Windows.Forms.RadioButton();
            this.InstallShield = new System.Windows.Forms.RadioButton();
            this.InstallShieldLE = new System.Windows.Forms.RadioButton();
            this.WiX = new System.Windows.Forms.RadioButton();
            this.availableInstallersLink = new System.Windows.Forms.LinkLabel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.lblCompany = new System.Windows.Forms.Label();
            this.tbCompany = new System.Windows.Forms.TextBox();
            this.lblProductName = new System.Windows.Forms.Label();
            this.tbProductName = new System.Windows.Forms.TextBox();
            this.lblBrokerProjects = new System.Windows.Forms.Label();
            this.cmbBrokerProjects = new System.Windows.Forms.ComboBox();
            this.chkDualSetup = new System.Windows.Forms.CheckBox();
            this.lblDualSetup = new System.Windows.Forms.Label();
            this.outputPage = new System.Windows.Forms.Panel();
            this.lblFileName = new System.Windows.Forms.Label();
            this.tbFileName = new System.Windows.Forms.TextBox();
            this.lblOutputDir = new System.Windows.Forms.Label();
            this.tbOutputDir = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblCultures = new System.Windows.Forms.Label();
            this.cmbCultures = new System.Windows.Forms.ComboBox();
            this.multiLangPage = new System.Windows.Forms.Panel();
            this.lblLangList = new System.Windows.Forms.Label();
            this.chkLangList = new System.Windows.Forms.CheckedListBox();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            //
            // headerPanel
            //
            this.headerPanel.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Controls.Add(this.label8);
            this.headerPanel.Controls.Add(this.pictureBox1);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Size = new System.Drawing.Size(520, 60);
            this.pictureBox1.Location = new System.Drawing.Point(8, 6);
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.label8.Location = new System.Drawing.Point(64, 6);
            this.label8.Size = new System.Drawing.Size(448, 48);
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // buttonPanel
            //
            this.buttonPanel.Controls.Add(this.btnPrev);
            this.buttonPanel.Controls.Add(this.btnCreate);
            this.buttonPanel.Controls.Add(this.btnCancel);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Size = new System.Drawing.Size(520, 44);
            this.btnPrev.Location = new System.Drawing.Point(256, 10);
            this.btnPrev.Size = new System.Drawing.Size(80, 24);
            this.btnPrev.Text = "< Back";
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            this.btnCreate.Location = new System.Drawing.Point(342, 10);
            this.btnCreate.Size = new System.Drawing.Size(80, 24);
            this.btnCreate.Text = "Next >";
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(430, 10);
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.Text = "Cancel";
            //
            // infoPage: installer type, product details, broker project
            //
            this.infoPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.infoPage.Controls.Add(this.installerGroup);
            this.infoPage.Controls.Add(this.availableInstallersLink);
            this.infoPage.Controls.Add(this.lblTitle);
            this.infoPage.Controls.Add(this.tbTitle);
            this.infoPage.Controls.Add(this.lblDescription);
            this.infoPage.Controls.Add(this.tbDescription);
            this.infoPage.Controls.Add(this.lblCompany);
            this.infoPage.Controls.Add(this.tbCompany);
            this.infoPage.Controls.Add(this.lblProductName);
            this.infoPage.Controls.Add(this.tbProductName);
            this.infoPage.Controls.Add(this.lblBrokerProjects);
            this.infoPage.Controls.Add(this.cmbBrokerProjects);
            this.infoPage.Controls.Add(this.chkDualSetup);
            this.infoPage.Controls.Add(this.lblDualSetup);
            this.infoPage.Size = new System.Drawing.Size(520, 300);
            this.installerGroup.Controls.Add(this.MSI);
            this.installerGroup.Controls.Add(this.InstallShield);
            this.installerGroup.Controls.Add(this.InstallShieldLE);
            this.installerGroup.Controls.Add(this.WiX);
            this.installerGroup.Location = new System.Drawing.Point(12, 8);
            this.installerGroup.Size = new System.Drawing.Size(496, 70);
            this.installerGroup.Text = "Installer";
            this.MSI.Location = new System.Drawing.Point(12, 18);
            this.MSI.Size = new System.Drawing.Size(230, 20);
            this.MSI.Text = "Visual Studio Installer (MSI)";
            this.MSI.Click += new System.EventHandler(this.MSI_Click);
            this.InstallShield.Location = new System.Drawing.Point(12, 42);
            this.InstallShield.Size = new System.Drawing.Size(230, 20);
            this.InstallShield.Text = "InstallShield";
            this.InstallShield.Click += new System.EventHandler(this.InstallShield_Click);
            this.InstallShieldLE.Location = new System.Drawing.Point(250, 42);
            this.InstallShieldLE.Size = new System.Drawing.Size(230, 20);
            this.InstallShieldLE.Text = "InstallShield Limited Edition";
            this.InstallShieldLE.Visible = false;
            this.InstallShieldLE.Click += new System.EventHandler(this.InstallShieldLE_Click);
            this.WiX.Location = new System.Drawing.Point(250, 18);
            this.WiX.Size = new System.Drawing.Size(230, 20);
            this.WiX.Text = "Windows Installer XML (WiX)";
            this.WiX.Click += new System.EventHandler(this.WiX_Click);
            this.availableInstallersLink.Location = new System.Drawing.Point(308, 80);
            this.availableInstallersLink.Size = new System.Drawing.Size(200, 18);
            this.availableInstallersLink.Text = "Why is no installer available?";
            this.availableInstallersLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.availableInstallersLink.Visible = false;
            this.availableInstallersLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.lblTitle.Location = new System.Drawing.Point(12, 104);
            this.lblTitle.Size = new System.Drawing.Size(110, 20);
            this.lblTitle.Text = "Title:";
            this.tbTitle.Location = new System.Drawing.Point(128, 102);
            this.tbTitle.Size = new System.Drawing.Size(380, 20);
            this.lblDescription.Location = new System.Drawing.Point(12, 130);
            this.lblDescription.Size = new System.Drawing.Size(110, 20);
            this.lblDescription.Text = "Description:";
            this.tbDescription.Location = new System.Drawing.Point(128, 128);
            this.tbDescription.Size = new System.Drawing.Size(380, 20);
            this.lblCompany.Location = new System.Drawing.Point(12, 156);
            this.lblCompany.Size = new System.Drawing.Size(110, 20);
            this.lblCompany.Text = "Company:";
            this.tbCompany.Location = new System.Drawing.Point(128, 154);
            this.tbCompany.Size = new System.Drawing.Size(380, 20);
            this.lblProductName.Location = new System.Drawing.Point(12, 182);
            this.lblProductName.Size = new System.Drawing.Size(110, 20);
            this.lblProductName.Text = "Product name:";
            this.tbProductName.Location = new System.Drawing.Point(128, 180);
            this.tbProductName.Size = new System.Drawing.Size(380, 20);
            this.tbProductName.TextChanged += new System.EventHandler(this.tbProductName_TextChanged);
            this.lblBrokerProjects.Location = new System.Drawing.Point(12, 208);
            this.lblBrokerProjects.Size = new System.Drawing.Size(110, 20);
            this.lblBrokerProjects.Text = "Broker project:";
            this.cmbBrokerProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBrokerProjects.Location = new System.Drawing.Point(128, 206);
            this.cmbBrokerProjects.Size = new System.Drawing.Size(380, 21);
            this.cmbBrokerProjects.DropDown += new System.EventHandler(this.cmbBrokerProjects_DropDown);
            this.chkDualSetup.Location = new System.Drawing.Point(128, 234);
            this.chkDualSetup.Size = new System.Drawing.Size(20, 20);
            this.lblDualSetup.Location = new System.Drawing.Point(150, 236);
            this.lblDualSetup.Size = new System.Drawing.Size(358, 20);
            this.lblDualSetup.Text = "Dual setup: per-user or per-machine, chosen when installing";
            //
            // outputPage: file name, output folder, culture
            //
            this.outputPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.outputPage.Controls.Add(this.lblFileName);
            this.outputPage.Controls.Add(this.tbFileName);
            this.outputPage.Controls.Add(this.lblOutputDir);
            this.outputPage.Controls.Add(this.tbOutputDir);
            this.outputPage.Controls.Add(this.btnBrowse);
            this.outputPage.Controls.Add(this.lblCultures);
            this.outputPage.Controls.Add(this.cmbCultures);
            this.outputPage.Size = new System.Drawing.Size(520, 300);
            this.lblFileName.Location = new System.Drawing.Point(12, 16);
            this.lblFileName.Size = new System.Drawing.Size(110, 20);
            this.lblFileName.Text = "File name:";
            this.tbFileName.Location = new System.Drawing.Point(128, 14);
            this.tbFileName.Size = new System.Drawing.Size(380, 20);
            this.tbFileName.TextChanged += new System.EventHandler(this.tbFileName_TextChanged);
            this.lblOutputDir.Location = new System.Drawing.Point(12, 44);
            this.lblOutputDir.Size = new System.Drawing.Size(110, 20);
            this.lblOutputDir.Text = "Output folder:";
            this.tbOutputDir.Location = new System.Drawing.Point(128, 42);
            this.tbOutputDir.Size = new System.Drawing.Size(344, 20);
            this.tbOutputDir.TextChanged += new System.EventHandler(this.tbOutputDir_TextChanged);
            this.btnBrowse.Location = new System.Drawing.Point(478, 41);
            this.btnBrowse.Size = new System.Drawing.Size(30, 22);
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new System.EventHandler(this.tbBrowse_Click);
            this.lblCultures.Location = new System.Drawing.Point(12, 72);
            this.lblCultures.Size = new System.Drawing.Size(110, 20);
            this.lblCultures.Text = "Culture:";
            this.cmbCultures.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCultures.Location = new System.Drawing.Point(128, 70);
            this.cmbCultures.Size = new System.Drawing.Size(380, 21);
            this.cmbCultures.SelectedIndexChanged += new System.EventHandler(this.cmbCultures_SelectedIndexChanged);
            //
            // multiLangPage: the languages of a multi-language WiX setup
            //
            this.multiLangPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.multiLangPage.Controls.Add(this.lblLangList);
            this.multiLangPage.Controls.Add(this.chkLangList);
            this.multiLangPage.Size = new System.Drawing.Size(520, 300);
            this.lblLangList.Location = new System.Drawing.Point(12, 10);
            this.lblLangList.Size = new System.Drawing.Size(496, 20);
            this.lblLangList.Text = "Languages of the setup's user interface:";
            this.chkLangList.CheckOnClick = true;
            this.chkLangList.Location = new System.Drawing.Point(12, 34);
            this.chkLangList.Size = new System.Drawing.Size(496, 150);
            this.chkLangList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkLangList_ItemCheck);
            //
            // SetupWizardForm
            //
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(520, 404);
            this.Controls.Add(this.infoPage);
            this.Controls.Add(this.outputPage);
            this.Controls.Add(this.multiLangPage);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Setup Project Wizard";
            this.Load += new System.EventHandler(this.SetupWizardForm_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button btnPrev;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel infoPage;
        private System.Windows.Forms.GroupBox installerGroup;
        private System.Windows.Forms.RadioButton MSI;
        private System.Windows.Forms.RadioButton InstallShield;
        private System.Windows.Forms.RadioButton InstallShieldLE;
        private System.Windows.Forms.RadioButton WiX;
        private System.Windows.Forms.LinkLabel availableInstallersLink;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.TextBox tbDescription;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.TextBox tbCompany;
        private System.Windows.Forms.Label lblProductName;
        private System.Windows.Forms.TextBox tbProductName;
        private System.Windows.Forms.Label lblBrokerProjects;
        private System.Windows.Forms.ComboBox cmbBrokerProjects;
        private System.Windows.Forms.CheckBox chkDualSetup;
        private System.Windows.Forms.Label lblDualSetup;
        private System.Windows.Forms.Panel outputPage;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.TextBox tbFileName;
        private System.Windows.Forms.Label lblOutputDir;
        private System.Windows.Forms.TextBox tbOutputDir;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblCultures;
        private System.Windows.Forms.ComboBox cmbCultures;
        private System.Windows.Forms.Panel multiLangPage;
        private System.Windows.Forms.Label lblLangList;
        private System.Windows.Forms.CheckedListBox chkLangList;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}

namespace ObroVik.IE.Wizard
{
    partial class OBDELIXWizUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.languagePage = new System.Windows.Forms.Panel();
            this.LbNote = new System.Windows.Forms.Label();
            this.languageLbl = new System.Windows.Forms.Label();
            this.CSharp = new System.Windows.Forms.RadioButton();
            this.VB = new System.Windows.Forms.RadioButton();
            this.CPP = new System.Windows.Forms.RadioButton();
            this.JSharp = new System.Windows.Forms.RadioButton();
            this.Chrome = new System.Windows.Forms.RadioButton();
            this.optionsPage = new System.Windows.Forms.Panel();
            this.LbNote2 = new System.Windows.Forms.Label();
            this.interopAsmLbl = new System.Windows.Forms.Label();
            this.minIEVersionLbl = new System.Windows.Forms.Label();
            this.installedIEVersions = new System.Windows.Forms.ComboBox();
            this.snkLbl = new System.Windows.Forms.Label();
            this.RBGenerateSNK = new System.Windows.Forms.RadioButton();
            this.RBChooseSNK = new System.Windows.Forms.RadioButton();
            this.tbExistingSNKFile = new System.Windows.Forms.TextBox();
            this.btnBrowseSNK = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.openSNKDialog = new System.Windows.Forms.OpenFileDialog();
            this.languagePage.SuspendLayout();
            this.optionsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // languagePage
            // 
            this.languagePage.Controls.Add(this.LbNote);
            this.languagePage.Controls.Add(this.languageLbl);
            this.languagePage.Controls.Add(this.CSharp);
            this.languagePage.Controls.Add(this.VB);
            this.languagePage.Controls.Add(this.CPP);
            this.languagePage.Controls.Add(this.JSharp);
            this.languagePage.Controls.Add(this.Chrome);
            this.languagePage.Location = new System.Drawing.Point(0, 0);
            this.languagePage.Name = "languagePage";
            this.languagePage.Size = new System.Drawing.Size(464, 250);
            this.languagePage.TabIndex = 0;
            // 
            // LbNote
            // 
            this.LbNote.Location = new System.Drawing.Point(12, 12);
            this.LbNote.Name = "LbNote";
            this.LbNote.Size = new System.Drawing.Size(440, 36);
            this.LbNote.TabIndex = 0;
            this.LbNote.Text = "This will create an add-on module project for Microsoft Internet Explorer.";
            // 
            // languageLbl
            // 
            this.languageLbl.AutoSize = true;
            this.languageLbl.Location = new System.Drawing.Point(12, 60);
            this.languageLbl.Name = "languageLbl";
            this.languageLbl.Size = new System.Drawing.Size(190, 13);
            this.languageLbl.TabIndex = 1;
            this.languageLbl.Text = "Select a programming language:";
            // 
            // CSharp
            // 
            this.CSharp.AutoSize = true;
            this.CSharp.Location = new System.Drawing.Point(30, 84);
            this.CSharp.Name = "CSharp";
            this.CSharp.Size = new System.Drawing.Size(120, 17);
            this.CSharp.TabIndex = 2;
            this.CSharp.Text = "Visual C#";
            this.CSharp.CheckedChanged += new System.EventHandler(this.Language_CheckedChanged);
            // 
            // VB
            // 
            this.VB.AutoSize = true;
            this.VB.Location = new System.Drawing.Point(30, 108);
            this.VB.Name = "VB";
            this.VB.Size = new System.Drawing.Size(120, 17);
            this.VB.TabIndex = 3;
            this.VB.Text = "Visual Basic .NET";
            this.VB.CheckedChanged += new System.EventHandler(this.Language_CheckedChanged);
            // 
            // CPP
            // 
            this.CPP.AutoSize = true;
            this.CPP.Location = new System.Drawing.Point(30, 132);
            this.CPP.Name = "CPP";
            this.CPP.Size = new System.Drawing.Size(120, 17);
            this.CPP.TabIndex = 4;
            this.CPP.Text = "Visual C++ .NET";
            this.CPP.CheckedChanged += new System.EventHandler(this.Language_CheckedChanged);
            // 
            // JSharp
            // 
            this.JSharp.AutoSize = true;
            this.JSharp.Location = new System.Drawing.Point(30, 156);
            this.JSharp.Name = "JSharp";
            this.JSharp.Size = new System.Drawing.Size(120, 17);
            this.JSharp.TabIndex = 5;
            this.JSharp.Text = "Visual J#";
            this.JSharp.CheckedChanged += new System.EventHandler(this.Language_CheckedChanged);
            // 
            // Chrome
            // 
            this.Chrome.AutoSize = true;
            this.Chrome.Location = new System.Drawing.Point(30, 180);
            this.Chrome.Name = "Chrome";
            this.Chrome.Size = new System.Drawing.Size(120, 17);
            this.Chrome.TabIndex = 6;
            this.Chrome.Text = "Oxygene";
            this.Chrome.CheckedChanged += new System.EventHandler(this.Language_CheckedChanged);
            // 
            // optionsPage
            // 
            this.optionsPage.Controls.Add(this.LbNote2);
            this.optionsPage.Controls.Add(this.interopAsmLbl);
            this.optionsPage.Controls.Add(this.minIEVersionLbl);
            this.optionsPage.Controls.Add(this.installedIEVersions);
            this.optionsPage.Controls.Add(this.snkLbl);
            this.optionsPage.Controls.Add(this.RBGenerateSNK);
            this.optionsPage.Controls.Add(this.RBChooseSNK);
            this.optionsPage.Controls.Add(this.tbExistingSNKFile);
            this.optionsPage.Controls.Add(this.btnBrowseSNK);
            this.optionsPage.Location = new System.Drawing.Point(0, 0);
            this.optionsPage.Name = "optionsPage";
            this.optionsPage.Size = new System.Drawing.Size(464, 250);
            this.optionsPage.TabIndex = 1;
            // 
            // LbNote2
            // 
            this.LbNote2.Location = new System.Drawing.Point(12, 12);
            this.LbNote2.Name = "LbNote2";
            this.LbNote2.Size = new System.Drawing.Size(440, 36);
            this.LbNote2.TabIndex = 0;
            // 
            // interopAsmLbl
            // 
            this.interopAsmLbl.Location = new System.Drawing.Point(12, 56);
            this.interopAsmLbl.Name = "interopAsmLbl";
            this.interopAsmLbl.Size = new System.Drawing.Size(440, 30);
            this.interopAsmLbl.TabIndex = 1;
            this.interopAsmLbl.Text = "The project references the interop assemblies of the oldest Internet Explorer version it supports.";
            // 
            // minIEVersionLbl
            // 
            this.minIEVersionLbl.AutoSize = true;
            this.minIEVersionLbl.Location = new System.Drawing.Point(12, 94);
            this.minIEVersionLbl.Name = "minIEVersionLbl";
            this.minIEVersionLbl.Size = new System.Drawing.Size(160, 13);
            this.minIEVersionLbl.TabIndex = 2;
            this.minIEVersionLbl.Text = "Minimum supported IE version:";
            // 
            // installedIEVersions
            // 
            this.installedIEVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.installedIEVersions.Items.AddRange(new object[] {
            "Internet Explorer 6 (version-neutral interops)",
            "Internet Explorer 7",
            "Internet Explorer 8",
            "Internet Explorer 9",
            "Internet Explorer 10",
            "Internet Explorer 11"});
            this.installedIEVersions.Location = new System.Drawing.Point(200, 90);
            this.installedIEVersions.Name = "installedIEVersions";
            this.installedIEVersions.Size = new System.Drawing.Size(252, 21);
            this.installedIEVersions.TabIndex = 3;
            this.installedIEVersions.SelectedIndexChanged += new System.EventHandler(this.installedIEVersions_SelectedIndexChanged);
            // 
            // snkLbl
            // 
            this.snkLbl.AutoSize = true;
            this.snkLbl.Location = new System.Drawing.Point(12, 130);
            this.snkLbl.Name = "snkLbl";
            this.snkLbl.Size = new System.Drawing.Size(160, 13);
            this.snkLbl.TabIndex = 4;
            this.snkLbl.Text = "Strong name key file:";
            // 
            // RBGenerateSNK
            // 
            this.RBGenerateSNK.AutoSize = true;
            this.RBGenerateSNK.Checked = true;
            this.RBGenerateSNK.Location = new System.Drawing.Point(30, 152);
            this.RBGenerateSNK.Name = "RBGenerateSNK";
            this.RBGenerateSNK.Size = new System.Drawing.Size(200, 17);
            this.RBGenerateSNK.TabIndex = 5;
            this.RBGenerateSNK.TabStop = true;
            this.RBGenerateSNK.Text = "Generate a new strong name key";
            this.RBGenerateSNK.CheckedChanged += new System.EventHandler(this.SNK_CheckedChanged);
            // 
            // RBChooseSNK
            // 
            this.RBChooseSNK.AutoSize = true;
            this.RBChooseSNK.Location = new System.Drawing.Point(30, 176);
            this.RBChooseSNK.Name = "RBChooseSNK";
            this.RBChooseSNK.Size = new System.Drawing.Size(200, 17);
            this.RBChooseSNK.TabIndex = 6;
            this.RBChooseSNK.Text = "Use an existing strong name key:";
            this.RBChooseSNK.CheckedChanged += new System.EventHandler(this.SNK_CheckedChanged);
            // 
            // tbExistingSNKFile
            // 
            this.tbExistingSNKFile.Location = new System.Drawing.Point(48, 200);
            this.tbExistingSNKFile.Name = "tbExistingSNKFile";
            this.tbExistingSNKFile.Size = new System.Drawing.Size(320, 20);
            this.tbExistingSNKFile.TabIndex = 7;
            this.tbExistingSNKFile.TextChanged += new System.EventHandler(this.tbExistingSNKFile_TextChanged);
            // 
            // btnBrowseSNK
            // 
            this.btnBrowseSNK.Location = new System.Drawing.Point(377, 198);
            this.btnBrowseSNK.Name = "btnBrowseSNK";
            this.btnBrowseSNK.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseSNK.TabIndex = 8;
            this.btnBrowseSNK.Text = "Browse...";
            this.btnBrowseSNK.Click += new System.EventHandler(this.btnBrowseSNK_Click);
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(134, 262);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "< &Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(215, 262);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "&Next >";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(296, 262);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 4;
            this.btnFinish.Text = "&Finish";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(377, 262);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            // 
            // openSNKDialog
            // 
            this.openSNKDialog.Filter = "Strong name key files (*.snk)|*.snk|All files (*.*)|*.*";
            // 
            // OBDELIXWizUI
            // 
            this.AcceptButton = this.btnFinish;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(464, 297);
            this.Controls.Add(this.languagePage);
            this.Controls.Add(this.optionsPage);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OBDELIXWizUI";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Internet Explorer Add-on";
            this.Load += new System.EventHandler(this.OBDELIXWizUI_Load);
            this.languagePage.ResumeLayout(false);
            this.languagePage.PerformLayout();
            this.optionsPage.ResumeLayout(false);
            this.optionsPage.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel languagePage;
        internal System.Windows.Forms.Label LbNote;
        private System.Windows.Forms.Label languageLbl;
        internal System.Windows.Forms.RadioButton CSharp;
        internal System.Windows.Forms.RadioButton VB;
        internal System.Windows.Forms.RadioButton CPP;
        internal System.Windows.Forms.RadioButton JSharp;
        internal System.Windows.Forms.RadioButton Chrome;
        private System.Windows.Forms.Panel optionsPage;
        internal System.Windows.Forms.Label LbNote2;
        internal System.Windows.Forms.Label interopAsmLbl;
        internal System.Windows.Forms.Label minIEVersionLbl;
        internal System.Windows.Forms.ComboBox installedIEVersions;
        private System.Windows.Forms.Label snkLbl;
        private System.Windows.Forms.RadioButton RBGenerateSNK;
        internal System.Windows.Forms.RadioButton RBChooseSNK;
        internal System.Windows.Forms.TextBox tbExistingSNKFile;
        private System.Windows.Forms.Button btnBrowseSNK;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog openSNKDialog;
    }
}

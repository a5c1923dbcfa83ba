namespace ObroVik.Projects.Common
{
  partial class SignForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.chkSign = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.detailsView = new System.Windows.Forms.ListView();
      this.btnFromStore = new System.Windows.Forms.Button();
      this.btnFromFile = new System.Windows.Forms.Button();
      this.btnCreateCert = new System.Windows.Forms.Button();
      this.btnDetails = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.tbTimestamp = new System.Windows.Forms.TextBox();
      this.openPfxDialog = new System.Windows.Forms.OpenFileDialog();
      this.refreshTimer = new System.Windows.Forms.Timer(this.components);
      this.savePfxDialog = new System.Windows.Forms.SaveFileDialog();
      this.label3 = new System.Windows.Forms.Label();
      this.tbTimestampSHA256 = new System.Windows.Forms.TextBox();
      this.chkSHA1 = new System.Windows.Forms.CheckBox();
      this.chkSHA256 = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // btnOk
      // 
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.Enabled = false;
      this.btnOk.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnOk.Location = new System.Drawing.Point(362, 334);
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new System.Drawing.Size(101, 29);
      this.btnOk.TabIndex = 9;
      this.btnOk.Text = "OK";
      this.btnOk.UseVisualStyleBackColor = true;
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnCancel.Location = new System.Drawing.Point(471, 334);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(101, 29);
      this.btnCancel.TabIndex = 10;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // chkSign
      // 
      this.chkSign.AutoSize = true;
      this.chkSign.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.chkSign.Location = new System.Drawing.Point(16, 15);
      this.chkSign.Name = "chkSign";
      this.chkSign.Size = new System.Drawing.Size(239, 19);
      this.chkSign.TabIndex = 0;
      this.chkSign.Text = "Sign project output, loader and manifest";
      this.chkSign.UseVisualStyleBackColor = true;
      this.chkSign.CheckedChanged += new System.EventHandler(this.chkSign_CheckedChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label1.Location = new System.Drawing.Point(16, 48);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(64, 15);
      this.label1.TabIndex = 3;
      this.label1.Text = "Certificate:";
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
      this.panel1.Location = new System.Drawing.Point(260, 23);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(311, 1);
      this.panel1.TabIndex = 8;
      // 
      // detailsView
      // 
      this.detailsView.AutoArrange = false;
      this.detailsView.Enabled = false;
      this.detailsView.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.detailsView.HideSelection = false;
      this.detailsView.LabelWrap = false;
      this.detailsView.Location = new System.Drawing.Point(19, 67);
      this.detailsView.MultiSelect = false;
      this.detailsView.Name = "detailsView";
      this.detailsView.Scrollable = false;
      this.detailsView.ShowGroups = false;
      this.detailsView.Size = new System.Drawing.Size(387, 109);
      this.detailsView.TabIndex = 10;
      this.detailsView.TabStop = false;
      this.detailsView.UseCompatibleStateImageBehavior = false;
      this.detailsView.View = System.Windows.Forms.View.Details;
      // 
      // btnFromStore
      // 
      this.btnFromStore.Enabled = false;
      this.btnFromStore.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnFromStore.Location = new System.Drawing.Point(412, 67);
      this.btnFromStore.Name = "btnFromStore";
      this.btnFromStore.Size = new System.Drawing.Size(160, 29);
      this.btnFromStore.TabIndex = 1;
      this.btnFromStore.Text = "Select from Store...";
      this.btnFromStore.UseVisualStyleBackColor = true;
      this.btnFromStore.Click += new System.EventHandler(this.btnFromStore_Click);
      // 
      // btnFromFile
      // 
      this.btnFromFile.Enabled = false;
      this.btnFromFile.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnFromFile.Location = new System.Drawing.Point(412, 102);
      this.btnFromFile.Name = "btnFromFile";
      this.btnFromFile.Size = new System.Drawing.Size(160, 29);
      this.btnFromFile.TabIndex = 2;
      this.btnFromFile.Text = "Select from File...";
      this.btnFromFile.UseVisualStyleBackColor = true;
      this.btnFromFile.Click += new System.EventHandler(this.btnFromFile_Click);
      // 
      // btnCreateCert
      // 
      this.btnCreateCert.Enabled = false;
      this.btnCreateCert.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnCreateCert.Location = new System.Drawing.Point(412, 137);
      this.btnCreateCert.Name = "btnCreateCert";
      this.btnCreateCert.Size = new System.Drawing.Size(160, 29);
      this.btnCreateCert.TabIndex = 3;
      this.btnCreateCert.Text = "Create Test Certificate...";
      this.btnCreateCert.UseVisualStyleBackColor = true;
      this.btnCreateCert.Click += new System.EventHandler(this.btnCreateCert_Click);
      // 
      // btnDetails
      // 
      this.btnDetails.Enabled = false;
      this.btnDetails.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnDetails.Location = new System.Drawing.Point(300, 182);
      this.btnDetails.Name = "btnDetails";
      this.btnDetails.Size = new System.Drawing.Size(106, 29);
      this.btnDetails.TabIndex = 6;
      this.btnDetails.Text = "More Details...";
      this.btnDetails.UseVisualStyleBackColor = true;
      this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label2.Location = new System.Drawing.Point(16, 218);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(173, 15);
      this.label2.TabIndex = 15;
      this.label2.Text = "Timestamp server URL (SHA-1):";
      // 
      // tbTimestamp
      // 
      this.tbTimestamp.Enabled = false;
      this.tbTimestamp.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbTimestamp.Location = new System.Drawing.Point(19, 236);
      this.tbTimestamp.Name = "tbTimestamp";
      this.tbTimestamp.Size = new System.Drawing.Size(387, 23);
      this.tbTimestamp.TabIndex = 7;
      this.tbTimestamp.TextChanged += new System.EventHandler(this.tbTimestamp_TextChanged);
      // 
      // openPfxDialog
      // 
      this.openPfxDialog.Filter = "Cert Files (*.pfx,*.p12)|*.pfx;*.p12";
      this.openPfxDialog.Title = "Open";
      // 
      // refreshTimer
      // 
      this.refreshTimer.Interval = 300;
      this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
      // 
      // savePfxDialog
      // 
      this.savePfxDialog.Filter = "Key File (*.pfx)|*.pfx";
      this.savePfxDialog.RestoreDirectory = true;
      this.savePfxDialog.Title = "Save As";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new System.Drawing.Point(16, 270);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(185, 15);
      this.label3.TabIndex = 16;
      this.label3.Text = "Timestamp server URL (SHA-256):";
      // 
      // tbTimestampSHA256
      // 
      this.tbTimestampSHA256.Enabled = false;
      this.tbTimestampSHA256.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbTimestampSHA256.Location = new System.Drawing.Point(19, 288);
      this.tbTimestampSHA256.Name = "tbTimestampSHA256";
      this.tbTimestampSHA256.Size = new System.Drawing.Size(387, 23);
      this.tbTimestampSHA256.TabIndex = 8;
      this.tbTimestampSHA256.TextChanged += new System.EventHandler(this.tbTimestampSHA256_TextChanged);
      // 
      // chkSHA1
      // 
      this.chkSHA1.AutoSize = true;
      this.chkSHA1.Enabled = false;
      this.chkSHA1.Location = new System.Drawing.Point(19, 182);
      this.chkSHA1.Name = "chkSHA1";
      this.chkSHA1.Size = new System.Drawing.Size(60, 19);
      this.chkSHA1.TabIndex = 4;
      this.chkSHA1.Text = "SHA-1";
      this.chkSHA1.UseVisualStyleBackColor = true;
      this.chkSHA1.CheckedChanged += new System.EventHandler(this.chkSHA1_CheckedChanged);
      // 
      // chkSHA256
      // 
      this.chkSHA256.AutoSize = true;
      this.chkSHA256.Enabled = false;
      this.chkSHA256.Location = new System.Drawing.Point(85, 182);
      this.chkSHA256.Name = "chkSHA256";
      this.chkSHA256.Size = new System.Drawing.Size(72, 19);
      this.chkSHA256.TabIndex = 5;
      this.chkSHA256.Text = "SHA-256";
      this.chkSHA256.UseVisualStyleBackColor = true;
      this.chkSHA256.CheckedChanged += new System.EventHandler(this.chkSHA256_CheckedChanged);
      // 
      // SignForm
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(584, 375);
      this.Controls.Add(this.chkSHA256);
      this.Controls.Add(this.chkSHA1);
      this.Controls.Add(this.tbTimestampSHA256);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.tbTimestamp);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.btnDetails);
      this.Controls.Add(this.btnCreateCert);
      this.Controls.Add(this.btnFromFile);
      this.Controls.Add(this.btnFromStore);
      this.Controls.Add(this.detailsView);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.chkSign);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SignForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Signing Options";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.CheckBox chkSign;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.ListView detailsView;
    private System.Windows.Forms.Button btnFromStore;
    private System.Windows.Forms.Button btnFromFile;
    private System.Windows.Forms.Button btnCreateCert;
    private System.Windows.Forms.Button btnDetails;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox tbTimestamp;
    private System.Windows.Forms.OpenFileDialog openPfxDialog;
    private System.Windows.Forms.Timer refreshTimer;
    private System.Windows.Forms.SaveFileDialog savePfxDialog;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox tbTimestampSHA256;
    private System.Windows.Forms.CheckBox chkSHA1;
    private System.Windows.Forms.CheckBox chkSHA256;
  }
}

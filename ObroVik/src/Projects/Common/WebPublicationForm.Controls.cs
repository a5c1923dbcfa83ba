/*
 * Builds the publishing dialog's controls, lays them out and wires their events to the form's
 * handlers; it also gives fixed answers for IApplicationContext.
 */
namespace ObroVik.Projects.Common {
    using System;
    using System.IO;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    #region WebPublicationForm

    public partial class WebPublicationForm : System.Windows.Forms.Form, System.Windows.Forms.IWin32Window, ObroVik.Projects.Common.IApplicationContext {

        /// <summary>
        /// Layout is suspended while controls are created, so it runs once at the end; both path
        /// text boxes share one TextChanged handler.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebPublicationForm));
            this.msiVersionText = new System.Windows.Forms.Label();
            this.msiProductAuthorText = new System.Windows.Forms.Label();
            this.msiProductCodeText = new System.Windows.Forms.Label();
            this.msiProductNameText = new System.Windows.Forms.Label();
            this.msiProjectAuthorLabel = new System.Windows.Forms.Label();
            this.msiProductNameLabel = new System.Windows.Forms.Label();
            this.msiVersionLabel = new System.Windows.Forms.Label();
            this.msiProjectCodeLabel = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.openPfxDialog = new System.Windows.Forms.OpenFileDialog();
            this.savePfxDialog = new System.Windows.Forms.SaveFileDialog();
            this.openIconDialog = new System.Windows.Forms.OpenFileDialog();
            this.pathLbl = new System.Windows.Forms.Label();
            this.pathTbx = new System.Windows.Forms.TextBox();
            this.msiInstallationUrlButton = new System.Windows.Forms.Button();
            this.msiUninstallButton = new System.Windows.Forms.Button();
            this.msiPublishingButton = new System.Windows.Forms.Button();
            this.msiInstallButton = new System.Windows.Forms.Button();
            this.msiPublishingLocationText = new System.Windows.Forms.TextBox();
            this.msiPublishingLocationLabel = new System.Windows.Forms.Label();
            this.msiCertPwdText = new System.Windows.Forms.MaskedTextBox();
            this.msiPrerequisitesButton = new System.Windows.Forms.Button();
            this.msiIconFileButton = new System.Windows.Forms.Button();
            this.msiPreferencesButton = new System.Windows.Forms.Button();
            this.msiCertPwdLabel = new System.Windows.Forms.Label();
            this.msiPublishButton = new System.Windows.Forms.Button();
            this.msiCloseButton = new System.Windows.Forms.Button();
            this.msiNewCertFileButton = new System.Windows.Forms.Button();
            this.msiPathButton = new System.Windows.Forms.Button();
            this.msiIconFileText = new System.Windows.Forms.TextBox();
            this.msiPathText = new System.Windows.Forms.TextBox();
            this.msiCertFileText = new System.Windows.Forms.TextBox();
            this.msiPathLabel = new System.Windows.Forms.Label();
            this.msiCertFileButton = new System.Windows.Forms.Button();
            this.msiUrlLabel = new System.Windows.Forms.Label();
            this.msiUrlText = new System.Windows.Forms.TextBox();
            this.msiCertFileLabel = new System.Windows.Forms.Label();
            this.msiIconFileLabel = new System.Windows.Forms.Label();
            this.msiTimestampText = new System.Windows.Forms.TextBox();
            this.msiTimestampLabel = new System.Windows.Forms.Label();
            this.openCADialog = new System.Windows.Forms.OpenFileDialog();
            this.msiCertStoreButton = new System.Windows.Forms.Button();
            this.msiCustomActionsButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.msiLanguagesLabel = new System.Windows.Forms.Label();
            this.msiProductLanguages = new System.Windows.Forms.Label();
            this.msiTimestampSHA256Label = new System.Windows.Forms.Label();
            this.msiTimestampSHA256Text = new System.Windows.Forms.TextBox();
            this.msiSHA1 = new System.Windows.Forms.CheckBox();
            this.msiSHA256 = new System.Windows.Forms.CheckBox();
            this.msiMyPrerequisitesButton = new System.Windows.Forms.Button();
            this.msiEditionLabel = new System.Windows.Forms.Label();
            this.msiEditionCmb = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            //
            // msiVersionText
            //
            this.msiVersionText.AutoEllipsis = true;
            this.msiVersionText.Location = new System.Drawing.Point(443, 68);
            this.msiVersionText.Name = "msiVersionText";
            this.msiVersionText.Size = new System.Drawing.Size(205, 17);
            this.msiVersionText.TabIndex = 4;
            this.msiVersionText.Text = "version";
            this.msiVersionText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // msiProductAuthorText
            //
            this.msiProductAuthorText.AutoEllipsis = true;
            this.msiProductAuthorText.Location = new System.Drawing.Point(443, 44);
            this.msiProductAuthorText.Name = "msiProductAuthorText";
            this.msiProductAuthorText.Size = new System.Drawing.Size(207, 17);
            this.msiProductAuthorText.TabIndex = 2;
            this.msiProductAuthorText.Text = "author";
            this.msiProductAuthorText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // msiProductCodeText
            //
            this.msiProductCodeText.AutoEllipsis = true;
            this.msiProductCodeText.Location = new System.Drawing.Point(116, 69);
            this.msiProductCodeText.Name = "msiProductCodeText";
            this.msiProductCodeText.Size = new System.Drawing.Size(268, 16);
            this.msiProductCodeText.TabIndex = 1;
            this.msiProductCodeText.Text = "product code";
            this.msiProductCodeText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // msiProductNameText
            //
            this.msiProductNameText.AutoEllipsis = true;
            this.msiProductNameText.Location = new System.Drawing.Point(116, 45);
            this.msiProductNameText.Name = "msiProductNameText";
            this.msiProductNameText.Size = new System.Drawing.Size(268, 16);
            this.msiProductNameText.TabIndex = 0;
            this.msiProductNameText.Text = "product name";
            this.msiProductNameText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // msiProjectAuthorLabel
            //
            this.msiProjectAuthorLabel.AutoSize = true;
            this.msiProjectAuthorLabel.Location = new System.Drawing.Point(390, 46);
            this.msiProjectAuthorLabel.Name = "msiProjectAuthorLabel";
            this.msiProjectAuthorLabel.Size = new System.Drawing.Size(47, 15);
            this.msiProjectAuthorLabel.TabIndex = 21;
            this.msiProjectAuthorLabel.Text = "Author:";
            //
            // msiProductNameLabel
            //
            this.msiProductNameLabel.AutoSize = true;
            this.msiProductNameLabel.Location = new System.Drawing.Point(25, 46);
            this.msiProductNameLabel.Name = "msiProductNameLabel";
            this.msiProductNameLabel.Size = new System.Drawing.Size(85, 15);
            this.msiProductNameLabel.TabIndex = 17;
            this.msiProductNameLabel.Text = "Product name:";
            //
            // msiVersionLabel
            //
            this.msiVersionLabel.AutoSize = true;
            this.msiVersionLabel.Location = new System.Drawing.Point(390, 70);
            this.msiVersionLabel.Name = "msiVersionLabel";
            this.msiVersionLabel.Size = new System.Drawing.Size(49, 15);
            this.msiVersionLabel.TabIndex = 20;
            this.msiVersionLabel.Text = "Version:";
            //
            // msiProjectCodeLabel
            //
            this.msiProjectCodeLabel.AutoSize = true;
            this.msiProjectCodeLabel.Location = new System.Drawing.Point(25, 70);
            this.msiProjectCodeLabel.Name = "msiProjectCodeLabel";
            this.msiProjectCodeLabel.Size = new System.Drawing.Size(81, 15);
            this.msiProjectCodeLabel.TabIndex = 18;
            this.msiProjectCodeLabel.Text = "Product code:";
            //
            // openFileDialog
            //
            this.openFileDialog.DefaultExt = "msi";
            this.openFileDialog.Filter = "MSI files|*.msi|All files|*.*";
            this.openFileDialog.RestoreDirectory = true;
            this.openFileDialog.Title = "Open";
            //
            // openPfxDialog
            //
            this.openPfxDialog.Filter = "Cert Files (*.pfx,*.p12)|*.pfx;*.p12";
            this.openPfxDialog.RestoreDirectory = true;
            this.openPfxDialog.Title = "Open";
            //
            // savePfxDialog
            //
            this.savePfxDialog.Filter = "Key File (*.pfx)|*.pfx";
            this.savePfxDialog.RestoreDirectory = true;
            this.savePfxDialog.Title = "Save As";
            //
            // openIconDialog
            //
            this.openIconDialog.Filter = "Ico Files (*.ico)|*.ico";
            this.openIconDialog.RestoreDirectory = true;
            this.openIconDialog.Title = "Open";
            //
            // pathLbl
            //
            this.pathLbl.AutoSize = true;
            this.pathLbl.Location = new System.Drawing.Point(12, 27);
            this.pathLbl.Name = "pathLbl";
            this.pathLbl.Size = new System.Drawing.Size(70, 13);
            this.pathLbl.TabIndex = 5;
            this.pathLbl.Text = "Installer path:";
            //
            // pathTbx
            //
            this.pathTbx.Location = new System.Drawing.Point(12, 43);
            this.pathTbx.Name = "pathTbx";
            this.pathTbx.Size = new System.Drawing.Size(432, 20);
            this.pathTbx.TabIndex = 0;
            this.pathTbx.TextChanged += new System.EventHandler(this.pathTbx_TextChanged);
            //
            // msiInstallationUrlButton
            //
            this.msiInstallationUrlButton.Location = new System.Drawing.Point(481, 296);
            this.msiInstallationUrlButton.Name = "msiInstallationUrlButton";
            this.msiInstallationUrlButton.Size = new System.Drawing.Size(31, 25);
            this.msiInstallationUrlButton.TabIndex = 6;
            this.msiInstallationUrlButton.Text = "...";
            this.msiInstallationUrlButton.UseVisualStyleBackColor = true;
            this.msiInstallationUrlButton.Click += new System.EventHandler(this.msiInstallationUrlButton_Click);
            //
            // msiUninstallButton
            //
            this.msiUninstallButton.Enabled = false;
            this.msiUninstallButton.Location = new System.Drawing.Point(407, 600);
            this.msiUninstallButton.Name = "msiUninstallButton";
            this.msiUninstallButton.Size = new System.Drawing.Size(119, 29);
            this.msiUninstallButton.TabIndex = 24;
            this.msiUninstallButton.Text = "Uninstall";
            this.msiUninstallButton.UseVisualStyleBackColor = true;
            this.msiUninstallButton.Click += new System.EventHandler(this.msiUninstallButton_Click);
            //
            // msiPublishingButton
            //
            this.msiPublishingButton.Location = new System.Drawing.Point(481, 239);
            this.msiPublishingButton.Name = "msiPublishingButton";
            this.msiPublishingButton.Size = new System.Drawing.Size(31, 25);
            this.msiPublishingButton.TabIndex = 4;
            this.msiPublishingButton.Text = "...";
            this.msiPublishingButton.UseVisualStyleBackColor = true;
            this.msiPublishingButton.Click += new System.EventHandler(this.msiPublishingButton_Click);
            //
            // msiInstallButton
            //
            this.msiInstallButton.Enabled = false;
            this.msiInstallButton.Location = new System.Drawing.Point(282, 600);
            this.msiInstallButton.Name = "msiInstallButton";
            this.msiInstallButton.Size = new System.Drawing.Size(119, 29);
            this.msiInstallButton.TabIndex = 23;
            this.msiInstallButton.Text = "Install";
            this.msiInstallButton.UseVisualStyleBackColor = true;
            this.msiInstallButton.Click += new System.EventHandler(this.msiInstallButton_Click);
            //
            // msiPublishingLocationText
            //
            this.msiPublishingLocationText.Location = new System.Drawing.Point(28, 240);
            this.msiPublishingLocationText.Name = "msiPublishingLocationText";
            this.msiPublishingLocationText.Size = new System.Drawing.Size(453, 23);
            this.msiPublishingLocationText.TabIndex = 3;
            this.msiPublishingLocationText.TextChanged += new System.EventHandler(this.msiPublishingLocationText_TextChanged);
            //
            // msiPublishingLocationLabel
            //
            this.msiPublishingLocationLabel.AutoSize = true;
            this.msiPublishingLocationLabel.Location = new System.Drawing.Point(25, 220);
            this.msiPublishingLocationLabel.Name = "msiPublishingLocationLabel";
            this.msiPublishingLocationLabel.Size = new System.Drawing.Size(163, 15);
            this.msiPublishingLocationLabel.TabIndex = 68;
            this.msiPublishingLocationLabel.Text = "Publishing location (file path)";
            //
            // msiCertPwdText
            //
            this.msiCertPwdText.Culture = new System.Globalization.CultureInfo("");
            this.msiCertPwdText.CutCopyMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            this.msiCertPwdText.Location = new System.Drawing.Point(28, 507);
            this.msiCertPwdText.Name = "msiCertPwdText";
            this.msiCertPwdText.PromptChar = '_';
            this.msiCertPwdText.Size = new System.Drawing.Size(244, 23);
            this.msiCertPwdText.TabIndex = 14;
            this.msiCertPwdText.UseSystemPasswordChar = true;
            //
            // msiPrerequisitesButton
            //
            this.msiPrerequisitesButton.Enabled = false;
            this.msiPrerequisitesButton.Location = new System.Drawing.Point(533, 255);
            this.msiPrerequisitesButton.Name = "msiPrerequisitesButton";
            this.msiPrerequisitesButton.Size = new System.Drawing.Size(119, 29);
            this.msiPrerequisitesButton.TabIndex = 11;
            this.msiPrerequisitesButton.Text = "Prerequisites";
            this.msiPrerequisitesButton.UseVisualStyleBackColor = true;
            this.msiPrerequisitesButton.Click += new System.EventHandler(this.prerequisitesBtn_Click);
            //
            // msiIconFileButton
            //
            this.msiIconFileButton.Location = new System.Drawing.Point(481, 350);
            this.msiIconFileButton.Name = "msiIconFileButton";
            this.msiIconFileButton.Size = new System.Drawing.Size(31, 25);
            this.msiIconFileButton.TabIndex = 8;
            this.msiIconFileButton.Text = "...";
            this.msiIconFileButton.UseVisualStyleBackColor = true;
            this.msiIconFileButton.Click += new System.EventHandler(this.button1_Click);
            //
            // msiPreferencesButton
            //
            this.msiPreferencesButton.Enabled = false;
            this.msiPreferencesButton.Location = new System.Drawing.Point(533, 220);
            this.msiPreferencesButton.Name = "msiPreferencesButton";
            this.msiPreferencesButton.Size = new System.Drawing.Size(119, 29);
            this.msiPreferencesButton.TabIndex = 10;
            this.msiPreferencesButton.Text = "Preferences";
            this.msiPreferencesButton.UseVisualStyleBackColor = true;
            this.msiPreferencesButton.Click += new System.EventHandler(this.preferencesBtn_Click);
            //
            // msiCertPwdLabel
            //
            this.msiCertPwdLabel.AutoSize = true;
            this.msiCertPwdLabel.Location = new System.Drawing.Point(25, 487);
            this.msiCertPwdLabel.Name = "msiCertPwdLabel";
            this.msiCertPwdLabel.Size = new System.Drawing.Size(114, 15);
            this.msiCertPwdLabel.TabIndex = 65;
            this.msiCertPwdLabel.Text = "Certificate password";
            //
            // msiPublishButton
            //
            this.msiPublishButton.Enabled = false;
            this.msiPublishButton.Location = new System.Drawing.Point(157, 600);
            this.msiPublishButton.Name = "msiPublishButton";
            this.msiPublishButton.Size = new System.Drawing.Size(119, 29);
            this.msiPublishButton.TabIndex = 22;
            this.msiPublishButton.Text = "Publish";
            this.msiPublishButton.UseVisualStyleBackColor = true;
            this.msiPublishButton.Click += new System.EventHandler(this.publishBtn_Click);
            //
            // msiCloseButton
            //
            this.msiCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.msiCloseButton.Location = new System.Drawing.Point(532, 600);
            this.msiCloseButton.Name = "msiCloseButton";
            this.msiCloseButton.Size = new System.Drawing.Size(119, 29);
            this.msiCloseButton.TabIndex = 25;
            this.msiCloseButton.Text = "Close";
            this.msiCloseButton.UseVisualStyleBackColor = true;
            this.msiCloseButton.Click += new System.EventHandler(this.closeBtn_Click);
            //
            // msiNewCertFileButton
            //
            this.msiNewCertFileButton.Location = new System.Drawing.Point(533, 519);
            this.msiNewCertFileButton.Name = "msiNewCertFileButton";
            this.msiNewCertFileButton.Size = new System.Drawing.Size(119, 29);
            this.msiNewCertFileButton.TabIndex = 21;
            this.msiNewCertFileButton.Text = "Create New...";
            this.msiNewCertFileButton.UseVisualStyleBackColor = true;
            this.msiNewCertFileButton.Click += new System.EventHandler(this.btnNewPfx_Click);
            //
            // msiPathButton
            //
            this.msiPathButton.Location = new System.Drawing.Point(481, 184);
            this.msiPathButton.Name = "msiPathButton";
            this.msiPathButton.Size = new System.Drawing.Size(31, 25);
            this.msiPathButton.TabIndex = 2;
            this.msiPathButton.Text = "...";
            this.msiPathButton.UseVisualStyleBackColor = true;
            this.msiPathButton.Click += new System.EventHandler(this.pathBtn_Click);
            //
            // msiIconFileText
            //
            this.msiIconFileText.Location = new System.Drawing.Point(28, 351);
            this.msiIconFileText.Name = "msiIconFileText";
            this.msiIconFileText.Size = new System.Drawing.Size(453, 23);
            this.msiIconFileText.TabIndex = 7;
            //
            // msiPathText
            //
            this.msiPathText.BackColor = System.Drawing.SystemColors.Window;
            this.msiPathText.Location = new System.Drawing.Point(28, 185);
            this.msiPathText.Name = "msiPathText";
            this.msiPathText.ReadOnly = true;
            this.msiPathText.Size = new System.Drawing.Size(453, 23);
            this.msiPathText.TabIndex = 1;
            this.msiPathText.TextChanged += new System.EventHandler(this.pathTbx_TextChanged);
            //
            // msiCertFileText
            //
            this.msiCertFileText.Location = new System.Drawing.Point(28, 453);
            this.msiCertFileText.Name = "msiCertFileText";
            this.msiCertFileText.Size = new System.Drawing.Size(244, 23);
            this.msiCertFileText.TabIndex = 13;
            this.msiCertFileText.TextChanged += new System.EventHandler(this.tbCertificate_TextChanged);
            //
            // msiPathLabel
            //
            this.msiPathLabel.AutoSize = true;
            this.msiPathLabel.Location = new System.Drawing.Point(25, 165);
            this.msiPathLabel.Name = "msiPathLabel";
            this.msiPathLabel.Size = new System.Drawing.Size(67, 15);
            this.msiPathLabel.TabIndex = 51;
            this.msiPathLabel.Text = "Installer file";
            //
            // msiCertFileButton
            //
            this.msiCertFileButton.Location = new System.Drawing.Point(533, 484);
            this.msiCertFileButton.Name = "msiCertFileButton";
            this.msiCertFileButton.Size = new System.Drawing.Size(119, 29);
            this.msiCertFileButton.TabIndex = 20;
            this.msiCertFileButton.Text = "Select from File...";
            this.msiCertFileButton.UseVisualStyleBackColor = true;
            this.msiCertFileButton.Click += new System.EventHandler(this.btnOpenPfx_Click);
            //
            // msiUrlLabel
            //
            this.msiUrlLabel.AutoSize = true;
            this.msiUrlLabel.Location = new System.Drawing.Point(25, 277);
            this.msiUrlLabel.Name = "msiUrlLabel";
            this.msiUrlLabel.Size = new System.Drawing.Size(307, 15);
            this.msiUrlLabel.TabIndex = 66;
            this.msiUrlLabel.Text = "Installation URL (if different than the publishing location)";
            //
            // msiUrlText
            //
            this.msiUrlText.Location = new System.Drawing.Point(28, 297);
            this.msiUrlText.Name = "msiUrlText";
            this.msiUrlText.Size = new System.Drawing.Size(453, 23);
            this.msiUrlText.TabIndex = 5;
            this.msiUrlText.TextChanged += new System.EventHandler(this.urlTbx_TextChanged);
            //
            // msiCertFileLabel
            //
            this.msiCertFileLabel.AutoSize = true;
            this.msiCertFileLabel.Location = new System.Drawing.Point(25, 433);
            this.msiCertFileLabel.Name = "msiCertFileLabel";
            this.msiCertFileLabel.Size = new System.Drawing.Size(61, 15);
            this.msiCertFileLabel.TabIndex = 64;
            this.msiCertFileLabel.Text = "Certificate";
            //
            // msiIconFileLabel
            //
            this.msiIconFileLabel.AutoSize = true;
            this.msiIconFileLabel.Location = new System.Drawing.Point(25, 333);
            this.msiIconFileLabel.Name = "msiIconFileLabel";
            this.msiIconFileLabel.Size = new System.Drawing.Size(49, 15);
            this.msiIconFileLabel.TabIndex = 67;
            this.msiIconFileLabel.Text = "Icon file";
            //
            // msiTimestampText
            //
            this.msiTimestampText.Location = new System.Drawing.Point(278, 453);
            this.msiTimestampText.Name = "msiTimestampText";
            this.msiTimestampText.Size = new System.Drawing.Size(243, 23);
            this.msiTimestampText.TabIndex = 15;
            //
            // msiTimestampLabel
            //
            this.msiTimestampLabel.AutoSize = true;
            this.msiTimestampLabel.Location = new System.Drawing.Point(275, 433);
            this.msiTimestampLabel.Name = "msiTimestampLabel";
            this.msiTimestampLabel.Size = new System.Drawing.Size(165, 15);
            this.msiTimestampLabel.TabIndex = 71;
            this.msiTimestampLabel.Text = "Timestamp server URL (SHA1)";
            //
            // openCADialog
            //
            this.openCADialog.Filter = "Assemblies (*.dll)|*.dll";
            this.openCADialog.RestoreDirectory = true;
            this.openCADialog.Title = "Open";
            //
            // msiCertStoreButton
            //
            this.msiCertStoreButton.Location = new System.Drawing.Point(533, 449);
            this.msiCertStoreButton.Name = "msiCertStoreButton";
            this.msiCertStoreButton.Size = new System.Drawing.Size(119, 29);
            this.msiCertStoreButton.TabIndex = 19;
            this.msiCertStoreButton.Text = "Select from Store...";
            this.msiCertStoreButton.UseVisualStyleBackColor = true;
            this.msiCertStoreButton.Click += new System.EventHandler(this.msiCertStoreButton_Click);
            //
            // msiCustomActionsButton
            //
            this.msiCustomActionsButton.Enabled = false;
            this.msiCustomActionsButton.Location = new System.Drawing.Point(533, 185);
            this.msiCustomActionsButton.Name = "msiCustomActionsButton";
            this.msiCustomActionsButton.Size = new System.Drawing.Size(119, 29);
            this.msiCustomActionsButton.TabIndex = 9;
            this.msiCustomActionsButton.Text = "Custom Actions";
            this.msiCustomActionsButton.UseVisualStyleBackColor = true;
            this.msiCustomActionsButton.Click += new System.EventHandler(this.msiCustomActionsButton_Click);
            //
            // label4
            //
            this.label4.BackColor = System.Drawing.Color.Gainsboro;
            this.label4.Location = new System.Drawing.Point(9, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(641, 25);
            this.label4.TabIndex = 81;
            this.label4.Text = "  MSI information ";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // label5
            //
            this.label5.BackColor = System.Drawing.Color.Gainsboro;
            this.label5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(9, 126);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(641, 25);
            this.label5.TabIndex = 82;
            this.label5.Text = "  Installer";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // label7
            //
            this.label7.BackColor = System.Drawing.Color.Gainsboro;
            this.label7.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(9, 397);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(643, 25);
            this.label7.TabIndex = 84;
            this.label7.Text = "  Signing";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // msiLanguagesLabel
            //
            this.msiLanguagesLabel.AutoSize = true;
            this.msiLanguagesLabel.Location = new System.Drawing.Point(25, 95);
            this.msiLanguagesLabel.Name = "msiLanguagesLabel";
            this.msiLanguagesLabel.Size = new System.Drawing.Size(67, 15);
            this.msiLanguagesLabel.TabIndex = 85;
            this.msiLanguagesLabel.Text = "Languages:";
            //
            // msiProductLanguages
            //
            this.msiProductLanguages.AutoEllipsis = true;
            this.msiProductLanguages.Location = new System.Drawing.Point(116, 94);
            this.msiProductLanguages.Name = "msiProductLanguagesText";
            this.msiProductLanguages.Size = new System.Drawing.Size(268, 16);
            this.msiProductLanguages.TabIndex = 86;
            this.msiProductLanguages.Text = "languages";
            this.msiProductLanguages.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // msiTimestampSHA256Label
            //
            this.msiTimestampSHA256Label.AutoSize = true;
            this.msiTimestampSHA256Label.Location = new System.Drawing.Point(275, 489);
            this.msiTimestampSHA256Label.Name = "msiTimestampSHA256Label";
            this.msiTimestampSHA256Label.Size = new System.Drawing.Size(182, 15);
            this.msiTimestampSHA256Label.TabIndex = 88;
            this.msiTimestampSHA256Label.Text = "Timestamp server URL (SHA-256)";
            //
            // msiTimestampSHA256Text
            //
            this.msiTimestampSHA256Text.Location = new System.Drawing.Point(278, 507);
            this.msiTimestampSHA256Text.Name = "msiTimestampSHA256Text";
            this.msiTimestampSHA256Text.Size = new System.Drawing.Size(243, 23);
            this.msiTimestampSHA256Text.TabIndex = 16;
            //
            // msiSHA1
            //
            this.msiSHA1.AutoSize = true;
            this.msiSHA1.Enabled = false;
            this.msiSHA1.Location = new System.Drawing.Point(28, 545);
            this.msiSHA1.Name = "msiSHA1";
            this.msiSHA1.Size = new System.Drawing.Size(60, 19);
            this.msiSHA1.TabIndex = 17;
            this.msiSHA1.Text = "SHA-1";
            this.msiSHA1.UseVisualStyleBackColor = true;
            this.msiSHA1.CheckedChanged += new System.EventHandler(this.msiSHA1_CheckedChanged);
            //
            // msiSHA256
            //
            this.msiSHA256.AutoSize = true;
            this.msiSHA256.Enabled = false;
            this.msiSHA256.Location = new System.Drawing.Point(94, 545);
            this.msiSHA256.Name = "msiSHA256";
            this.msiSHA256.Size = new System.Drawing.Size(72, 19);
            this.msiSHA256.TabIndex = 18;
            this.msiSHA256.Text = "SHA-256";
            this.msiSHA256.UseVisualStyleBackColor = true;
            this.msiSHA256.CheckedChanged += new System.EventHandler(this.msiSHA256_CheckedChanged);
            //
            // msiMyPrerequisitesButton
            //
            this.msiMyPrerequisitesButton.Location = new System.Drawing.Point(533, 290);
            this.msiMyPrerequisitesButton.Name = "msiMyPrerequisitesButton";
            this.msiMyPrerequisitesButton.Size = new System.Drawing.Size(119, 29);
            this.msiMyPrerequisitesButton.TabIndex = 12;
            this.msiMyPrerequisitesButton.Text = "My Prerequisites";
            this.msiMyPrerequisitesButton.UseVisualStyleBackColor = true;
            this.msiMyPrerequisitesButton.Click += new System.EventHandler(this.msiMyPrerequisitesButton_Click);
            //
            // msiEditionLabel
            //
            this.msiEditionLabel.AutoSize = true;
            this.msiEditionLabel.Location = new System.Drawing.Point(390, 94);
            this.msiEditionLabel.Name = "msiEditionLabel";
            this.msiEditionLabel.Size = new System.Drawing.Size(47, 15);
            this.msiEditionLabel.TabIndex = 89;
            this.msiEditionLabel.Text = "Edition:";
            //
            // msiEditionCmb
            //
            this.msiEditionCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.msiEditionCmb.Enabled = false;
            this.msiEditionCmb.FormattingEnabled = true;
            this.msiEditionCmb.Items.AddRange(new object[] {
                "Public",
                "Test",
                "<New...>",
                "<Edit...>"});
            this.msiEditionCmb.Location = new System.Drawing.Point(446, 91);
            this.msiEditionCmb.Name = "msiEditionCmb";
            this.msiEditionCmb.Size = new System.Drawing.Size(202, 23);
            this.msiEditionCmb.TabIndex = 0;
            this.msiEditionCmb.SelectedIndexChanged += new System.EventHandler(this.msiEditionCmb_SelectedIndexChanged);
            this.msiEditionCmb.SelectionChangeCommitted += new System.EventHandler(this.msiEditionCmb_SelectionChangeCommitted);
            //
            // WebPublicationForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(663, 641);
            this.Controls.Add(this.msiEditionCmb);
            this.Controls.Add(this.msiEditionLabel);
            this.Controls.Add(this.msiMyPrerequisitesButton);
            this.Controls.Add(this.msiSHA256);
            this.Controls.Add(this.msiSHA1);
            this.Controls.Add(this.msiTimestampSHA256Text);
            this.Controls.Add(this.msiTimestampSHA256Label);
            this.Controls.Add(this.msiProductLanguages);
            this.Controls.Add(this.msiLanguagesLabel);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.msiVersionText);
            this.Controls.Add(this.msiCustomActionsButton);
            this.Controls.Add(this.msiVersionLabel);
            this.Controls.Add(this.msiCertStoreButton);
            this.Controls.Add(this.msiProductAuthorText);
            this.Controls.Add(this.msiTimestampText);
            this.Controls.Add(this.msiProjectAuthorLabel);
            this.Controls.Add(this.msiProductCodeText);
            this.Controls.Add(this.msiTimestampLabel);
            this.Controls.Add(this.msiProductNameText);
            this.Controls.Add(this.msiInstallationUrlButton);
            this.Controls.Add(this.msiProjectCodeLabel);
            this.Controls.Add(this.msiProductNameLabel);
            this.Controls.Add(this.msiUninstallButton);
            this.Controls.Add(this.msiPublishingButton);
            this.Controls.Add(this.msiInstallButton);
            this.Controls.Add(this.msiPublishingLocationText);
            this.Controls.Add(this.msiPublishingLocationLabel);
            this.Controls.Add(this.msiCertPwdText);
            this.Controls.Add(this.msiPrerequisitesButton);
            this.Controls.Add(this.msiIconFileButton);
            this.Controls.Add(this.msiPreferencesButton);
            this.Controls.Add(this.msiCertPwdLabel);
            this.Controls.Add(this.msiPublishButton);
            this.Controls.Add(this.msiCloseButton);
            this.Controls.Add(this.msiNewCertFileButton);
            this.Controls.Add(this.msiPathButton);
            this.Controls.Add(this.msiIconFileText);
            this.Controls.Add(this.msiPathText);
            this.Controls.Add(this.msiCertFileText);
            this.Controls.Add(this.msiPathLabel);
            this.Controls.Add(this.msiCertFileButton);
            this.Controls.Add(this.msiUrlLabel);
            this.Controls.Add(this.msiUrlText);
            this.Controls.Add(this.msiCertFileLabel);
            this.Controls.Add(this.msiIconFileLabel);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebPublicationForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Publish";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PublishForm_FormClosing);
            this.Load += new System.EventHandler(this.PublishForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public WebPublicationForm() {
            // Creates every control field, so it must run before any of them is used.
            InitializeComponent();
        }

        string IApplicationContext.ProductName { get { return "ObroVik for Internet Explorer"; } }
        string IApplicationContext.ModuleName { get { return string.Empty; } }
        string IApplicationContext.TypeName { get { return this.GetType().FullName; } }
        /// <summary>
        /// Returns null, so no owner window is reported.
        /// </summary>
        System.Windows.Forms.IWin32Window IApplicationContext.ParentWindowHandle { get { return null; } }
    }
    #endregion

}

using System;
using System.Windows.Forms;

namespace ObroVik.IE.Wizard
{
    /// <summary>
    /// The new-project dialog: the language on the first page; the minimum Internet Explorer
    /// version and the strong-name key on the second. Finish returns OK, Cancel returns Cancel,
    /// and Back on the first page returns Retry (back to the IDE's New Project dialog).
    /// </summary>
    internal partial class OBDELIXWizUI : Form
    {
        private OBDELIXNewProjectType projectType = OBDELIXNewProjectType.IEModule;
        private MinimumInteropsVersion minimumIEVersion = MinimumInteropsVersion.IE6;
        private int activePage = 0;

        public OBDELIXWizUI(string vsVersion)
        {
            InitializeComponent();
            installedIEVersions.SelectedIndex = 0;
            DisplayPage(0);
        }

        public OBDELIXNewProjectType ProjectType
        {
            set { projectType = value; }
        }

        /// <summary>The version chosen in the list; kept apart from the list so it can be read after the dialog closes.</summary>
        public MinimumInteropsVersion MinimumIEVersion
        {
            get { return minimumIEVersion; }
        }

        private void OBDELIXWizUI_Load(object sender, EventArgs e)
        {
            // A broker application is written in C#, VB or C++ only.
            if (projectType == OBDELIXNewProjectType.IEBrokerApp)
            {
                JSharp.Visible = false;
                Chrome.Visible = false;
                if (JSharp.Checked || Chrome.Checked)
                {
                    JSharp.Checked = Chrome.Checked = false;
                    foreach (RadioButton rb in new RadioButton[] { CSharp, VB, CPP })
                        if (rb.Enabled) { rb.Checked = true; break; }
                }
            }
            CheckState();
        }

        private void DisplayPage(int page)
        {
            activePage = page;
            languagePage.Visible = (page == 0);
            optionsPage.Visible = (page == 1);
            CheckState();
        }

        private void CheckState()
        {
            bool languageChosen = CSharp.Checked || VB.Checked || CPP.Checked || JSharp.Checked || Chrome.Checked;
            bool keyChosen = !RBChooseSNK.Checked || (tbExistingSNKFile.Text.Trim().Length > 0);
            btnNext.Enabled = (activePage == 0) && languageChosen;
            btnFinish.Enabled = languageChosen && keyChosen;
            tbExistingSNKFile.Enabled = RBChooseSNK.Checked;
            btnBrowseSNK.Enabled = RBChooseSNK.Checked;
        }

        private void Language_CheckedChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        private void SNK_CheckedChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        private void tbExistingSNKFile_TextChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        private void installedIEVersions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (installedIEVersions.SelectedIndex >= 0)
                minimumIEVersion = (MinimumInteropsVersion)installedIEVersions.SelectedIndex;
        }

        private void btnBrowseSNK_Click(object sender, EventArgs e)
        {
            if (openSNKDialog.ShowDialog(this) == DialogResult.OK)
                tbExistingSNKFile.Text = openSNKDialog.FileName;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (activePage == 0)
            {
                DialogResult = DialogResult.Retry;
                Close();
            }
            else
                DisplayPage(activePage - 1);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            DisplayPage(activePage + 1);
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>Shows the progress of a publish run; Cancel asks the worker to stop.</summary>
	internal class PublishProgressForm : Form
	{
		private readonly BackgroundWorker worker;
		public Button CancelBtn;
		public ProgressBar Progress;
		public Label ProgressLabel;

		public PublishProgressForm(BackgroundWorker worker)
		{
			this.worker = worker;
			ProgressLabel = new Label();
			ProgressLabel.Name = "ProgressLabel";
			ProgressLabel.AutoEllipsis = true;
			ProgressLabel.Location = new Point(12, 12);
			ProgressLabel.Size = new Size(376, 18);
			Progress = new ProgressBar();
			Progress.Name = "Progress";
			Progress.Location = new Point(12, 36);
			Progress.Size = new Size(376, 20);
			CancelBtn = new Button();
			CancelBtn.Name = "CancelBtn";
			CancelBtn.Text = "Cancel";
			CancelBtn.Location = new Point(313, 66);
			CancelBtn.Click += new EventHandler(CancelBtn_Click);
			Controls.AddRange(new Control[] { ProgressLabel, Progress, CancelBtn });
			ClientSize = new Size(400, 100);
			// Without a control box the dialog has no close button, so Cancel is the only way to
			// ask the run to stop from here.
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ShowInTaskbar = false;
			Text = "Publishing";
		}

		private void CancelBtn_Click(object sender, EventArgs e)
		{
			// With no worker, or one that is no longer running, clicks do nothing.
			if (worker != null && worker.IsBusy)
			{
				// Disabled before CancelAsync so a second click cannot repeat the request. It
				// stays disabled afterwards.
				CancelBtn.Enabled = false;
				worker.CancelAsync();
			}
		}
	}
}

namespace ObroVik.ToolbarControls
{
	internal partial class OBDELIXErrorForm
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
			this.PictureBox1 = new System.Windows.Forms.PictureBox();
			this.ErrorBox = new System.Windows.Forms.TextBox();
			this.ScopeBox = new System.Windows.Forms.TextBox();
			this.lblMore = new System.Windows.Forms.Label();
			this.txtMore = new System.Windows.Forms.TextBox();
			this.btn1 = new System.Windows.Forms.Button();
			this.btn2 = new System.Windows.Forms.Button();
			this.btn3 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// PictureBox1
			// 
			this.PictureBox1.Location = new System.Drawing.Point(12, 12);
			this.PictureBox1.Name = "PictureBox1";
			this.PictureBox1.Size = new System.Drawing.Size(32, 32);
			this.PictureBox1.TabStop = false;
			// 
			// ErrorBox
			// 
			this.ErrorBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ErrorBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ErrorBox.Location = new System.Drawing.Point(56, 12);
			this.ErrorBox.Multiline = true;
			this.ErrorBox.Name = "ErrorBox";
			this.ErrorBox.ReadOnly = true;
			this.ErrorBox.Size = new System.Drawing.Size(416, 20);
			this.ErrorBox.TabIndex = 4;
			// 
			// ScopeBox
			// 
			this.ScopeBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ScopeBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ScopeBox.Location = new System.Drawing.Point(56, 36);
			this.ScopeBox.Multiline = true;
			this.ScopeBox.Name = "ScopeBox";
			this.ScopeBox.ReadOnly = true;
			this.ScopeBox.Size = new System.Drawing.Size(416, 40);
			this.ScopeBox.TabIndex = 5;
			// 
			// lblMore
			// 
			this.lblMore.AutoSize = true;
			this.lblMore.Location = new System.Drawing.Point(12, 84);
			this.lblMore.Name = "lblMore";
			this.lblMore.Text = "Details:";
			// 
			// txtMore
			// 
			this.txtMore.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtMore.Location = new System.Drawing.Point(12, 102);
			this.txtMore.Multiline = true;
			this.txtMore.Name = "txtMore";
			this.txtMore.ReadOnly = true;
			this.txtMore.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMore.Size = new System.Drawing.Size(460, 220);
			this.txtMore.TabIndex = 3;
			this.txtMore.WordWrap = false;
			// 
			// btn1
			// 
			this.btn1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn1.Location = new System.Drawing.Point(235, 332);
			this.btn1.Name = "btn1";
			this.btn1.Size = new System.Drawing.Size(75, 23);
			this.btn1.TabIndex = 0;
			this.btn1.Click += new System.EventHandler(this.btn_Click);
			// 
			// btn2
			// 
			this.btn2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn2.Location = new System.Drawing.Point(316, 332);
			this.btn2.Name = "btn2";
			this.btn2.Size = new System.Drawing.Size(75, 23);
			this.btn2.TabIndex = 1;
			this.btn2.Click += new System.EventHandler(this.btn_Click);
			// 
			// btn3
			// 
			this.btn3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn3.Location = new System.Drawing.Point(397, 332);
			this.btn3.Name = "btn3";
			this.btn3.Size = new System.Drawing.Size(75, 23);
			this.btn3.TabIndex = 2;
			this.btn3.Click += new System.EventHandler(this.btn_Click);
			// 
			// OBDELIXErrorForm
			// 
			this.ClientSize = new System.Drawing.Size(484, 367);
			this.Controls.Add(this.PictureBox1);
			this.Controls.Add(this.ErrorBox);
			this.Controls.Add(this.ScopeBox);
			this.Controls.Add(this.lblMore);
			this.Controls.Add(this.txtMore);
			this.Controls.Add(this.btn1);
			this.Controls.Add(this.btn2);
			this.Controls.Add(this.btn3);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "OBDELIXErrorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		internal System.Windows.Forms.PictureBox PictureBox1;
		internal System.Windows.Forms.TextBox ErrorBox;
		internal System.Windows.Forms.TextBox ScopeBox;
		private System.Windows.Forms.Label lblMore;
		internal System.Windows.Forms.TextBox txtMore;
		internal System.Windows.Forms.Button btn1;
		internal System.Windows.Forms.Button btn2;
		internal System.Windows.Forms.Button btn3;
	}
}

/*
 * Optional update prompt. Download opens downloadLink with the shell and closes the form, while
 * Later or Escape only closes it. Every close ends in the FormClosed handler, which shows the main
 * window again.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Welveno.Dialogs
{
	/// <summary>
	/// Offers an optional update. Download opens the link; either way the main window comes back.
	/// </summary>
	public class NewVersionAvailableForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button downloadButton;
		private System.Windows.Forms.Button laterButton;
		private System.ComponentModel.Container components = null;
		private string downloadLink;

		public NewVersionAvailableForm(string downloadLink)
		{
			InitializeComponent();
			this.downloadLink = downloadLink;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.downloadButton = new System.Windows.Forms.Button();
			this.laterButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(8, 8);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(304, 48);
			this.messageLabel.Text = "A new version of Welveno is available. Would you like to download it now?";
			// 
			// downloadButton
			// 
			this.downloadButton.Location = new System.Drawing.Point(156, 64);
			this.downloadButton.Name = "downloadButton";
			this.downloadButton.Size = new System.Drawing.Size(75, 23);
			this.downloadButton.TabIndex = 0;
			this.downloadButton.Text = "Download";
			this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
			// 
			// laterButton
			// 
			this.laterButton.Location = new System.Drawing.Point(237, 64);
			this.laterButton.Name = "laterButton";
			this.laterButton.Size = new System.Drawing.Size(75, 23);
			this.laterButton.TabIndex = 1;
			this.laterButton.Text = "Later";
			this.laterButton.Click += new System.EventHandler(this.laterButton_Click);
			// 
			// NewVersionAvailableForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.laterButton;
			this.ClientSize = new System.Drawing.Size(320, 95);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.downloadButton);
			this.Controls.Add(this.laterButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "NewVersionAvailableForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New Version Available";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NewVersionAvailableForm_FormClosed);
			this.ResumeLayout(false);
		}
		#endregion

		private void downloadButton_Click(object sender, System.EventArgs e)
		{
			Process.Start(downloadLink);
			this.Close();
		}

		private void laterButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void NewVersionAvailableForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// MainApplicationUIFrm must be set by the time this form closes. The main window comes
			// back whether or not the user chose to download.
			GlobalForms.MainApplicationUIFrm.Show();
		}
	}
}

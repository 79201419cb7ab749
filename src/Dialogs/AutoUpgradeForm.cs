/*
 * Blocks use of an outdated build. Download opens downloadLink with the shell and then closes the
 * form. Any close, whether from the button, the title bar or shutdown, reaches the FormClosed
 * handler and ends the process.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Welveno.Dialogs
{
	/// <summary>
	/// A required update: Download opens the link, and Welveno ends when this form closes.
	/// </summary>
	public class AutoUpgradeForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button downloadButton;
		private System.ComponentModel.Container components = null;
		private string downloadLink;

		public AutoUpgradeForm(string downloadLink)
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
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(8, 8);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(304, 48);
			this.messageLabel.Text = "This version of Welveno must be updated before it can be used. Please download the new version.";
			// 
			// downloadButton
			// 
			this.downloadButton.Location = new System.Drawing.Point(237, 64);
			this.downloadButton.Name = "downloadButton";
			this.downloadButton.Size = new System.Drawing.Size(75, 23);
			this.downloadButton.TabIndex = 0;
			this.downloadButton.Text = "Download";
			this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
			// 
			// AutoUpgradeForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 95);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.downloadButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "AutoUpgradeForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Update Required";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AutoUpgradeForm_FormClosed);
			this.ResumeLayout(false);
		}
		#endregion

		private void downloadButton_Click(object sender, System.EventArgs e)
		{
			Process.Start(downloadLink);
			this.Close();
		}

		private void AutoUpgradeForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Environment.Exit ends the whole process with exit code 0, including the main window
			// and any other threads, so nothing in the application runs after this form closes.
			Environment.Exit(0);
		}
	}
}

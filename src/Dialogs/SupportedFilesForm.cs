/*
 * Lists the supported extensions, each with a leading dot, and reads them again from FaxData every
 * time the form becomes visible. A user's close only hides the form, so the instance is reused.
 */
using System.Collections.Specialized;
using System.Windows.Forms;
using Welveno.Dialogs.SendFax;

namespace Welveno.Dialogs
{
	/// <summary>
	/// Lists the file extensions the service can fax.
	/// </summary>
	public class SupportedFilesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox extensionsList;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public SupportedFilesForm()
		{
			InitializeComponent();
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
			this.extensionsList = new System.Windows.Forms.ListBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// extensionsList
			// 
			this.extensionsList.Location = new System.Drawing.Point(8, 8);
			this.extensionsList.Name = "extensionsList";
			this.extensionsList.Size = new System.Drawing.Size(200, 212);
			this.extensionsList.TabIndex = 0;
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(133, 228);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// SupportedFilesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(216, 259);
			this.Controls.Add(this.extensionsList);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "SupportedFilesForm";
			this.Text = "Supported File Types";
			this.VisibleChanged += new System.EventHandler(this.SupportedFilesForm_VisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SupportedFilesForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private void SupportedFilesForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// VisibleChanged also fires on hide; only becoming visible reloads the list.
			if (!Visible)
				return;
			// The list is downloaded with the other fax data, so it is read when the form shows.
			FaxData.instance().waitForEverythingToDownload();
			StringCollection extensions = FaxData.instance().getSupportedExtensions();
			// Clearing first keeps a reopened form from listing each extension twice. A null
			// collection leaves the list empty.
			extensionsList.Items.Clear();
			if (extensions != null)
			{
				foreach (string extension in extensions)
				{
					extensionsList.Items.Add("." + extension);
				}
			}
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void SupportedFilesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			// Cancelling a user's close keeps the form undisposed, so GlobalForms keeps returning
			// this instance.
			e.Cancel = true;
			this.Hide();
		}
	}
}

/*
 * Read-only, scrollable window for the terms text, which callers set through TermsAndConditions.
 * Close, Escape and the title bar only hide it.
 */
using System.Windows.Forms;

namespace Welveno.Dialogs
{
	/// <summary>
	/// Shows the terms and conditions text sent by the service.
	/// </summary>
	public class TermsAndConditionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox termsBox;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public TermsAndConditionsForm()
		{
			InitializeComponent();
		}

		public string TermsAndConditions
		{
			get { return termsBox.Text; }
			set { termsBox.Text = value; }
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
			this.termsBox = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// termsBox
			// 
			this.termsBox.Location = new System.Drawing.Point(8, 8);
			this.termsBox.Multiline = true;
			this.termsBox.Name = "termsBox";
			this.termsBox.ReadOnly = true;
			this.termsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.termsBox.Size = new System.Drawing.Size(464, 320);
			this.termsBox.TabIndex = 0;
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(397, 336);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// TermsAndConditionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(480, 367);
			this.Controls.Add(this.termsBox);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "TermsAndConditionsForm";
			this.Text = "Terms and Conditions";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TermsAndConditionsForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void TermsAndConditionsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			// Cancelling keeps the form undisposed, so GlobalForms hands back this instance with
			// its text still set.
			e.Cancel = true;
			this.Hide();
		}
	}
}

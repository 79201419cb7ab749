/*
 * Dialog that sends the saved username, the old password and the new one typed twice to the
 * service. No local check compares the two new entries; whether they match is decided by the
 * service's reply. On success the new password replaces the saved one and the dialog hides; on
 * failure the reply's Error text is shown and the dialog stays open. A user's close only hides the
 * form, so the same instance and its typed text come back at the next showing.
 */
using System;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Welveno.Enums;

namespace Welveno.Dialogs
{
	/// <summary>
	/// Changes the account's password with the service; the new password is then saved in the
	/// settings.
	/// </summary>
	public class ChangePasswordForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label oldPasswordLabel;
		private System.Windows.Forms.Label newPasswordLabel;
		private System.Windows.Forms.Label confirmPasswordLabel;
		private System.Windows.Forms.TextBox oldPasswordBox;
		private System.Windows.Forms.TextBox newPasswordBox;
		private System.Windows.Forms.TextBox confirmPasswordBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		public ChangePasswordForm()
		{
			InitializeComponent();
		}

		public string OldPassword
		{
			get { return oldPasswordBox.Text; }
			set { oldPasswordBox.Text = value; }
		}

		public string NewPassword
		{
			get { return newPasswordBox.Text; }
			set { newPasswordBox.Text = value; }
		}

		public string ConfirmPassword
		{
			get { return confirmPasswordBox.Text; }
			set { confirmPasswordBox.Text = value; }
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
			this.oldPasswordLabel = new System.Windows.Forms.Label();
			this.newPasswordLabel = new System.Windows.Forms.Label();
			this.confirmPasswordLabel = new System.Windows.Forms.Label();
			this.oldPasswordBox = new System.Windows.Forms.TextBox();
			this.newPasswordBox = new System.Windows.Forms.TextBox();
			this.confirmPasswordBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// oldPasswordLabel
			// 
			this.oldPasswordLabel.Location = new System.Drawing.Point(8, 16);
			this.oldPasswordLabel.Name = "oldPasswordLabel";
			this.oldPasswordLabel.Size = new System.Drawing.Size(120, 16);
			this.oldPasswordLabel.Text = "Old Password";
			// 
			// newPasswordLabel
			// 
			this.newPasswordLabel.Location = new System.Drawing.Point(8, 48);
			this.newPasswordLabel.Name = "newPasswordLabel";
			this.newPasswordLabel.Size = new System.Drawing.Size(120, 16);
			this.newPasswordLabel.Text = "New Password";
			// 
			// confirmPasswordLabel
			// 
			this.confirmPasswordLabel.Location = new System.Drawing.Point(8, 80);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Size = new System.Drawing.Size(120, 16);
			this.confirmPasswordLabel.Text = "Confirm Password";
			// 
			// oldPasswordBox
			// 
			this.oldPasswordBox.Location = new System.Drawing.Point(136, 14);
			this.oldPasswordBox.Name = "oldPasswordBox";
			this.oldPasswordBox.PasswordChar = '*';
			this.oldPasswordBox.Size = new System.Drawing.Size(160, 20);
			this.oldPasswordBox.TabIndex = 0;
			// 
			// newPasswordBox
			// 
			this.newPasswordBox.Location = new System.Drawing.Point(136, 46);
			this.newPasswordBox.Name = "newPasswordBox";
			this.newPasswordBox.PasswordChar = '*';
			this.newPasswordBox.Size = new System.Drawing.Size(160, 20);
			this.newPasswordBox.TabIndex = 1;
			// 
			// confirmPasswordBox
			// 
			this.confirmPasswordBox.Location = new System.Drawing.Point(136, 78);
			this.confirmPasswordBox.Name = "confirmPasswordBox";
			this.confirmPasswordBox.PasswordChar = '*';
			this.confirmPasswordBox.Size = new System.Drawing.Size(160, 20);
			this.confirmPasswordBox.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(140, 112);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(221, 112);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// ChangePasswordForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(304, 143);
			this.Controls.Add(this.oldPasswordLabel);
			this.Controls.Add(this.newPasswordLabel);
			this.Controls.Add(this.confirmPasswordLabel);
			this.Controls.Add(this.oldPasswordBox);
			this.Controls.Add(this.newPasswordBox);
			this.Controls.Add(this.confirmPasswordBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ChangePasswordForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change Password";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChangePasswordForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			UserPreferences prefs = UserPreferences.instance();
			XmlRpcStruct response = EvbeBexClient.Instance.changeUserPassword(prefs.Username, OldPassword, NewPassword, ConfirmPassword);
			// Status arrives as an XML-RPC value, so it is converted to int before being compared
			// with the enum's numeric value.
			if (Convert.ToInt32(response["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
			{
				// The password is stored only after the service accepted it, so the saved password
				// stays the one the account uses.
				prefs.Password = NewPassword;
				prefs.saveSettings();
				this.Hide();
			}
			else
			{
				MessageBox.Show(this, (string)response["Error"], "Error Changing Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void ChangePasswordForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			// Cancelling the close and hiding keeps the form undisposed, so GlobalForms returns
			// this same instance next time instead of building a new one.
			e.Cancel = true;
			this.Hide();
		}
	}
}

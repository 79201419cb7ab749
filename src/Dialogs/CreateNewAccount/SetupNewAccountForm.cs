/*
 * A modal dialog collects login and contact details, registers a new account through the XML-RPC
 * client and, on success, writes those details into the user preferences. The constructor starts a
 * worker thread that fetches the terms text and URL from the server. The link handler joins that
 * thread before reading either field. The Create button is enabled only while the checkbox is
 * ticked and the required boxes hold non-blank text. Clicking it runs checkForErrors, then the
 * registration call, then the success path, which reads the new balance and opens the next window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Datatypes;
using Welveno.Preferences;
using Welveno.XMLRPC;


namespace Welveno.Dialogs.CreateNewAccount {
    /// <summary>
    /// Closing does not dispose this form, so the same instance keeps its typed values and its
    /// fetched terms between showings.
    /// </summary>
    public class SetupNewAccountForm : System.Windows.Forms.Form {
        private System.Windows.Forms.LinkLabel termsAndConditionsLink;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Written on the worker thread and read on the UI thread only after Join in the link
        /// handler. It stays null if the server reply has no "TandC" key.
        /// </summary>
        private string termsAndConditions;
        /// <summary>
        /// Null unless the reply carries "TandCURL" or the fetch fails, in which case it holds the
        /// fallback URL.
        /// </summary>
        private string termsAndConditionsURL;
        private const string FALLBACK_TERMS_AND_CONDITIONS_URL = "https://www.fax-service.example/app/template/TermsAndConditions.vm";
        /// <summary>
        /// Created and started once, in loadData. The link handler joins it on every click, and a
        /// join on a finished thread returns at once.
        /// </summary>
        private System.Threading.Thread termsAndConditionsThread;
        private System.Windows.Forms.GroupBox loginInfoGroup;
        private System.Windows.Forms.PictureBox loginInfoIcon;
        private System.Windows.Forms.GroupBox accountSettingsGroup;
        private System.Windows.Forms.PictureBox accountSettingsIcon;
        private System.Windows.Forms.CheckBox tandcCheckbox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox confirmPassTextbox;
        private System.Windows.Forms.TextBox passTextbox;
        private System.Windows.Forms.TextBox userTextbox;
        private System.Windows.Forms.Label confirmPassLabel;
        private System.Windows.Forms.Label passLabel;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox phoneTextbox;
        private System.Windows.Forms.TextBox businessTextbox;
        private System.Windows.Forms.TextBox confirmEmailTextbox;
        private System.Windows.Forms.TextBox emailTextbox;
        private System.Windows.Forms.Label phoneLabel;
        private System.Windows.Forms.Label businessLabel;
        private System.Windows.Forms.Label confirmEmailLabel;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.Button createAccountButton;
        private System.Windows.Forms.Label requiredFieldLabel;
        private System.Windows.Forms.TextBox nameTextbox;
        /// <summary>
        /// label1 to label7 are red asterisks placed beside the required fields, matching the
        /// legend in requiredFieldLabel.
        /// </summary>
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox securePicture;
        private System.Windows.Forms.Label nameLabel;
		
		public SetupNewAccountForm() {
			// Must run first, because securePicture is created here and the tooltip below attaches
			// to it.
			InitializeComponent();
            ToolTip securityTip = new ToolTip();
            securityTip.SetToolTip(this.securePicture, "All information is transimtted securely over SSL");
			this.loadData();
		}

		/// <summary>
		/// The fallback URL is set if creating or starting the thread throws, or if the thread
		/// runs but the server call fails.
		/// </summary>
		private void loadData() {
			try {
				termsAndConditionsThread = new Thread(new ThreadStart(this.getTermsAndConditions));
                termsAndConditionsThread.Name = "Terms and Conditions Thread";
				// Start returns at once, so the dialog appears while the terms are still loading.
				termsAndConditionsThread.Start();
			} catch(Exception e) {
                SubmitError.LogError(e);
				this.termsAndConditionsURL = FALLBACK_TERMS_AND_CONDITIONS_URL;
			}
		}

		/// <summary>
		/// Runs on the worker thread. A reply holding only "TandC" leaves the URL null, so the link
		/// shows that text in-app. A reply holding neither key leaves both fields null.
		/// </summary>
		private void getTermsAndConditions() {
			try {
                XmlRpcStruct termsAndConditionsStruct = EvbeBexClient.Instance.getTermsAndConditions();
                if (termsAndConditionsStruct.ContainsKey("TandC")) {
                    termsAndConditions = (string)termsAndConditionsStruct["TandC"];
                }
                if (termsAndConditionsStruct.ContainsKey("TandCURL")) {
                    termsAndConditionsURL = (string)termsAndConditionsStruct["TandCURL"];
                }
			} catch(Exception e) {
                SubmitError.LogError(e);
				this.termsAndConditionsURL = FALLBACK_TERMS_AND_CONDITIONS_URL;
            }
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Each required box and the checkbox route TextChanged or CheckedChanged
		/// to updateCreateButtonState; businessTextbox has no handler because it is optional. The
		/// Create button starts disabled and is the AcceptButton, so Enter clicks it only once it
		/// is enabled.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupNewAccountForm));
            this.loginInfoGroup = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.loginInfoIcon = new System.Windows.Forms.PictureBox();
            this.confirmPassTextbox = new System.Windows.Forms.TextBox();
            this.passTextbox = new System.Windows.Forms.TextBox();
            this.userTextbox = new System.Windows.Forms.TextBox();
            this.confirmPassLabel = new System.Windows.Forms.Label();
            this.passLabel = new System.Windows.Forms.Label();
            this.userLabel = new System.Windows.Forms.Label();
            this.accountSettingsGroup = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.accountSettingsIcon = new System.Windows.Forms.PictureBox();
            this.phoneTextbox = new System.Windows.Forms.TextBox();
            this.businessTextbox = new System.Windows.Forms.TextBox();
            this.confirmEmailTextbox = new System.Windows.Forms.TextBox();
            this.emailTextbox = new System.Windows.Forms.TextBox();
            this.phoneLabel = new System.Windows.Forms.Label();
            this.businessLabel = new System.Windows.Forms.Label();
            this.confirmEmailLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.tandcCheckbox = new System.Windows.Forms.CheckBox();
            this.termsAndConditionsLink = new System.Windows.Forms.LinkLabel();
            this.createAccountButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.requiredFieldLabel = new System.Windows.Forms.Label();
            this.securePicture = new System.Windows.Forms.PictureBox();
            this.loginInfoGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.loginInfoIcon)).BeginInit();
            this.accountSettingsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.accountSettingsIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.securePicture)).BeginInit();
            this.SuspendLayout();
            // 
            // loginInfoGroup
            // 
            this.loginInfoGroup.Controls.Add(this.label7);
            this.loginInfoGroup.Controls.Add(this.label6);
            this.loginInfoGroup.Controls.Add(this.label5);
            this.loginInfoGroup.Controls.Add(this.loginInfoIcon);
            this.loginInfoGroup.Controls.Add(this.confirmPassTextbox);
            this.loginInfoGroup.Controls.Add(this.passTextbox);
            this.loginInfoGroup.Controls.Add(this.userTextbox);
            this.loginInfoGroup.Controls.Add(this.confirmPassLabel);
            this.loginInfoGroup.Controls.Add(this.passLabel);
            this.loginInfoGroup.Controls.Add(this.userLabel);
            this.loginInfoGroup.Location = new System.Drawing.Point(16, 8);
            this.loginInfoGroup.Name = "loginInfoGroup";
            this.loginInfoGroup.Size = new System.Drawing.Size(368, 152);
            this.loginInfoGroup.TabIndex = 1;
            this.loginInfoGroup.TabStop = false;
            this.loginInfoGroup.Text = "Login Info";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ForeColor = System.Drawing.Color.Red;
            this.label7.Location = new System.Drawing.Point(109, 103);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(11, 13);
            this.label7.TabIndex = 19;
            this.label7.Text = "*";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Location = new System.Drawing.Point(109, 61);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(11, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "*";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.Color.Red;
            this.label5.Location = new System.Drawing.Point(109, 19);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(11, 13);
            this.label5.TabIndex = 17;
            this.label5.Text = "*";
            // 
            // loginInfoIcon
            // 
            this.loginInfoIcon.Image = ((System.Drawing.Image)(resources.GetObject("loginInfoIcon.Image")));
            this.loginInfoIcon.Location = new System.Drawing.Point(30, 19);
            this.loginInfoIcon.Name = "loginInfoIcon";
            this.loginInfoIcon.Size = new System.Drawing.Size(64, 68);
            this.loginInfoIcon.TabIndex = 6;
            this.loginInfoIcon.TabStop = false;
            // 
            // confirmPassTextbox
            // 
            this.confirmPassTextbox.Location = new System.Drawing.Point(120, 119);
            this.confirmPassTextbox.Name = "confirmPassTextbox";
            this.confirmPassTextbox.PasswordChar = '*';
            this.confirmPassTextbox.Size = new System.Drawing.Size(144, 20);
            this.confirmPassTextbox.TabIndex = 5;
            this.confirmPassTextbox.TextChanged += new System.EventHandler(this.confirmPassTextbox_TextChanged);
            // 
            // passTextbox
            // 
            this.passTextbox.Location = new System.Drawing.Point(120, 77);
            this.passTextbox.Name = "passTextbox";
            this.passTextbox.PasswordChar = '*';
            this.passTextbox.Size = new System.Drawing.Size(144, 20);
            this.passTextbox.TabIndex = 3;
            this.passTextbox.TextChanged += new System.EventHandler(this.passTextbox_TextChanged);
            // 
            // userTextbox
            // 
            this.userTextbox.Location = new System.Drawing.Point(120, 35);
            this.userTextbox.Name = "userTextbox";
            this.userTextbox.Size = new System.Drawing.Size(184, 20);
            this.userTextbox.TabIndex = 1;
            this.userTextbox.TextChanged += new System.EventHandler(this.userTextbox_TextChanged);
            // 
            // confirmPassLabel
            // 
            this.confirmPassLabel.Location = new System.Drawing.Point(120, 100);
            this.confirmPassLabel.Name = "confirmPassLabel";
            this.confirmPassLabel.Size = new System.Drawing.Size(104, 16);
            this.confirmPassLabel.TabIndex = 4;
            this.confirmPassLabel.Text = "Confirm Password";
            this.confirmPassLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // passLabel
            // 
            this.passLabel.Location = new System.Drawing.Point(120, 58);
            this.passLabel.Name = "passLabel";
            this.passLabel.Size = new System.Drawing.Size(100, 16);
            this.passLabel.TabIndex = 2;
            this.passLabel.Text = "Password ";
            this.passLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userLabel
            // 
            this.userLabel.Location = new System.Drawing.Point(120, 16);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(100, 16);
            this.userLabel.TabIndex = 0;
            this.userLabel.Text = "Username";
            this.userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // accountSettingsGroup
            // 
            this.accountSettingsGroup.Controls.Add(this.securePicture);
            this.accountSettingsGroup.Controls.Add(this.label4);
            this.accountSettingsGroup.Controls.Add(this.label3);
            this.accountSettingsGroup.Controls.Add(this.label2);
            this.accountSettingsGroup.Controls.Add(this.label1);
            this.accountSettingsGroup.Controls.Add(this.nameTextbox);
            this.accountSettingsGroup.Controls.Add(this.nameLabel);
            this.accountSettingsGroup.Controls.Add(this.accountSettingsIcon);
            this.accountSettingsGroup.Controls.Add(this.phoneTextbox);
            this.accountSettingsGroup.Controls.Add(this.businessTextbox);
            this.accountSettingsGroup.Controls.Add(this.confirmEmailTextbox);
            this.accountSettingsGroup.Controls.Add(this.emailTextbox);
            this.accountSettingsGroup.Controls.Add(this.phoneLabel);
            this.accountSettingsGroup.Controls.Add(this.businessLabel);
            this.accountSettingsGroup.Controls.Add(this.confirmEmailLabel);
            this.accountSettingsGroup.Controls.Add(this.emailLabel);
            this.accountSettingsGroup.Location = new System.Drawing.Point(16, 168);
            this.accountSettingsGroup.Name = "accountSettingsGroup";
            this.accountSettingsGroup.Size = new System.Drawing.Size(368, 240);
            this.accountSettingsGroup.TabIndex = 2;
            this.accountSettingsGroup.TabStop = false;
            this.accountSettingsGroup.Text = "Account Settings";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Red;
            this.label4.Location = new System.Drawing.Point(109, 190);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(11, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "*";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Red;
            this.label3.Location = new System.Drawing.Point(109, 148);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(11, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "*";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(109, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(11, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "*";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(109, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(11, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "*";
            // 
            // nameTextbox
            // 
            this.nameTextbox.Location = new System.Drawing.Point(120, 38);
            this.nameTextbox.MaxLength = 10000;
            this.nameTextbox.Name = "nameTextbox";
            this.nameTextbox.Size = new System.Drawing.Size(208, 20);
            this.nameTextbox.TabIndex = 1;
            this.nameTextbox.TextChanged += new System.EventHandler(this.nameTextbox_TextChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(120, 19);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(88, 16);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // accountSettingsIcon
            // 
            this.accountSettingsIcon.Image = ((System.Drawing.Image)(resources.GetObject("accountSettingsIcon.Image")));
            this.accountSettingsIcon.Location = new System.Drawing.Point(30, 19);
            this.accountSettingsIcon.Name = "accountSettingsIcon";
            this.accountSettingsIcon.Size = new System.Drawing.Size(64, 68);
            this.accountSettingsIcon.TabIndex = 11;
            this.accountSettingsIcon.TabStop = false;
            // 
            // phoneTextbox
            // 
            this.phoneTextbox.Location = new System.Drawing.Point(120, 206);
            this.phoneTextbox.MaxLength = 20;
            this.phoneTextbox.Name = "phoneTextbox";
            this.phoneTextbox.Size = new System.Drawing.Size(140, 20);
            this.phoneTextbox.TabIndex = 9;
            this.phoneTextbox.TextChanged += new System.EventHandler(this.phoneTextbox_TextChanged);
            // 
            // businessTextbox
            // 
            this.businessTextbox.Location = new System.Drawing.Point(120, 80);
            this.businessTextbox.Name = "businessTextbox";
            this.businessTextbox.Size = new System.Drawing.Size(232, 20);
            this.businessTextbox.TabIndex = 3;
            // 
            // confirmEmailTextbox
            // 
            this.confirmEmailTextbox.Location = new System.Drawing.Point(120, 164);
            this.confirmEmailTextbox.Name = "confirmEmailTextbox";
            this.confirmEmailTextbox.Size = new System.Drawing.Size(232, 20);
            this.confirmEmailTextbox.TabIndex = 7;
            this.confirmEmailTextbox.TextChanged += new System.EventHandler(this.confirmEmailTextbox_TextChanged);
            // 
            // emailTextbox
            // 
            this.emailTextbox.Location = new System.Drawing.Point(120, 122);
            this.emailTextbox.Name = "emailTextbox";
            this.emailTextbox.Size = new System.Drawing.Size(232, 20);
            this.emailTextbox.TabIndex = 5;
            this.emailTextbox.TextChanged += new System.EventHandler(this.emailTextbox_TextChanged);
            // 
            // phoneLabel
            // 
            this.phoneLabel.Location = new System.Drawing.Point(120, 187);
            this.phoneLabel.Name = "phoneLabel";
            this.phoneLabel.Size = new System.Drawing.Size(88, 16);
            this.phoneLabel.TabIndex = 8;
            this.phoneLabel.Text = "Phone Number";
            this.phoneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // businessLabel
            // 
            this.businessLabel.Location = new System.Drawing.Point(120, 61);
            this.businessLabel.Name = "businessLabel";
            this.businessLabel.Size = new System.Drawing.Size(88, 16);
            this.businessLabel.TabIndex = 2;
            this.businessLabel.Text = "Company Name";
            this.businessLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // confirmEmailLabel
            // 
            this.confirmEmailLabel.Location = new System.Drawing.Point(120, 145);
            this.confirmEmailLabel.Name = "confirmEmailLabel";
            this.confirmEmailLabel.Size = new System.Drawing.Size(171, 16);
            this.confirmEmailLabel.TabIndex = 6;
            this.confirmEmailLabel.Text = "Confirm Email Address";
            this.confirmEmailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(120, 103);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(88, 16);
            this.emailLabel.TabIndex = 4;
            this.emailLabel.Text = "Email Address";
            this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tandcCheckbox
            // 
            this.tandcCheckbox.Location = new System.Drawing.Point(16, 418);
            this.tandcCheckbox.Name = "tandcCheckbox";
            this.tandcCheckbox.Size = new System.Drawing.Size(280, 24);
            this.tandcCheckbox.TabIndex = 3;
            this.tandcCheckbox.Text = "I have read and agree to the terms && conditions";
            this.tandcCheckbox.CheckedChanged += new System.EventHandler(this.tandcCheckbox_CheckedChanged);
            // 
            // termsAndConditionsLink
            // 
            this.termsAndConditionsLink.Location = new System.Drawing.Point(264, 418);
            this.termsAndConditionsLink.Name = "termsAndConditionsLink";
            this.termsAndConditionsLink.Size = new System.Drawing.Size(104, 23);
            this.termsAndConditionsLink.TabIndex = 4;
            this.termsAndConditionsLink.TabStop = true;
            this.termsAndConditionsLink.Text = "Terms && Conditions";
            this.termsAndConditionsLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.termsAndConditionsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.termsAndConditionsLink_LinkClicked);
            // 
            // createAccountButton
            // 
            this.createAccountButton.Enabled = false;
            this.createAccountButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.createAccountButton.Location = new System.Drawing.Point(288, 458);
            this.createAccountButton.Name = "createAccountButton";
            this.createAccountButton.Size = new System.Drawing.Size(96, 23);
            this.createAccountButton.TabIndex = 0;
            this.createAccountButton.Text = "&Create Account";
            this.createAccountButton.Click += new System.EventHandler(this.createAccountButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(208, 458);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // requiredFieldLabel
            // 
            this.requiredFieldLabel.ForeColor = System.Drawing.Color.Red;
            this.requiredFieldLabel.Location = new System.Drawing.Point(16, 458);
            this.requiredFieldLabel.Name = "requiredFieldLabel";
            this.requiredFieldLabel.Size = new System.Drawing.Size(100, 16);
            this.requiredFieldLabel.TabIndex = 5;
            this.requiredFieldLabel.Text = "* = Required Field";
            this.requiredFieldLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // securePicture
            // 
            this.securePicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.securePicture.Image = ((System.Drawing.Image)(resources.GetObject("securePicture.Image")));
            this.securePicture.Location = new System.Drawing.Point(45, 127);
            this.securePicture.Name = "securePicture";
            this.securePicture.Size = new System.Drawing.Size(37, 34);
            this.securePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.securePicture.TabIndex = 17;
            this.securePicture.TabStop = false;
            this.securePicture.Click += new System.EventHandler(this.securePicture_Click);
            // 
            // SetupNewAccountForm
            // 
            this.AcceptButton = this.createAccountButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(394, 494);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.createAccountButton);
            this.Controls.Add(this.termsAndConditionsLink);
            this.Controls.Add(this.tandcCheckbox);
            this.Controls.Add(this.accountSettingsGroup);
            this.Controls.Add(this.loginInfoGroup);
            this.Controls.Add(this.requiredFieldLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SetupNewAccountForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create New FaxIt Nice Account";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetupNewAccountForm_FormClosing);
            this.loginInfoGroup.ResumeLayout(false);
            this.loginInfoGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.loginInfoIcon)).EndInit();
            this.accountSettingsGroup.ResumeLayout(false);
            this.accountSettingsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.accountSettingsIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.securePicture)).EndInit();
            this.ResumeLayout(false);

        }

        private void termsAndConditionsLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // Blocks the UI thread until the fetch ends, so both fields are final before they are
            // read. A slow server freezes the dialog for that long.
            termsAndConditionsThread.Join();
            Uri termsUri;
            // Only an absolute http or https URL is opened in the browser. Otherwise the text
            // fetched in getTermsAndConditions is shown in-app; a failed fetch set the fallback URL.
            if(termsAndConditionsURL != null
                && Uri.TryCreate(termsAndConditionsURL, UriKind.Absolute, out termsUri)
                && (termsUri.Scheme == Uri.UriSchemeHttp || termsUri.Scheme == Uri.UriSchemeHttps)) {
                System.Diagnostics.Process.Start(termsUri.AbsoluteUri);
            } else {
                GlobalForms.TermsAndConditionsFrm.TermsAndConditions = this.termsAndConditions;
                GlobalForms.TermsAndConditionsFrm.Show();
            }
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // The button's DialogResult is Cancel, so a modal showing also ends through that; Hide
            // covers the non-modal case.
            this.Hide();
        }
		
		/// <summary>
		/// Trim makes whitespace-only input count as empty. For example, "   " in the phone box
		/// gives length 0 and keeps the button disabled. The company name is not required.
		/// </summary>
		private void updateCreateButtonState() {
			createAccountButton.Enabled = tandcCheckbox.Checked
                && phoneTextbox.Text.Trim().Length > 0
				&& userTextbox.Text.Trim().Length > 0
                && passTextbox.Text.Trim().Length > 0
                && confirmPassTextbox.Text.Trim().Length > 0
                && emailTextbox.Text.Trim().Length > 0
                && confirmEmailTextbox.Text.Trim().Length > 0
                && nameTextbox.Text.Trim().Length > 0;
		}

		private void createAccountButton_Click(object sender, System.EventArgs e) {
			// checkForErrors returns true when something is wrong and has already shown the
			// message box, so registration proceeds only on false.
			if(!checkForErrors()) {
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				// Lets the wait cursor paint before the registration call blocks the UI thread.
				Application.DoEvents();

                UserPreferences userPrefs = UserPreferences.instance();
                string username = userTextbox.Text.Trim();
                string password = passTextbox.Text.Trim();
                string email = emailTextbox.Text.Trim();
                string name = nameTextbox.Text.Trim();
                string howDidYouHear = userPrefs.ReferralMedium;
                string phone = phoneTextbox.Text.Trim();
                string businessName = businessTextbox.Text.Trim();
                XmlRpcStruct registerUserResultStruct;
                try {
                    registerUserResultStruct = EvbeBexClient.Instance.registerUser(name, username, password, email, businessName, phone, "", howDidYouHear);
                } catch(Exception err) {
                    // A failed call (the server unreachable, say) is shown, and the dialog stays open.
                    SubmitError.LogError(err);
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                    System.Windows.Forms.MessageBox.Show(this, err.Message, "Error Creating Account", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                // A Status of 1 means success. Any other value is treated as failure, and the
                // reply's "Error" text is shown.
                int status = Convert.ToInt32(registerUserResultStruct["Status"]);
                if(status == 1) {
                    // Every preference is overwritten, and the billing fields, alternate email and
                    // list indices are reset to empty or 0, so nothing from an earlier account
                    // carries over.
                    userPrefs.EmailAddress = email;
                    userPrefs.Username = username;
                    userPrefs.Password = password;
                    userPrefs.Name = name;
                    userPrefs.PrimaryPhone = phone;
                    userPrefs.PrimaryFax = "";
                    userPrefs.BusinessName = businessName;
                    userPrefs.DisableAutoCoverPage = false;
                    userPrefs.UseAltEmailAddress = false;
                    userPrefs.AltEmailAddress = "";
                    userPrefs.DefaultCountryIndex = 0;
                    userPrefs.BillingName = "";
                    userPrefs.BillingZipCode = "";
                    userPrefs.BillingAddress = "";
                    userPrefs.TopUpAmountIndex = 0;
                    // Saved before the balance call, so the new credentials persist even if that
                    // call throws.
                    userPrefs.saveSettings();
					
					// Get the user's balance (with the bonus)
                    FaxItCreditBalance balance = new FaxItCreditBalance(EvbeBexClient.Instance.getFaxItCreditBalance(userPrefs.Username, userPrefs.Password));

                    GlobalForms.NewAccountSetup();
                    showSuccessMessage(balance);
                    
                    this.Hide();
                } else {
                    System.Windows.Forms.MessageBox.Show(this, (string)registerUserResultStruct["Error"], "Error Creating Account", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                // Reached on both success and failure. The exception path resets the cursor itself
                // before returning.
                this.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}
		
		/// <summary>
		/// Chooses the next window from the balance. For example, 0.0 shows an OK box and opens the
		/// add-credit form, while 0.5 asks a Yes/No question. Only Yes opens the file-selection
		/// form; No leaves this dialog open.
		/// </summary>
		private void showSuccessMessage(FaxItCreditBalance newBalance) {
			string message = "Congratulations, you have successfully setup a FaxIt Nice account.";
			bool userReceivedBonus = newBalance.USDBalance > 0.0f;
			if(userReceivedBonus) {
				message += "\r\nWould you like to send a FREE fax now with your bonus FaxIt Credit?";
				DialogResult result = System.Windows.Forms.MessageBox.Show(this, message, "Account Created", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				if(result.Equals(System.Windows.Forms.DialogResult.Yes)) {
					// Hidden first, then the target form is recreated, shown, restored from
					// minimized and brought to the front.
					this.Hide();
					GlobalForms.RecreateSendFaxForms();
					GlobalForms.SelectFilesToFaxFrm.Show();
					GlobalForms.SelectFilesToFaxFrm.WindowState = System.Windows.Forms.FormWindowState.Normal;
					GlobalForms.SelectFilesToFaxFrm.Activate();
				}
			} else {
				System.Windows.Forms.MessageBox.Show(this, message, "Account Created", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				this.Hide();
				GlobalForms.RecreateAddFaxItCreditForm();
				GlobalForms.AddFaxItCreditFrm.Show();
				GlobalForms.AddFaxItCreditFrm.WindowState = System.Windows.Forms.FormWindowState.Normal;
				GlobalForms.AddFaxItCreditFrm.Activate();
			}
		}

		private DialogResult showConfirmDialog() {
			string title = "Confirm Account Creation";
			string message = "Are you sure you want to create a new account?";
			// Returns the button the user pressed, Yes or No.
			return System.Windows.Forms.MessageBox.Show(this, message, title, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
		}

		private bool checkForErrors() {
			ArrayList errors = new ArrayList();
            if (userTextbox.Text.Equals(String.Empty)) {
				errors.Add("Please enter a username");
			}
            if (nameTextbox.Text.Equals(String.Empty)) {
                errors.Add("Please enter your name");
            }
            if (phoneTextbox.Text.Equals(String.Empty)) {
                errors.Add("Please enter your phone number");
            }
			if(!passTextbox.Text.Equals(confirmPassTextbox.Text)) {
				errors.Add("Passwords do not match");
			}
            if (!emailTextbox.Text.Equals(confirmEmailTextbox.Text)) {
                errors.Add("Email addresses do not match");
            }
			if(errors.Count > 0) {
				string message = "Could not create a new account for the following reason(s):";
				int i = 1;
				foreach(string error in errors) {
					message += "\r\n\t(" + i++ + ") " + error;
				}
                System.Windows.Forms.MessageBox.Show(this, message, "Account Creation Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
			// True means errors were found and already shown.
			return errors.Count > 0;
		}

		/// <summary>
		/// This handler and the seven below it only recompute the button state.
		/// </summary>
		private void userTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void nameTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void passTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void confirmPassTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void emailTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void confirmEmailTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void tandcCheckbox_CheckedChanged(object sender, System.EventArgs e) {
		    updateCreateButtonState();
		}
		
		private void phoneTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

        private void SetupNewAccountForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            // The form is only ever shown with ShowDialog, so closing hides it instead of disposing
            // it and this instance can be shown again. Whichever way it was hidden, it ends with a
            // DialogResult: Mono gives input back to the forms ShowDialog disabled (the main window
            // among them) only when the close goes through with one.
            if (this.DialogResult == DialogResult.None) this.DialogResult = DialogResult.Cancel;
		}

        private void securePicture_Click(object sender, EventArgs e)
        {
            // Opens the security-verification page with the system's default handler for that URL.
            System.Diagnostics.Process.Start(MainApplicationUI.SecurityVerificationURL);
        }
	}
}

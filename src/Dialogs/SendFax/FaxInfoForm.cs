/*
 * Collects fax delivery and cover-page details as one step of a wizard, reading and writing them
 * to the shared FaxData instance. On construction the controls are filled from FaxData. Each edit
 * to the name, email, country, number or subject runs validation again, which shows or hides the
 * warning icons and enables Next only when every check passes. Back and Next save the trimmed
 * values to FaxData, hide this form, and bring up the previous or following form held in
 * GlobalForms. Cancel and user closes only hide the form, so the instance keeps its field contents
 * between visits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Welveno.Datatypes;

namespace Welveno.Dialogs.SendFax
{
	public class FaxInfoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Label countryLabel;
		private System.Windows.Forms.Label faxNumberLabel;
		private System.Windows.Forms.TextBox emailBox;
		private System.Windows.Forms.ComboBox countryComboBox;
		private System.Windows.Forms.TextBox numberBox;
		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.TextBox subjectBox;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.PictureBox deliveryIcon;
		private System.Windows.Forms.PictureBox faxIcon;
		private System.Windows.Forms.GroupBox deliveryGroupBox;
		private System.Windows.Forms.GroupBox coverLetterDetailsGroupBox;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.CheckBox disableCoverPageCheckbox;
		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox commentsBox;
		/// <summary>
		/// The failure icons start hidden; AllInputIsValid is the only code here that changes their
		/// visibility.
		/// </summary>
		private System.Windows.Forms.PictureBox imgFaxNumberFail;
		private System.Windows.Forms.PictureBox imgRcptEmailFail;
		private System.Windows.Forms.PictureBox imgNameFail;
		private System.Windows.Forms.PictureBox imgSubjectFail;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public FaxInfoForm()
        {
            // InitializeComponent must run first, because it creates the controls that loadFaxData
            // fills and wires the handlers that these assignments trigger.
            InitializeComponent();
            CenterToParent();
            loadFaxData();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaxInfoForm));
            this.nameLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.deliveryGroupBox = new System.Windows.Forms.GroupBox();
            this.imgNameFail = new System.Windows.Forms.PictureBox();
            this.imgRcptEmailFail = new System.Windows.Forms.PictureBox();
            this.imgFaxNumberFail = new System.Windows.Forms.PictureBox();
            this.deliveryIcon = new System.Windows.Forms.PictureBox();
            this.numberBox = new System.Windows.Forms.TextBox();
            this.countryComboBox = new System.Windows.Forms.ComboBox();
            this.emailBox = new System.Windows.Forms.TextBox();
            this.nameBox = new System.Windows.Forms.TextBox();
            this.faxNumberLabel = new System.Windows.Forms.Label();
            this.countryLabel = new System.Windows.Forms.Label();
            this.coverLetterDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.imgSubjectFail = new System.Windows.Forms.PictureBox();
            this.commentsBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.faxIcon = new System.Windows.Forms.PictureBox();
            this.disableCoverPageCheckbox = new System.Windows.Forms.CheckBox();
            this.subjectBox = new System.Windows.Forms.TextBox();
            this.subjectLabel = new System.Windows.Forms.Label();
            this.nextButton = new System.Windows.Forms.Button();
            this.backButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.deliveryGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgNameFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgRcptEmailFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgFaxNumberFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deliveryIcon)).BeginInit();
            this.coverLetterDetailsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgSubjectFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.faxIcon)).BeginInit();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(104, 16);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(104, 16);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Recipient Name";
            this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(104, 58);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(104, 16);
            this.emailLabel.TabIndex = 1;
            this.emailLabel.Text = "Recipient Email";
            this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // deliveryGroupBox
            // 
            this.deliveryGroupBox.Controls.Add(this.imgNameFail);
            this.deliveryGroupBox.Controls.Add(this.imgRcptEmailFail);
            this.deliveryGroupBox.Controls.Add(this.imgFaxNumberFail);
            this.deliveryGroupBox.Controls.Add(this.deliveryIcon);
            this.deliveryGroupBox.Controls.Add(this.numberBox);
            this.deliveryGroupBox.Controls.Add(this.countryComboBox);
            this.deliveryGroupBox.Controls.Add(this.emailBox);
            this.deliveryGroupBox.Controls.Add(this.nameBox);
            this.deliveryGroupBox.Controls.Add(this.faxNumberLabel);
            this.deliveryGroupBox.Controls.Add(this.countryLabel);
            this.deliveryGroupBox.Controls.Add(this.nameLabel);
            this.deliveryGroupBox.Controls.Add(this.emailLabel);
            this.deliveryGroupBox.Location = new System.Drawing.Point(12, 56);
            this.deliveryGroupBox.Name = "deliveryGroupBox";
            this.deliveryGroupBox.Size = new System.Drawing.Size(416, 194);
            this.deliveryGroupBox.TabIndex = 2;
            this.deliveryGroupBox.TabStop = false;
            this.deliveryGroupBox.Text = "Delivery Details";
            // 
            // imgNameFail
            // 
            this.imgNameFail.Image = ((System.Drawing.Image)(resources.GetObject("imgNameFail.Image")));
            this.imgNameFail.Location = new System.Drawing.Point(390, 35);
            this.imgNameFail.Name = "imgNameFail";
            this.imgNameFail.Size = new System.Drawing.Size(20, 20);
            this.imgNameFail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgNameFail.TabIndex = 12;
            this.imgNameFail.TabStop = false;
            this.imgNameFail.Visible = false;
            // 
            // imgRcptEmailFail
            // 
            this.imgRcptEmailFail.Image = ((System.Drawing.Image)(resources.GetObject("imgRcptEmailFail.Image")));
            this.imgRcptEmailFail.Location = new System.Drawing.Point(390, 77);
            this.imgRcptEmailFail.Name = "imgRcptEmailFail";
            this.imgRcptEmailFail.Size = new System.Drawing.Size(20, 20);
            this.imgRcptEmailFail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgRcptEmailFail.TabIndex = 10;
            this.imgRcptEmailFail.TabStop = false;
            this.imgRcptEmailFail.Visible = false;
            // 
            // imgFaxNumberFail
            // 
            this.imgFaxNumberFail.Image = ((System.Drawing.Image)(resources.GetObject("imgFaxNumberFail.Image")));
            this.imgFaxNumberFail.Location = new System.Drawing.Point(390, 162);
            this.imgFaxNumberFail.Name = "imgFaxNumberFail";
            this.imgFaxNumberFail.Size = new System.Drawing.Size(20, 20);
            this.imgFaxNumberFail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgFaxNumberFail.TabIndex = 9;
            this.imgFaxNumberFail.TabStop = false;
            this.imgFaxNumberFail.Visible = false;
            // 
            // deliveryIcon
            // 
            this.deliveryIcon.Image = ((System.Drawing.Image)(resources.GetObject("deliveryIcon.Image")));
            this.deliveryIcon.Location = new System.Drawing.Point(16, 19);
            this.deliveryIcon.Name = "deliveryIcon";
            this.deliveryIcon.Size = new System.Drawing.Size(64, 64);
            this.deliveryIcon.TabIndex = 8;
            this.deliveryIcon.TabStop = false;
            // 
            // numberBox
            // 
            this.numberBox.Location = new System.Drawing.Point(104, 162);
            this.numberBox.Name = "numberBox";
            this.numberBox.Size = new System.Drawing.Size(288, 20);
            this.numberBox.TabIndex = 4;
            this.numberBox.TextChanged += new System.EventHandler(this.numberBox_TextChanged);
            // 
            // countryComboBox
            // 
            this.countryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.countryComboBox.Location = new System.Drawing.Point(104, 119);
            this.countryComboBox.Name = "countryComboBox";
            this.countryComboBox.Size = new System.Drawing.Size(288, 21);
            this.countryComboBox.TabIndex = 3;
            this.countryComboBox.SelectedIndexChanged += new System.EventHandler(this.countryComboBox_SelectedIndexChanged);
            // 
            // emailBox
            // 
            this.emailBox.Location = new System.Drawing.Point(104, 77);
            this.emailBox.Name = "emailBox";
            this.emailBox.Size = new System.Drawing.Size(288, 20);
            this.emailBox.TabIndex = 2;
            this.emailBox.Leave += new System.EventHandler(this.emailBox_Leave);
            this.emailBox.TextChanged += new System.EventHandler(this.emailBox_TextChanged);
            // 
            // nameBox
            // 
            this.nameBox.Location = new System.Drawing.Point(104, 35);
            this.nameBox.Name = "nameBox";
            this.nameBox.Size = new System.Drawing.Size(288, 20);
            this.nameBox.TabIndex = 1;
            this.nameBox.TextChanged += new System.EventHandler(this.nameBox_TextChanged);
            // 
            // faxNumberLabel
            // 
            this.faxNumberLabel.Location = new System.Drawing.Point(101, 143);
            this.faxNumberLabel.Name = "faxNumberLabel";
            this.faxNumberLabel.Size = new System.Drawing.Size(216, 16);
            this.faxNumberLabel.TabIndex = 3;
            this.faxNumberLabel.Text = "Fax Number (Without the country code)";
            this.faxNumberLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // countryLabel
            // 
            this.countryLabel.Location = new System.Drawing.Point(104, 100);
            this.countryLabel.Name = "countryLabel";
            this.countryLabel.Size = new System.Drawing.Size(160, 16);
            this.countryLabel.TabIndex = 2;
            this.countryLabel.Text = "Select a destination country";
            this.countryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // coverLetterDetailsGroupBox
            // 
            this.coverLetterDetailsGroupBox.BackColor = System.Drawing.SystemColors.Control;
            this.coverLetterDetailsGroupBox.Controls.Add(this.label2);
            this.coverLetterDetailsGroupBox.Controls.Add(this.imgSubjectFail);
            this.coverLetterDetailsGroupBox.Controls.Add(this.commentsBox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.label1);
            this.coverLetterDetailsGroupBox.Controls.Add(this.faxIcon);
            this.coverLetterDetailsGroupBox.Controls.Add(this.disableCoverPageCheckbox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.subjectBox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.subjectLabel);
            this.coverLetterDetailsGroupBox.Location = new System.Drawing.Point(12, 258);
            this.coverLetterDetailsGroupBox.Name = "coverLetterDetailsGroupBox";
            this.coverLetterDetailsGroupBox.Size = new System.Drawing.Size(416, 200);
            this.coverLetterDetailsGroupBox.TabIndex = 3;
            this.coverLetterDetailsGroupBox.TabStop = false;
            this.coverLetterDetailsGroupBox.Text = "Cover Page Options";
            // 
            // imgSubjectFail
            // 
            this.imgSubjectFail.Image = ((System.Drawing.Image)(resources.GetObject("imgSubjectFail.Image")));
            this.imgSubjectFail.Location = new System.Drawing.Point(390, 35);
            this.imgSubjectFail.Name = "imgSubjectFail";
            this.imgSubjectFail.Size = new System.Drawing.Size(20, 20);
            this.imgSubjectFail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgSubjectFail.TabIndex = 11;
            this.imgSubjectFail.TabStop = false;
            this.imgSubjectFail.Visible = false;
            // 
            // commentsBox
            // 
            this.commentsBox.AcceptsReturn = true;
            this.commentsBox.Location = new System.Drawing.Point(104, 77);
            this.commentsBox.Multiline = true;
            this.commentsBox.Name = "commentsBox";
            this.commentsBox.Size = new System.Drawing.Size(288, 110);
            this.commentsBox.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(104, 96);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 16);
            this.label1.TabIndex = 10;
            this.label1.Text = "Comments";
            // 
            // faxIcon
            // 
            this.faxIcon.Image = ((System.Drawing.Image)(resources.GetObject("faxIcon.Image")));
            this.faxIcon.Location = new System.Drawing.Point(16, 19);
            this.faxIcon.Name = "faxIcon";
            this.faxIcon.Size = new System.Drawing.Size(64, 64);
            this.faxIcon.TabIndex = 9;
            this.faxIcon.TabStop = false;
            // 
            // disableCoverPageCheckbox
            // 
            this.disableCoverPageCheckbox.Location = new System.Drawing.Point(16, 145);
            this.disableCoverPageCheckbox.Name = "disableCoverPageCheckbox";
            this.disableCoverPageCheckbox.Size = new System.Drawing.Size(82, 42);
            this.disableCoverPageCheckbox.TabIndex = 6;
            this.disableCoverPageCheckbox.Text = "Disable cover page";
            this.disableCoverPageCheckbox.CheckedChanged += new System.EventHandler(this.disableCoverPageCheckbox_CheckedChanged);
            // 
            // subjectBox
            // 
            this.subjectBox.Location = new System.Drawing.Point(104, 35);
            this.subjectBox.Name = "subjectBox";
            this.subjectBox.Size = new System.Drawing.Size(288, 20);
            this.subjectBox.TabIndex = 5;
            this.subjectBox.TextChanged += new System.EventHandler(this.subjectBox_TextChanged);
            // 
            // subjectLabel
            // 
            this.subjectLabel.Location = new System.Drawing.Point(101, 16);
            this.subjectLabel.Name = "subjectLabel";
            this.subjectLabel.Size = new System.Drawing.Size(88, 16);
            this.subjectLabel.TabIndex = 0;
            this.subjectLabel.Text = "Subject";
            // 
            // nextButton
            // 
            this.nextButton.Enabled = false;
            this.nextButton.Location = new System.Drawing.Point(353, 473);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 10;
            this.nextButton.Text = "Next >>";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(273, 473);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 23);
            this.backButton.TabIndex = 9;
            this.backButton.Text = "<< Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(11, 473);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-16, -8);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(504, 56);
            this.titlePanel.TabIndex = 7;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(27, 18);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(416, 32);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Use this page to enter the fax delivery details. You can add a cover page with comments if you wish";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(101, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 12;
            this.label2.Text = "Comments";
            // 
            // FaxInfoForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(442, 509);
            this.Controls.Add(this.titlePanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.coverLetterDetailsGroupBox);
            this.Controls.Add(this.deliveryGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FaxInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Fax Details";
            this.VisibleChanged += new System.EventHandler(this.FaxInfoForm_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FaxInfoForm_FormClosing);
            this.deliveryGroupBox.ResumeLayout(false);
            this.deliveryGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgNameFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgRcptEmailFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgFaxNumberFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deliveryIcon)).EndInit();
            this.coverLetterDetailsGroupBox.ResumeLayout(false);
            this.coverLetterDetailsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgSubjectFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.faxIcon)).EndInit();
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		public void loadFaxData() 
		{
			FaxData d = FaxData.instance();

			if (d.SupportedCountries != null) 
			{
				countryComboBox.Items.Clear();
				foreach (Welveno.Datatypes.SupportedCountry country in d.SupportedCountries) 
				{
					// Each item reads as Country (+CountryCode); for example, a country X with
					// code 44 shows as "X (+44)". The item order matches SupportedCountries, so a
					// combo index and a FaxData.CountryIndex refer to the same entry.
					countryComboBox.Items.Add(country.Country + " (+" + country.CountryCode + ")");
				}

				// Setting SelectedIndex raises SelectedIndexChanged, and the text assignments
				// below raise TextChanged, so loading runs validation as well. ComboBox throws if
				// CountryIndex is outside -1 to the item count minus one.
				countryComboBox.SelectedIndex = d.CountryIndex;
			}
			
			nameBox.Text = d.RecipientName;
			subjectBox.Text = d.Subject;
			emailBox.Text = d.RecipientEmail;
			numberBox.Text = d.FaxNumber;
			disableCoverPageCheckbox.Checked = d.DisableCoverLetter;
			// Keeps the comments box in step with the loaded checkbox value, in case setting
			// Checked raises no CheckedChanged event because the value is unchanged.
			commentsBox.Enabled = !disableCoverPageCheckbox.Checked;
			commentsBox.Lines = d.CoverLetterComments;
		}


		private void disableCoverPageCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			commentsBox.Enabled = !disableCoverPageCheckbox.Checked;			
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			// Saves before leaving even when the input is invalid, so the values are back in place
			// when the form is shown again. Only Next is gated by validation.
			saveFaxData();
			this.Hide();
			GlobalForms.SelectFilesToFaxFrm.Show();
			GlobalForms.SelectFilesToFaxFrm.WindowState = System.Windows.Forms.FormWindowState.Normal;
			GlobalForms.SelectFilesToFaxFrm.Activate();
		}

		private void nameBox_TextChanged(object sender, System.EventArgs e)
		{
			updateNextButton();
		}

		private void updateNextButton()
		{
			nextButton.Enabled = AllInputIsValid(); 
		}

		private bool AllInputIsValid()
		{
			// Checking has a side effect: each failure icon is shown or hidden here, and the
			// result is read back from those icons; the country, which has no icon, must be chosen.
			imgNameFail.Visible = !receiverNameIsValid();
			imgRcptEmailFail.Visible  = !receiverEmailBoxIsValid();
			imgFaxNumberFail.Visible = !numberBoxIsValid();
			imgSubjectFail.Visible = !subjectIsValid();

			return  (!imgNameFail.Visible && !imgFaxNumberFail.Visible && !imgRcptEmailFail.Visible && !imgSubjectFail.Visible && countryComboBox.SelectedIndex >= 0);
		}


		private bool subjectIsValid()
		{
			// Trimmed as the name is, since the subject is saved trimmed.
			return (subjectBox.Text.Trim().Length > 0);
		}

		private bool receiverNameIsValid()
		{
			return (nameBox.Text.Trim().Length > 0);
		}

		private bool receiverEmailBoxIsValid()
		{
			// An empty box counts as valid, so the email is optional. Text made only of spaces is
			// neither empty nor long enough after trimming, so it fails.
			bool valid = (emailBox.Text.Equals(string.Empty));

			if(emailBox.Text.Trim().Length>0)
			{
				// Letters and digits, with single separators between them; a separator must be
				// followed by a letter or digit, so each character has one way to match.
				string emailPattern = @"^([a-zA-Z0-9](?:[a-zA-Z0-9]|[\.\-\+_](?=[a-zA-Z0-9]))*)\@([a-zA-Z0-9](?:[a-zA-Z0-9]|[\.\-_](?=[a-zA-Z0-9]))*)\.([a-zA-Z0-9]{2,6})$";	
				Match m = Regex.Match(emailBox.Text,emailPattern,RegexOptions.None);
				valid = m.Success;
			}

			return valid;
		}

		private bool numberBoxIsValid()
		{
			bool valid = false;

			// Needs at least 4 characters after trimming, and then the untrimmed text must be all
			// digits. For example, "1234" passes, "123" fails the length check, and " 1234" passes
			// the length check but fails the pattern because of its leading space.
			if(numberBox.Text.Trim().Length > 3)
			{
				string faxPattern = @"^\d+$";			
				Match m = Regex.Match(numberBox.Text,faxPattern,RegexOptions.None);
				valid = m.Success;
			}

			return valid;
		}


		private void countryComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateNextButton();
		}

		private void subjectBox_TextChanged(object sender, System.EventArgs e)
		{
			updateNextButton();
		}

		private void numberBox_TextChanged(object sender, System.EventArgs e)
		{
			updateNextButton();
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			// Next can only be clicked after AllInputIsValid has passed, so the values saved here
			// have passed the checks.
			saveFaxData();
			this.Hide();
			GlobalForms.SendFaxFrm.Show();
			GlobalForms.SendFaxFrm.WindowState = System.Windows.Forms.FormWindowState.Normal;
			GlobalForms.SendFaxFrm.Activate();
		}
    
		private void saveFaxData()
		{	
			FaxData d = FaxData.instance();
            d.RecipientName = nameBox.Text.Trim();
			d.RecipientEmail = emailBox.Text.Trim();
            // Saves -1 when no country is selected, which loadFaxData accepts as the selected
            // index.
            d.CountryIndex = countryComboBox.SelectedIndex;
            d.FaxNumber = numberBox.Text.Trim();
            d.Subject = subjectBox.Text.Trim();
            d.DisableCoverLetter = disableCoverPageCheckbox.Checked;
            // The comments are saved even when the cover page is disabled, so they return if it is
            // enabled again.
            d.CoverLetterComments = commentsBox.Lines;
		}

		private void FaxInfoForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// A close by the user is turned into a hide, so the single instance stays alive for the
			// wizard to show again; disposing it would break later Show calls on the shared form.
			// Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			e.Cancel = true;
			Hide();
		}

		private void emailBox_TextChanged(object sender, System.EventArgs e)
		{
			updateNextButton();
		}

		private void FaxInfoForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// Refreshes the icons and Next each time the form is shown, because the wizard reuses
			// the same instance.
			if(Visible)
				updateNextButton();
		}

		private void emailBox_Leave(object sender, System.EventArgs e)
		{
			updateNextButton();
		}
    }
}

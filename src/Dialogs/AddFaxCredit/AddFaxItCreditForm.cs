/*
 * Dialog for buying FaxIt credit with a card. On construction it fetches the purchasable amounts
 * through the XML-RPC client, restores saved billing details from UserPreferences, fills the
 * expiry lists, and starts a thread that downloads and shows the current balance. Every input's
 * change event calls updatePurchaseButton, which enables Purchase only when all ten inputs are
 * non-empty. Purchase asks for confirmation, optionally saves the billing details, then sends the
 * purchase call and reports either the new balance or the server's error. The card and CVC boxes
 * share a key filter that drops non-digit keystrokes, and closing by the user hides the form
 * instead of disposing it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Welveno.Datatypes;
using CookComputing.XmlRpc;

namespace Welveno.Dialogs.AddFaxCredit
{
	public class AddFaxItCreditForm : System.Windows.Forms.Form
	{
		#region Widgets

		private System.Windows.Forms.GroupBox topUpGroupBox;
		private System.Windows.Forms.PictureBox topUpIcon;
		private System.Windows.Forms.ComboBox amountsComboBox;
		private System.Windows.Forms.Label selectAmountLabel;
		private System.Windows.Forms.GroupBox creditCardGroupBox;
		private System.Windows.Forms.PictureBox creditCardInfoIcon;
		private System.Windows.Forms.Label cardNoLabel;
		private System.Windows.Forms.Label expiryLabel;
		private System.Windows.Forms.TextBox cardNoTextbox;
		private System.Windows.Forms.ComboBox expMonthComboBox;
		private System.Windows.Forms.ComboBox expYearCombobox;
		private System.Windows.Forms.TextBox nameTextbox;
		private System.Windows.Forms.GroupBox billingGroupBox;
		private System.Windows.Forms.PictureBox addressIcon;
		private System.Windows.Forms.Button purchaseButton;
		private System.Windows.Forms.Label billingAddressLabel;
		private System.Windows.Forms.Label zipLabel;
		private System.Windows.Forms.TextBox zipTextBox;
		private System.Windows.Forms.CheckBox rememberSettingsCheckBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label firstNameLabel;
		/// <summary>
		/// Parallel to amountsComboBox.Items: item i was built from creditAmounts[i], so
		/// SelectedIndex looks up the purchase id and amount directly. Null until
		/// loadFaxItCreditAmounts has run.
		/// </summary>
		private FaxItCreditAmount[] creditAmounts;
		private TextBox billingAddressTextBox;
		#endregion

		private Label balanceTitleLabel;
		private Label balanceLabel;
		private Panel titlePanel;
		private PictureBox securePicture;
		private TextBox cityTextBox;
		private Label cityLabel;
		private Label cvcLabel;
		private TextBox cvcTextBox;
		private ComboBox stateComboBox;
		private Label stateLabel;
		private System.ComponentModel.Container components = null;

		public AddFaxItCreditForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ToolTip securityTip = new ToolTip();
			securityTip.SetToolTip(securePicture,"All information is transimtted securely over SSL");
			// Setting restored text fires the change handlers, and the explicit call afterwards
			// covers fields whose value did not change, so the button matches the restored state.
			loadSettings();
			updatePurchaseButton();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(AddFaxItCreditForm));
			this.topUpGroupBox = new System.Windows.Forms.GroupBox();
			this.topUpIcon = new System.Windows.Forms.PictureBox();
			this.amountsComboBox = new System.Windows.Forms.ComboBox();
			this.selectAmountLabel = new System.Windows.Forms.Label();
			this.creditCardGroupBox = new System.Windows.Forms.GroupBox();
			this.cvcLabel = new System.Windows.Forms.Label();
			this.cvcTextBox = new System.Windows.Forms.TextBox();
			this.securePicture = new System.Windows.Forms.PictureBox();
			this.creditCardInfoIcon = new System.Windows.Forms.PictureBox();
			this.expYearCombobox = new System.Windows.Forms.ComboBox();
			this.expMonthComboBox = new System.Windows.Forms.ComboBox();
			this.cardNoTextbox = new System.Windows.Forms.TextBox();
			this.nameTextbox = new System.Windows.Forms.TextBox();
			this.expiryLabel = new System.Windows.Forms.Label();
			this.firstNameLabel = new System.Windows.Forms.Label();
			this.cardNoLabel = new System.Windows.Forms.Label();
			this.billingGroupBox = new System.Windows.Forms.GroupBox();
			this.stateComboBox = new System.Windows.Forms.ComboBox();
			this.stateLabel = new System.Windows.Forms.Label();
			this.cityTextBox = new System.Windows.Forms.TextBox();
			this.cityLabel = new System.Windows.Forms.Label();
			this.addressIcon = new System.Windows.Forms.PictureBox();
			this.zipTextBox = new System.Windows.Forms.TextBox();
			this.zipLabel = new System.Windows.Forms.Label();
			this.billingAddressTextBox = new System.Windows.Forms.TextBox();
			this.billingAddressLabel = new System.Windows.Forms.Label();
			this.purchaseButton = new System.Windows.Forms.Button();
			this.rememberSettingsCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.balanceTitleLabel = new System.Windows.Forms.Label();
			this.balanceLabel = new System.Windows.Forms.Label();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.topUpGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.topUpIcon)).BeginInit();
			this.creditCardGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.securePicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.creditCardInfoIcon)).BeginInit();
			this.billingGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.addressIcon)).BeginInit();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topUpGroupBox
			// 
			this.topUpGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.topUpIcon,
																						this.amountsComboBox,
																						this.selectAmountLabel});
			this.topUpGroupBox.Location = new System.Drawing.Point(8, 40);
			this.topUpGroupBox.Name = "topUpGroupBox";
			this.topUpGroupBox.Size = new System.Drawing.Size(352, 80);
			this.topUpGroupBox.TabIndex = 1;
			this.topUpGroupBox.TabStop = false;
			this.topUpGroupBox.Text = "Select Top Up Amount";
			// 
			// topUpIcon
			// 
			this.topUpIcon.Image = ((System.Drawing.Image)(resources.GetObject("topUpIcon.Image")));
			this.topUpIcon.Location = new System.Drawing.Point(16, 15);
			this.topUpIcon.Name = "topUpIcon";
			this.topUpIcon.Size = new System.Drawing.Size(64, 60);
			this.topUpIcon.TabIndex = 3;
			this.topUpIcon.TabStop = false;
			// 
			// amountsComboBox
			// 
			this.amountsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.amountsComboBox.Location = new System.Drawing.Point(96, 40);
			this.amountsComboBox.Name = "amountsComboBox";
			this.amountsComboBox.Size = new System.Drawing.Size(232, 21);
			this.amountsComboBox.TabIndex = 1;
			this.amountsComboBox.SelectedIndexChanged += new System.EventHandler(this.amountsComboBox_SelectedIndexChanged);
			// 
			// selectAmountLabel
			// 
			this.selectAmountLabel.Location = new System.Drawing.Point(96, 24);
			this.selectAmountLabel.Name = "selectAmountLabel";
			this.selectAmountLabel.Size = new System.Drawing.Size(128, 16);
			this.selectAmountLabel.TabIndex = 0;
			this.selectAmountLabel.Text = "Amount To Purchase";
			this.selectAmountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// creditCardGroupBox
			// 
			this.creditCardGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.cvcLabel,
																							 this.cvcTextBox,
																							 this.securePicture,
																							 this.creditCardInfoIcon,
																							 this.expYearCombobox,
																							 this.expMonthComboBox,
																							 this.cardNoTextbox,
																							 this.nameTextbox,
																							 this.expiryLabel,
																							 this.firstNameLabel,
																							 this.cardNoLabel});
			this.creditCardGroupBox.Location = new System.Drawing.Point(8, 128);
			this.creditCardGroupBox.Name = "creditCardGroupBox";
			this.creditCardGroupBox.Size = new System.Drawing.Size(352, 150);
			this.creditCardGroupBox.TabIndex = 2;
			this.creditCardGroupBox.TabStop = false;
			this.creditCardGroupBox.Text = "Credit Card Info";
			// 
			// cvcLabel
			// 
			this.cvcLabel.Location = new System.Drawing.Point(282, 56);
			this.cvcLabel.Name = "cvcLabel";
			this.cvcLabel.Size = new System.Drawing.Size(33, 14);
			this.cvcLabel.TabIndex = 4;
			this.cvcLabel.Text = "CVC";
			this.cvcLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cvcTextBox
			// 
			this.cvcTextBox.Location = new System.Drawing.Point(282, 70);
			this.cvcTextBox.MaxLength = 4;
			this.cvcTextBox.Name = "cvcTextBox";
			this.cvcTextBox.Size = new System.Drawing.Size(46, 20);
			this.cvcTextBox.TabIndex = 5;
			this.cvcTextBox.TextChanged += new System.EventHandler(this.cvcTextBox_TextChanged);
			this.cvcTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cvcTextBox_KeyDown);
			this.cvcTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cvcTextBox_KeyPress);
			// 
			// securePicture
			// 
			this.securePicture.Cursor = System.Windows.Forms.Cursors.Hand;
			this.securePicture.Image = ((System.Drawing.Image)(resources.GetObject("securePicture.Image")));
			this.securePicture.Location = new System.Drawing.Point(32, 97);
			this.securePicture.Name = "securePicture";
			this.securePicture.Size = new System.Drawing.Size(37, 34);
			this.securePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.securePicture.TabIndex = 12;
			this.securePicture.TabStop = false;
			this.securePicture.Click += new System.EventHandler(this.securePicture_Click);
			// 
			// creditCardInfoIcon
			// 
			this.creditCardInfoIcon.Image = ((System.Drawing.Image)(resources.GetObject("creditCardInfoIcon.Image")));
			this.creditCardInfoIcon.Location = new System.Drawing.Point(16, 16);
			this.creditCardInfoIcon.Name = "creditCardInfoIcon";
			this.creditCardInfoIcon.Size = new System.Drawing.Size(64, 64);
			this.creditCardInfoIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.creditCardInfoIcon.TabIndex = 10;
			this.creditCardInfoIcon.TabStop = false;
			// 
			// expYearCombobox
			// 
			this.expYearCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.expYearCombobox.Location = new System.Drawing.Point(200, 110);
			this.expYearCombobox.Name = "expYearCombobox";
			this.expYearCombobox.Size = new System.Drawing.Size(56, 21);
			this.expYearCombobox.TabIndex = 8;
			this.expYearCombobox.SelectedIndexChanged += new System.EventHandler(this.expYearCombobox_SelectedIndexChanged);
			// 
			// expMonthComboBox
			// 
			this.expMonthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.expMonthComboBox.Location = new System.Drawing.Point(96, 110);
			this.expMonthComboBox.Name = "expMonthComboBox";
			this.expMonthComboBox.Size = new System.Drawing.Size(96, 21);
			this.expMonthComboBox.TabIndex = 7;
			this.expMonthComboBox.SelectedIndexChanged += new System.EventHandler(this.expMonthComboBox_SelectedIndexChanged);
			// 
			// cardNoTextbox
			// 
			this.cardNoTextbox.Location = new System.Drawing.Point(96, 70);
			this.cardNoTextbox.MaxLength = 20;
			this.cardNoTextbox.Name = "cardNoTextbox";
			this.cardNoTextbox.Size = new System.Drawing.Size(180, 20);
			this.cardNoTextbox.TabIndex = 3;
			this.cardNoTextbox.TextChanged += new System.EventHandler(this.cardNoTextbox_TextChanged);
			this.cardNoTextbox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cardNoTextbox_KeyDown);
			this.cardNoTextbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cardNoTextbox_KeyPress);
			// 
			// nameTextbox
			// 
			this.nameTextbox.Location = new System.Drawing.Point(96, 31);
			this.nameTextbox.Name = "nameTextbox";
			this.nameTextbox.Size = new System.Drawing.Size(232, 20);
			this.nameTextbox.TabIndex = 1;
			this.nameTextbox.TextChanged += new System.EventHandler(this.nameTextbox_TextChanged);
			// 
			// expiryLabel
			// 
			this.expiryLabel.Location = new System.Drawing.Point(96, 93);
			this.expiryLabel.Name = "expiryLabel";
			this.expiryLabel.Size = new System.Drawing.Size(128, 17);
			this.expiryLabel.TabIndex = 6;
			this.expiryLabel.Text = "Expiration Date";
			this.expiryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// firstNameLabel
			// 
			this.firstNameLabel.Location = new System.Drawing.Point(96, 15);
			this.firstNameLabel.Name = "firstNameLabel";
			this.firstNameLabel.Size = new System.Drawing.Size(80, 16);
			this.firstNameLabel.TabIndex = 0;
			this.firstNameLabel.Text = "Name on Card";
			this.firstNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cardNoLabel
			// 
			this.cardNoLabel.Location = new System.Drawing.Point(96, 54);
			this.cardNoLabel.Name = "cardNoLabel";
			this.cardNoLabel.Size = new System.Drawing.Size(112, 16);
			this.cardNoLabel.TabIndex = 2;
			this.cardNoLabel.Text = "Card Number";
			this.cardNoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// billingGroupBox
			// 
			this.billingGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						  this.stateComboBox,
																						  this.stateLabel,
																						  this.cityTextBox,
																						  this.cityLabel,
																						  this.addressIcon,
																						  this.zipTextBox,
																						  this.zipLabel,
																						  this.billingAddressTextBox,
																						  this.billingAddressLabel});
			this.billingGroupBox.Location = new System.Drawing.Point(8, 284);
			this.billingGroupBox.Name = "billingGroupBox";
			this.billingGroupBox.Size = new System.Drawing.Size(352, 141);
			this.billingGroupBox.TabIndex = 3;
			this.billingGroupBox.TabStop = false;
			this.billingGroupBox.Text = "Billing Address";
			// 
			// stateComboBox
			// 
			this.stateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.stateComboBox.FormattingEnabled = true;
			this.stateComboBox.Items.AddRange(new object[] {
															   "AA",
															   "AE",
															   "AK",
															   "AL",
															   "AP",
															   "AR",
															   "AS",
															   "AZ",
															   "CA",
															   "CO",
															   "CT",
															   "DC",
															   "DE",
															   "FL",
															   "FM",
															   "GA",
															   "GU",
															   "HI",
															   "IA",
															   "ID",
															   "IL",
															   "IN",
															   "KS",
															   "KY",
															   "LA",
															   "MA",
															   "MD",
															   "ME",
															   "MH",
															   "MI",
															   "MN",
															   "MO",
															   "MP",
															   "MS",
															   "MT",
															   "NC",
															   "ND",
															   "NE",
															   "NH",
															   "NJ",
															   "NM",
															   "NV",
															   "NY",
															   "OH",
															   "OK",
															   "OR",
															   "PA",
															   "PR",
															   "PW",
															   "RI",
															   "SC",
															   "SD",
															   "TN",
															   "TX",
															   "UT",
															   "VA",
															   "VI",
															   "VT",
															   "WA",
															   "WI",
															   "WV",
															   "WY"});
			this.stateComboBox.Location = new System.Drawing.Point(282, 71);
			this.stateComboBox.Name = "stateComboBox";
			this.stateComboBox.Size = new System.Drawing.Size(46, 21);
			this.stateComboBox.TabIndex = 5;
			this.stateComboBox.SelectedIndexChanged += new System.EventHandler(this.stateComboBox_SelectedIndexChanged);
			// 
			// stateLabel
			// 
			this.stateLabel.Location = new System.Drawing.Point(279, 55);
			this.stateLabel.Name = "stateLabel";
			this.stateLabel.Size = new System.Drawing.Size(36, 16);
			this.stateLabel.TabIndex = 4;
			this.stateLabel.Text = "State";
			this.stateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cityTextBox
			// 
			this.cityTextBox.Location = new System.Drawing.Point(96, 71);
			this.cityTextBox.Name = "cityTextBox";
			this.cityTextBox.Size = new System.Drawing.Size(180, 20);
			this.cityTextBox.TabIndex = 3;
			this.cityTextBox.TextChanged += new System.EventHandler(this.cityTextBox_TextChanged);
			// 
			// cityLabel
			// 
			this.cityLabel.Location = new System.Drawing.Point(96, 55);
			this.cityLabel.Name = "cityLabel";
			this.cityLabel.Size = new System.Drawing.Size(72, 16);
			this.cityLabel.TabIndex = 2;
			this.cityLabel.Text = "City";
			this.cityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// addressIcon
			// 
			this.addressIcon.Image = ((System.Drawing.Image)(resources.GetObject("addressIcon.Image")));
			this.addressIcon.Location = new System.Drawing.Point(16, 19);
			this.addressIcon.Name = "addressIcon";
			this.addressIcon.Size = new System.Drawing.Size(64, 64);
			this.addressIcon.TabIndex = 9;
			this.addressIcon.TabStop = false;
			// 
			// zipTextBox
			// 
			this.zipTextBox.Location = new System.Drawing.Point(96, 110);
			this.zipTextBox.MaxLength = 8;
			this.zipTextBox.Name = "zipTextBox";
			this.zipTextBox.Size = new System.Drawing.Size(72, 20);
			this.zipTextBox.TabIndex = 7;
			this.zipTextBox.TextChanged += new System.EventHandler(this.zipTextBox_TextChanged);
			// 
			// zipLabel
			// 
			this.zipLabel.Location = new System.Drawing.Point(96, 94);
			this.zipLabel.Name = "zipLabel";
			this.zipLabel.Size = new System.Drawing.Size(72, 16);
			this.zipLabel.TabIndex = 6;
			this.zipLabel.Text = "Zip Code";
			this.zipLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// billingAddressTextBox
			// 
			this.billingAddressTextBox.Location = new System.Drawing.Point(96, 33);
			this.billingAddressTextBox.Name = "billingAddressTextBox";
			this.billingAddressTextBox.Size = new System.Drawing.Size(232, 20);
			this.billingAddressTextBox.TabIndex = 1;
			this.billingAddressTextBox.TextChanged += new System.EventHandler(this.billingAddress1TextBox_TextChanged);
			// 
			// billingAddressLabel
			// 
			this.billingAddressLabel.Location = new System.Drawing.Point(96, 17);
			this.billingAddressLabel.Name = "billingAddressLabel";
			this.billingAddressLabel.Size = new System.Drawing.Size(80, 16);
			this.billingAddressLabel.TabIndex = 0;
			this.billingAddressLabel.Text = "Street Address";
			this.billingAddressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// purchaseButton
			// 
			this.purchaseButton.Enabled = false;
			this.purchaseButton.Location = new System.Drawing.Point(286, 475);
			this.purchaseButton.Name = "purchaseButton";
			this.purchaseButton.Size = new System.Drawing.Size(72, 23);
			this.purchaseButton.TabIndex = 6;
			this.purchaseButton.Text = "Purchase";
			this.purchaseButton.Click += new System.EventHandler(this.purchaseButton_Click);
			// 
			// rememberSettingsCheckBox
			// 
			this.rememberSettingsCheckBox.Checked = true;
			this.rememberSettingsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rememberSettingsCheckBox.Location = new System.Drawing.Point(13, 442);
			this.rememberSettingsCheckBox.Name = "rememberSettingsCheckBox";
			this.rememberSettingsCheckBox.Size = new System.Drawing.Size(336, 16);
			this.rememberSettingsCheckBox.TabIndex = 4;
			this.rememberSettingsCheckBox.Text = "Remember these settings for next time (Credit card not saved)";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(206, 475);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// balanceTitleLabel
			// 
			this.balanceTitleLabel.Location = new System.Drawing.Point(16, 16);
			this.balanceTitleLabel.Name = "balanceTitleLabel";
			this.balanceTitleLabel.Size = new System.Drawing.Size(192, 16);
			this.balanceTitleLabel.TabIndex = 0;
			this.balanceTitleLabel.Text = "Your current FaxIt Credit balance is";
			// 
			// balanceLabel
			// 
			this.balanceLabel.Location = new System.Drawing.Point(185, 16);
			this.balanceLabel.Name = "balanceLabel";
			this.balanceLabel.Size = new System.Drawing.Size(152, 16);
			this.balanceLabel.TabIndex = 1;
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.balanceLabel,
																					 this.balanceTitleLabel});
			this.titlePanel.Location = new System.Drawing.Point(-7, -8);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(384, 40);
			this.titlePanel.TabIndex = 0;
			// 
			// AddFaxItCreditForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 510);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.rememberSettingsCheckBox,
																		  this.purchaseButton,
																		  this.billingGroupBox,
																		  this.creditCardGroupBox,
																		  this.topUpGroupBox,
																		  this.titlePanel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "AddFaxItCreditForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Purchase FaxIt Credit";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddFaxItCreditForm_FormClosing);
			this.topUpGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.topUpIcon)).EndInit();
			this.creditCardGroupBox.ResumeLayout(false);
			this.creditCardGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.securePicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.creditCardInfoIcon)).EndInit();
			this.billingGroupBox.ResumeLayout(false);
			this.billingGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.addressIcon)).EndInit();
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void loadSettings() {
			// Amounts must load before saved preferences, because loadSavedUserPreferences
			// restores the remembered amount only when the combo already has that many items.
			loadFaxItCreditAmounts();
			loadSavedUserPreferences();
			loadExpDateComboboxes();
			// The balance call runs on its own thread, so the constructor returns without waiting
			// on the network; the label stays empty until that call finishes.
			Thread balanceDownloadThread = new Thread(new ThreadStart(this.downloadBalance));
			balanceDownloadThread.Name = "Download Balance Thread";
			balanceDownloadThread.Start();
		}

		/// <summary>
		/// Starts from a default FaxItCreditBalance, so a blank username or a failed call still
		/// writes the default's balance to the label; errors are logged, not shown.
		/// </summary>
		private void downloadBalance() {
			FaxItCreditBalance fiBal = new FaxItCreditBalance();
			try {
				UserPreferences userPref = UserPreferences.instance();
				if(!userPref.Username.Equals("")) {
					fiBal = new FaxItCreditBalance(EvbeBexClient.Instance.getFaxItCreditBalance(userPref.Username,userPref.Password));
				}
			} catch (Exception err) { SubmitError.LogError(err); }
			balanceLabel.Text = fiBal.USDBalance.ToString("$#,###,###,##0.00");
		}

		private void loadExpDateComboboxes() {
			expMonthComboBox.Items.AddRange(
				new Object[] {"January","February","March","April","May","June","July","August","September","October","November","December"});
			DateTime now = DateTime.Now;
			// Ten entries, from the current year through nine years ahead; index 0 is the current
			// year.
			for(int i=0;i<10;i++) {
				expYearCombobox.Items.Add(Convert.ToString(now.Year + i));
			}
			// SelectedIndex is zero-based, so month 1 maps to January at index 0.
			expMonthComboBox.SelectedIndex = now.Month - 1;
			expYearCombobox.SelectedIndex = 0;
		}

		private void loadSavedUserPreferences() {
			UserPreferences userPref = UserPreferences.instance();
			userPref.reloadSettings();
			// Restores the saved amount only if it is in range: with three amounts loaded, a saved
			// index of 3 is skipped and the combo stays unselected.
			if (amountsComboBox.Items.Count > userPref.TopUpAmountIndex) {
				amountsComboBox.SelectedIndex = userPref.TopUpAmountIndex;
			}
			nameTextbox.Text = userPref.BillingName.Equals("") ? "" : userPref.BillingName;
			billingAddressTextBox.Text = userPref.BillingAddress.Equals("") ? "" : userPref.BillingAddress;
			cityTextBox.Text = userPref.BillingCity.Equals("") ? "" : userPref.BillingCity;
			stateComboBox.SelectedItem = userPref.BillingState.Equals("") ? "" : userPref.BillingState;
			zipTextBox.Text = userPref.BillingZipCode.Equals("") ? "" : userPref.BillingZipCode;
		}

		/// <summary>
		/// Stores the amount index and trimmed billing fields, then persists them; the card number
		/// and CVC are not written here.
		/// </summary>
		private void saveSettings() {
			UserPreferences userPref = UserPreferences.instance();
			userPref.TopUpAmountIndex = amountsComboBox.SelectedIndex;
			userPref.BillingName = nameTextbox.Text.Trim();
			userPref.BillingAddress = billingAddressTextBox.Text.Trim();
			userPref.BillingCity = cityTextBox.Text.Trim();
			userPref.BillingState = (string)stateComboBox.SelectedItem;
			userPref.BillingZipCode = zipTextBox.Text.Trim();
			userPref.saveSettings();
		}

		private void loadFaxItCreditAmounts() {
			try {
				XmlRpcStruct[] creditAmounts_xmlrpc = EvbeBexClient.Instance.getFaxItCreditPurchases();
				this.creditAmounts = new FaxItCreditAmount[creditAmounts_xmlrpc.Length];
				for(int i=0;i<creditAmounts_xmlrpc.Length;i++) {
					// A Status of 0 shows that entry's Error and stops the loop; earlier entries
					// are kept, later slots stay null with no combo item, so combo indices still
					// line up with the array.
					if(Convert.ToInt32(creditAmounts_xmlrpc[i]["Status"])==0) {
						string errMsg = (string)creditAmounts_xmlrpc[i]["Error"];
						MessageBox.Show(this,errMsg,"Purchase FaxIt Credit Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
						break;
					} else {
						creditAmounts[i] = new FaxItCreditAmount(creditAmounts_xmlrpc[i]);
						// The small addition nudges the parsed value before two-decimal
						// formatting, e.g. a parsed 4.9949999 becomes 4.9950999 and shows as
						// $5.00.
						double amount = Convert.ToDouble(creditAmounts[i].USDAmount,CultureInfo.GetCultureInfo("en-US"))+0.0001;
						double bonus = Convert.ToDouble(creditAmounts[i].USDBonus,CultureInfo.GetCultureInfo("en-US"));
						// Entries with a bonus get it appended, e.g. "$20.00 ($2.00 Bonus
						// Credit)".
						if (bonus==0.0) {
							amountsComboBox.Items.Add(amount.ToString("$#,###,###,##0.00"));
						} else {
							amountsComboBox.Items.Add(amount.ToString("$#,###,###,##0.00") + bonus.ToString(" ($#,###,###,##0.00 Bonus Credit)"));
						}
					}
					
				}	
			} catch(Exception err) { SubmitError.LogError(err); }
		}

		private void purchaseCredit() {
			UserPreferences userPref = UserPreferences.instance();
			string billName = nameTextbox.Text.Trim();
			// Split on single spaces: "Ann Marie Lee" gives first "Ann" and last "Lee" with the
			// middle word dropped; a one-word name gives an empty last name.
			string[] nameTokens = billName.Split(' ');
			string firstName = nameTokens[0];
			string lastName = nameTokens.Length>=2 ? nameTokens[nameTokens.Length-1] : "";
			// Relies on the combo index matching creditAmounts, and on Purchase being enabled only
			// when an amount is selected.
			int creditPurchaseID = creditAmounts[amountsComboBox.SelectedIndex].FaxItCreditPurchaseId;
			string username = userPref.Username;
			string password = userPref.Password;
			string ccNum = cardNoTextbox.Text.Trim();
			// Builds month/01/year from the zero-based month index, e.g. March (index 2) becomes
			// "3/01/" followed by the chosen year.
			string expDate = Convert.ToString(expMonthComboBox.SelectedIndex+1) + "/01/" + expYearCombobox.Text;
			string billAddress = billingAddressTextBox.Text.Trim();
			string billCity = cityTextBox.Text.Trim();			
			string billState = (string)stateComboBox.SelectedItem;
			string zipCode = zipTextBox.Text.Trim();
			XmlRpcStruct xmlrpcResult = EvbeBexClient.Instance.purchaseFaxItCredit(username,password,creditPurchaseID,
				firstName,lastName,ccNum,expDate,billAddress,billCity,billState,zipCode);
			// Status 1 is success and carries the new USDBalance, parsed with en-US rules; any
			// other status carries an Error string.
			if(Convert.ToInt32(xmlrpcResult["Status"])==1) {
				float balance = (float)Convert.ToDouble(xmlrpcResult["USDBalance"],CultureInfo.GetCultureInfo("en-US"));
				showResultMessage(balance);
			} else {
				string error = (string)xmlrpcResult["Error"];
				// An error containing "http" after its first character is shown as a warning and
				// hides the dialog; other errors leave it open for corrections.
				if(error.IndexOf("http")>0) {
					MessageBox.Show(this,error,"FaxIt Credit Purchase Warning",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					Hide();
				} else {
					MessageBox.Show(this,error,"FaxIt Credit Purchase Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}

		private void showResultMessage(float balance) {
			string caption = "FaxIt Credit Purchase Complete";
			string message = "Your FaxIt Credit purchase is complete. Your new FaxIt Credit balance is " + balance.ToString("$#,###,###,###.00") + ".";
			MessageBox.Show(this,message,caption,MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
			// Hides rather than closes, in line with the FormClosing handler that keeps the
			// instance for reuse.
			Hide();
		}
		
		private DialogResult showConfirmationDialog() {
			string caption = "Confirm FaxIt Credit Purchase";
			float amount = creditAmounts[amountsComboBox.SelectedIndex].USDAmount;
			string cardText = cardNoTextbox.Text.Trim();
			// Only the last four characters are shown; shorter input is shown whole.
			string ccNum = cardText.Length>=4 ? cardText.Substring(cardText.Length-4,4) : cardText;
			string message = "You are about to purchase FaxIt Credit. The amount of " + amount.ToString("$#,###,##0.00") + "\r\nwill be charged to xxxx-xxxx-xxxx-" + ccNum + ". \r\n\nThis charge will appear on your statement from Example Billing Ltd.\r\n\nClick 'Ok' to complete the purchase or 'Cancel' to make changes";
			return MessageBox.Show(this,message,caption,MessageBoxButtons.OKCancel,MessageBoxIcon.Question);
		}

	
		/// <summary>
		/// Called from every input's change handler and once from the constructor; any single blank
		/// or whitespace-only field disables Purchase.
		/// </summary>
		private void updatePurchaseButton() {
			purchaseButton.Enabled = (amountsComboBox.Text.Trim().Length>0)
				&& (nameTextbox.Text.Trim().Length>0)
				&& (cardNoTextbox.Text.Trim().Length>0)
				&& (cvcTextBox.Text.Trim().Length>0)
				&& (expMonthComboBox.Text.Trim().Length>0)
				&& (expYearCombobox.Text.Trim().Length>0)
				&& (billingAddressTextBox.Text.Trim().Length>0)
				&& (cityTextBox.Text.Trim().Length>0)
				&& (stateComboBox.Text.Trim().Length>0)
				&& (zipTextBox.Text.Trim().Length>0);
		}

		#region Events

		private void purchaseButton_Click(object sender, System.EventArgs e)
		{

			DialogResult result = showConfirmationDialog();
			if(result.Equals(DialogResult.OK)) {
				this.Cursor = Cursors.WaitCursor;
				// Lets the wait cursor appear before the purchase call blocks the UI thread.
				Application.DoEvents();

				// Settings are saved before the purchase call, so they persist even if the
				// purchase then fails.
				if(rememberSettingsCheckBox.Checked) {
					saveSettings();
				}
				purchaseCredit();
				this.Cursor = Cursors.Default;

			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}


		private void amountsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
			
		}

		private void cardNoTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void expMonthComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void expYearCombobox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void nameTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void billingAddress1TextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void billingAddress2TextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void zipTextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void securityLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start(MainApplicationUI.SecurityVerificationURL);
		}

		private void securePicture_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start(MainApplicationUI.SecurityVerificationURL);

		}

		/// <summary>
		/// Closing by the user only hides the form, so the same instance with its entered values
		/// can be shown again. Close() from the Cancel button also ends up here. Application exit
		/// and shutdown close it.
		/// </summary>
		private void AddFaxItCreditForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason != CloseReason.UserClosing) return;
			e.Cancel = true;
			this.Hide();
		}

		/// <summary>
		/// Set by HandleKeyDown and read by the KeyPress that follows the same keystroke; the card
		/// and CVC boxes share it.
		/// </summary>
		private bool nonNumberEntered = false;

		/// <summary>
		/// Flags any key other than top-row digits, keypad digits and Backspace, so HandleKeyPress
		/// drops its character. Ctrl+Z, X, C and V return early with the flag cleared so undo and
		/// clipboard shortcuts still work.
		/// </summary>
		void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
	
			nonNumberEntered = false;
			if (e.Control)
			{
				if (e.KeyCode == Keys.Z || e.KeyCode == Keys.X || e.KeyCode == Keys.C || e.KeyCode == Keys.V)
			{
					return;
				}
			}
			if ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) && (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9))
			{
				if (e.KeyCode != Keys.Back)
				{
					nonNumberEntered = true;
				}
			}
		}

		void HandleKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (nonNumberEntered == true)
			{
				// Marking the event handled stops the TextBox from inserting the character.
				e.Handled = true;
			}
		}

		private void cardNoTextbox_KeyDown(object sender, KeyEventArgs e)
		{
			HandleKeyDown(sender, e);
		}

		private void cardNoTextbox_KeyPress(object sender, KeyPressEventArgs e)
		{
			HandleKeyPress(sender, e);

		}

		private void cvcTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			HandleKeyDown(sender, e);
		}

		private void cvcTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			HandleKeyPress(sender, e);

		}

		private void cvcTextBox_TextChanged(object sender, EventArgs e)
		{
			updatePurchaseButton();
		}

		private void cityTextBox_TextChanged(object sender, EventArgs e)
		{
			updatePurchaseButton();
		}

		private void stateComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			updatePurchaseButton();
		}
		#endregion
	}
}

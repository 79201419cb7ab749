/*
 * Runs a preferences dialog that fills its controls from the stored user preferences and from two
 * server lists: supported countries and credit purchase amounts. The constructor fetches both
 * lists on background threads and waits for them before it fills the controls. Every edit handler
 * goes through updateApplyButton, which ignores changes while the initializing flag is set so that
 * filling the controls from code does not enable Apply. Apply and OK send the account fields to
 * the server through updateUserInfo and then write every control back to UserPreferences. Cancel
 * reloads the stored values, and a user close only hides the form so the same instance is shown
 * again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

using Welveno.Datatypes;
using static Welveno.Dialogs.GlobalForms;
using Welveno.Dialogs;
using Welveno.XMLRPC;
using Welveno.Enums;

using CookComputing.XmlRpc;

namespace Welveno.Preferences {
	/// <summary>
	/// Summary description for PreferencesForm.
	/// </summary>
	public class PreferencesForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Button ApplyButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CancelPreferencesButton;
		private System.Windows.Forms.GroupBox userAccountBox;
		private System.Windows.Forms.PictureBox userAccountIcon;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.LinkLabel changePassLink;
		private System.Windows.Forms.TabControl PreferencesControl;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Filled by downloadCountries in the same order as countryCodeCombo's items, so combo
		/// index i and element i describe the same country. It stays null if the download throws.
		/// </summary>
		private SupportedCountry[] supportedCountries;
		private Thread countryCodeDownloadThread;

		/// <summary>
		/// Sized to every server row, so its index follows the server row order. The combo holds
		/// only the successful rows, and slots for the other rows stay null.
		/// </summary>
		private FaxItCreditAmount[] creditAmounts;
		private Thread creditAmountsDownloadThread;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label companyLabel;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Label phoneLabel;
		private System.Windows.Forms.Label faxLabel;
		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.TextBox companyBox;
		private System.Windows.Forms.TextBox emailBox;
		private System.Windows.Forms.TextBox phoneBox;
		private System.Windows.Forms.TextBox faxBox;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TextBox altEmailBox;
		private System.Windows.Forms.CheckBox alternateEmailCheckbox;
		private System.Windows.Forms.ComboBox countryCodeCombo;
		private System.Windows.Forms.TabPage userTab;
		private System.Windows.Forms.TabPage deliveryTab;
		private System.Windows.Forms.TabPage applicationTab;
		private System.Windows.Forms.CheckBox disableCoverLetterCheckbox;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label ccNameLabel;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.TextBox ccZipBox;
		private System.Windows.Forms.TextBox ccAddressBox;
		private System.Windows.Forms.TextBox ccNameBox;
		private System.Windows.Forms.Label creditAmountLabel;
		private System.Windows.Forms.ComboBox creditAmountCombo;
		private System.Windows.Forms.Label ccZipLabel;
		private System.Windows.Forms.Label ccAddressLabel;
		private System.Windows.Forms.CheckBox defaultCountryCheckbox;
		private System.Windows.Forms.Label currentUserValue;

		/// <summary>
		/// True while updateDialog fills controls from stored values (at construction and on
		/// Cancel), so the change handlers leave Apply disabled.
		/// </summary>
		private bool initializing;
		private System.Windows.Forms.TextBox ccCityBox;
		private System.Windows.Forms.ComboBox ccStateDropDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Wraps the label text. updateDialog overwrites it with the stored username each time it
		/// runs.
		/// </summary>
		public string CurrentUser {
			get { return currentUserValue.Text; }
			set { currentUserValue.Text = value; }
		}

		/// <summary>
		/// Both downloads are started and joined inside initDialog, so the constructor blocks until
		/// both server calls return or fail.
		/// </summary>
		public PreferencesForm() {
			InitializeComponent();
			this.ApplyButton.Enabled = false;
			initDialog();
		}

		private void initDialog() {
			initializing = true;
			downloadInfo();
			updateDialog();
			initializing = false;
		}

		private void downloadInfo() {
			countryCodeDownloadThread = new Thread(new ThreadStart(downloadCountries));
			countryCodeDownloadThread.Name = "Country Code Download Thread";
			countryCodeDownloadThread.Start();

			creditAmountsDownloadThread = new Thread(new ThreadStart(downloadCreditAmounts));
			creditAmountsDownloadThread.Name = "Credit Amounts Download Thread";
			creditAmountsDownloadThread.Start();
		}

		/// <summary>
		/// Runs on its own thread. Only rows whose Status is SUCCESSFUL become entries, and each
		/// one is shown as its country followed by its code, e.g. a country X with code 44 appears
		/// as "X (+44)". If the call throws, the error is logged, supportedCountries stays null and
		/// the combo keeps any items already added.
		/// </summary>
		private void downloadCountries() {
			try {
				XmlRpcStruct[] rpcCountries = EvbeBexClient.Instance.getSupportedCountryList();

				ArrayList supportedCountriesList = new ArrayList();
				foreach (XmlRpcStruct rpcCountry in rpcCountries) {
					if (Convert.ToInt32(rpcCountry["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL) {
						SupportedCountry supportedCountry = new SupportedCountry(rpcCountry);
						supportedCountriesList.Add(supportedCountry);
						countryCodeCombo.Items.Add(supportedCountry.Country + " (+" + supportedCountry.CountryCode + ")");
					}
				}

				supportedCountries = new SupportedCountry[supportedCountriesList.Count];
				// Copies exactly Count entries, so the typed array has no empty slots.
				supportedCountriesList.CopyTo(0,supportedCountries,0,supportedCountries.Length);
			} catch(Exception e) {
				SubmitError.LogError(e);
			}
		}

		/// <summary>
		/// Runs on its own thread alongside downloadCountries. An exception is logged and leaves
		/// the combo with whatever items were added before it.
		/// </summary>
		private void downloadCreditAmounts() {
			try {
				XmlRpcStruct[] rpcCreditAmounts = EvbeBexClient.Instance.getFaxItCreditPurchases();
				creditAmounts = new FaxItCreditAmount[rpcCreditAmounts.Length];

				for (int x = 0; x < rpcCreditAmounts.Length; x++) {
					if (Convert.ToInt32(rpcCreditAmounts[x]["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL) {
						creditAmounts[x] = new FaxItCreditAmount(rpcCreditAmounts[x]);
						// Amounts are parsed as en-US whatever the machine culture is, so "." is
						// the decimal point. 0.0001 is added before formatting to two decimals,
						// e.g. "25" becomes 25.0001 and shows as "$25.00", and 1500 shows as
						// "$1,500.00".
						double usd = Convert.ToDouble(creditAmounts[x].USDAmount, CultureInfo.GetCultureInfo("en-US")) + 0.0001;
						double usdBonus = Convert.ToDouble(creditAmounts[x].USDBonus, CultureInfo.GetCultureInfo("en-US"));
						// An exact zero shows the amount alone. A bonus of 5 appends " ($5.00
						// Bonus Credit)", giving "$25.00 ($5.00 Bonus Credit)".
						if (usdBonus == 0)
							creditAmountCombo.Items.Add(usd.ToString("$#,###,###,##0.00"));
						else
							creditAmountCombo.Items.Add(usd.ToString("$#,###,###,##0.00") + usdBonus.ToString(" ($#,###,###,##0.00 Bonus Credit)"));
					}
				}
			} catch(Exception e) {
				SubmitError.LogError(e);
			}
		}

		/// <summary>
		/// Reloads from storage first, so the form shows saved values rather than edits held in
		/// memory. Called at construction, after Apply, and on Cancel.
		/// </summary>
		private void updateDialog() {
			UserPreferences preferenceData = UserPreferences.instance();
			preferenceData.reloadSettings();

			currentUserValue.Text = preferenceData.Username;
			nameBox.Text = preferenceData.Name;
			companyBox.Text = preferenceData.BusinessName;
			phoneBox.Text = preferenceData.PrimaryPhone;
			faxBox.Text = preferenceData.PrimaryFax;
			emailBox.Text = preferenceData.EmailAddress;

			// Wait for the download to finish
			countryCodeDownloadThread.Join();
			// After the first call both threads have finished and are never restarted, so these
			// joins return at once and the lists are downloaded only once per form instance.
			defaultCountryCheckbox.Checked = preferenceData.UseDefaultCountry;

			// A list shorter than the stored index (empty when the download failed or returned no
			// active rows) leaves it unapplied.
			if (countryCodeCombo.Items.Count > preferenceData.DefaultCountryIndex)
				countryCodeCombo.SelectedIndex = preferenceData.DefaultCountryIndex;

			disableCoverLetterCheckbox.Checked = preferenceData.DisableAutoCoverPage;
			// Assigning Checked fires alternateEmailCheckbox_CheckedChanged when the value
			// changes, which syncs altEmailBox.Enabled even while initializing is set.
			alternateEmailCheckbox.Checked = preferenceData.UseAltEmailAddress;
			altEmailBox.Text = preferenceData.AltEmailAddress;

			// Wait for the thread to finish
			creditAmountsDownloadThread.Join();
			// A stored index of -1 (nothing selected when saved) passes this check and clears the
			// selection. With 4 items and a stored index of 2, the third amount is selected.
			if (creditAmountCombo.Items.Count > preferenceData.TopUpAmountIndex)
				creditAmountCombo.SelectedIndex = preferenceData.TopUpAmountIndex;

			ccAddressBox.Text = preferenceData.BillingAddress;
			ccCityBox.Text = preferenceData.BillingCity;
			// Looks the stored code up in the fixed list of state codes set up in
			// InitializeComponent.
			ccStateDropDown.SelectedItem = preferenceData.BillingState;
			ccNameBox.Text = preferenceData.BillingName;
			ccZipBox.Text = preferenceData.BillingZipCode;
		}
		#region general Dispose/InitializeComponent stuff
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesForm));
			this.PreferencesControl = new System.Windows.Forms.TabControl();
			this.userTab = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.faxBox = new System.Windows.Forms.TextBox();
			this.phoneBox = new System.Windows.Forms.TextBox();
			this.emailBox = new System.Windows.Forms.TextBox();
			this.companyBox = new System.Windows.Forms.TextBox();
			this.nameBox = new System.Windows.Forms.TextBox();
			this.faxLabel = new System.Windows.Forms.Label();
			this.phoneLabel = new System.Windows.Forms.Label();
			this.emailLabel = new System.Windows.Forms.Label();
			this.companyLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.userAccountBox = new System.Windows.Forms.GroupBox();
			this.currentUserValue = new System.Windows.Forms.Label();
			this.changePassLink = new System.Windows.Forms.LinkLabel();
			this.userAccountIcon = new System.Windows.Forms.PictureBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.deliveryTab = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.disableCoverLetterCheckbox = new System.Windows.Forms.CheckBox();
			this.altEmailBox = new System.Windows.Forms.TextBox();
			this.alternateEmailCheckbox = new System.Windows.Forms.CheckBox();
			this.countryCodeCombo = new System.Windows.Forms.ComboBox();
			this.defaultCountryCheckbox = new System.Windows.Forms.CheckBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.applicationTab = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.ccZipBox = new System.Windows.Forms.TextBox();
			this.ccAddressBox = new System.Windows.Forms.TextBox();
			this.ccNameBox = new System.Windows.Forms.TextBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.creditAmountLabel = new System.Windows.Forms.Label();
			this.creditAmountCombo = new System.Windows.Forms.ComboBox();
			this.ccZipLabel = new System.Windows.Forms.Label();
			this.ccAddressLabel = new System.Windows.Forms.Label();
			this.ccNameLabel = new System.Windows.Forms.Label();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.CancelPreferencesButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ccStateDropDown = new System.Windows.Forms.ComboBox();
			this.ccCityBox = new System.Windows.Forms.TextBox();
			this.PreferencesControl.SuspendLayout();
			this.userTab.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.userAccountBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.userAccountIcon)).BeginInit();
			this.deliveryTab.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.applicationTab.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			this.SuspendLayout();
			// 
			// PreferencesControl
			// 
			this.PreferencesControl.Controls.Add(this.userTab);
			this.PreferencesControl.Controls.Add(this.deliveryTab);
			this.PreferencesControl.Controls.Add(this.applicationTab);
			this.PreferencesControl.Location = new System.Drawing.Point(8, 8);
			this.PreferencesControl.Name = "PreferencesControl";
			this.PreferencesControl.SelectedIndex = 0;
			this.PreferencesControl.Size = new System.Drawing.Size(376, 432);
			this.PreferencesControl.TabIndex = 0;
			// 
			// userTab
			// 
			this.userTab.Controls.Add(this.groupBox2);
			this.userTab.Controls.Add(this.userAccountBox);
			this.userTab.Location = new System.Drawing.Point(4, 22);
			this.userTab.Name = "userTab";
			this.userTab.Size = new System.Drawing.Size(368, 406);
			this.userTab.TabIndex = 0;
			this.userTab.Text = "User";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.pictureBox2);
			this.groupBox2.Controls.Add(this.faxBox);
			this.groupBox2.Controls.Add(this.phoneBox);
			this.groupBox2.Controls.Add(this.emailBox);
			this.groupBox2.Controls.Add(this.companyBox);
			this.groupBox2.Controls.Add(this.nameBox);
			this.groupBox2.Controls.Add(this.faxLabel);
			this.groupBox2.Controls.Add(this.phoneLabel);
			this.groupBox2.Controls.Add(this.emailLabel);
			this.groupBox2.Controls.Add(this.companyLabel);
			this.groupBox2.Controls.Add(this.nameLabel);
			this.groupBox2.Location = new System.Drawing.Point(16, 144);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(336, 232);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Account Settings";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(24, 32);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(72, 56);
			this.pictureBox2.TabIndex = 10;
			this.pictureBox2.TabStop = false;
			// 
			// faxBox
			// 
			this.faxBox.Location = new System.Drawing.Point(112, 200);
			this.faxBox.MaxLength = 100;
			this.faxBox.Name = "faxBox";
			this.faxBox.Size = new System.Drawing.Size(104, 20);
			this.faxBox.TabIndex = 7;
			this.faxBox.TextChanged += new System.EventHandler(this.faxBox_TextChanged);
			// 
			// phoneBox
			// 
			this.phoneBox.Location = new System.Drawing.Point(112, 160);
			this.phoneBox.MaxLength = 100;
			this.phoneBox.Name = "phoneBox";
			this.phoneBox.Size = new System.Drawing.Size(104, 20);
			this.phoneBox.TabIndex = 6;
			this.phoneBox.TextChanged += new System.EventHandler(this.phoneBox_TextChanged);
			// 
			// emailBox
			// 
			this.emailBox.Location = new System.Drawing.Point(112, 120);
			this.emailBox.Name = "emailBox";
			this.emailBox.Size = new System.Drawing.Size(208, 20);
			this.emailBox.TabIndex = 5;
			this.emailBox.TextChanged += new System.EventHandler(this.emailBox_TextChanged);
			// 
			// companyBox
			// 
			this.companyBox.Location = new System.Drawing.Point(112, 80);
			this.companyBox.Name = "companyBox";
			this.companyBox.Size = new System.Drawing.Size(208, 20);
			this.companyBox.TabIndex = 4;
			this.companyBox.TextChanged += new System.EventHandler(this.companyBox_TextChanged);
			// 
			// nameBox
			// 
			this.nameBox.Location = new System.Drawing.Point(112, 40);
			this.nameBox.Name = "nameBox";
			this.nameBox.Size = new System.Drawing.Size(192, 20);
			this.nameBox.TabIndex = 3;
			this.nameBox.TextChanged += new System.EventHandler(this.nameBox_TextChanged);
			// 
			// faxLabel
			// 
			this.faxLabel.Location = new System.Drawing.Point(112, 184);
			this.faxLabel.Name = "faxLabel";
			this.faxLabel.Size = new System.Drawing.Size(64, 16);
			this.faxLabel.TabIndex = 4;
			this.faxLabel.Text = "Fax";
			// 
			// phoneLabel
			// 
			this.phoneLabel.Location = new System.Drawing.Point(112, 144);
			this.phoneLabel.Name = "phoneLabel";
			this.phoneLabel.Size = new System.Drawing.Size(64, 16);
			this.phoneLabel.TabIndex = 3;
			this.phoneLabel.Text = "Phone";
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(112, 104);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(64, 16);
			this.emailLabel.TabIndex = 2;
			this.emailLabel.Text = "Email";
			// 
			// companyLabel
			// 
			this.companyLabel.Location = new System.Drawing.Point(112, 64);
			this.companyLabel.Name = "companyLabel";
			this.companyLabel.Size = new System.Drawing.Size(64, 16);
			this.companyLabel.TabIndex = 1;
			this.companyLabel.Text = "Company";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(112, 24);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(64, 16);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "Name";
			// 
			// userAccountBox
			// 
			this.userAccountBox.Controls.Add(this.currentUserValue);
			this.userAccountBox.Controls.Add(this.changePassLink);
			this.userAccountBox.Controls.Add(this.userAccountIcon);
			this.userAccountBox.Controls.Add(this.userLabel);
			this.userAccountBox.Location = new System.Drawing.Point(16, 16);
			this.userAccountBox.Name = "userAccountBox";
			this.userAccountBox.Size = new System.Drawing.Size(336, 104);
			this.userAccountBox.TabIndex = 0;
			this.userAccountBox.TabStop = false;
			this.userAccountBox.Text = "Login Account";
			// 
			// currentUserValue
			// 
			this.currentUserValue.Location = new System.Drawing.Point(184, 32);
			this.currentUserValue.Name = "currentUserValue";
			this.currentUserValue.Size = new System.Drawing.Size(112, 16);
			this.currentUserValue.TabIndex = 5;
			this.currentUserValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// changePassLink
			// 
			this.changePassLink.Location = new System.Drawing.Point(112, 64);
			this.changePassLink.Name = "changePassLink";
			this.changePassLink.Size = new System.Drawing.Size(100, 16);
			this.changePassLink.TabIndex = 2;
			this.changePassLink.TabStop = true;
			this.changePassLink.Text = "Change Password";
			this.changePassLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.changePassLink_LinkClicked);
			// 
			// userAccountIcon
			// 
			this.userAccountIcon.Image = ((System.Drawing.Image)(resources.GetObject("userAccountIcon.Image")));
			this.userAccountIcon.Location = new System.Drawing.Point(24, 24);
			this.userAccountIcon.Name = "userAccountIcon";
			this.userAccountIcon.Size = new System.Drawing.Size(64, 64);
			this.userAccountIcon.TabIndex = 4;
			this.userAccountIcon.TabStop = false;
			// 
			// userLabel
			// 
			this.userLabel.Location = new System.Drawing.Point(112, 32);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(72, 16);
			this.userLabel.TabIndex = 2;
			this.userLabel.Text = "Current User:";
			this.userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// deliveryTab
			// 
			this.deliveryTab.Controls.Add(this.groupBox1);
			this.deliveryTab.Location = new System.Drawing.Point(4, 22);
			this.deliveryTab.Name = "deliveryTab";
			this.deliveryTab.Size = new System.Drawing.Size(368, 406);
			this.deliveryTab.TabIndex = 1;
			this.deliveryTab.Text = "Delivery";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.disableCoverLetterCheckbox);
			this.groupBox1.Controls.Add(this.altEmailBox);
			this.groupBox1.Controls.Add(this.alternateEmailCheckbox);
			this.groupBox1.Controls.Add(this.countryCodeCombo);
			this.groupBox1.Controls.Add(this.defaultCountryCheckbox);
			this.groupBox1.Controls.Add(this.pictureBox1);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 160);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Delivery Info";
			// 
			// disableCoverLetterCheckbox
			// 
			this.disableCoverLetterCheckbox.Checked = true;
			this.disableCoverLetterCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.disableCoverLetterCheckbox.Location = new System.Drawing.Point(100, 24);
			this.disableCoverLetterCheckbox.Name = "disableCoverLetterCheckbox";
			this.disableCoverLetterCheckbox.Size = new System.Drawing.Size(152, 24);
			this.disableCoverLetterCheckbox.TabIndex = 10;
			this.disableCoverLetterCheckbox.Text = "Disable cover page";
			this.disableCoverLetterCheckbox.CheckedChanged += new System.EventHandler(this.disableCoverLetterCheckbox_CheckedChanged);
			// 
			// altEmailBox
			// 
			this.altEmailBox.Enabled = false;
			this.altEmailBox.Location = new System.Drawing.Point(100, 121);
			this.altEmailBox.Name = "altEmailBox";
			this.altEmailBox.Size = new System.Drawing.Size(216, 20);
			this.altEmailBox.TabIndex = 8;
			this.altEmailBox.TextChanged += new System.EventHandler(this.altEmailBox_TextChanged);
			// 
			// alternateEmailCheckbox
			// 
			this.alternateEmailCheckbox.Location = new System.Drawing.Point(100, 99);
			this.alternateEmailCheckbox.Name = "alternateEmailCheckbox";
			this.alternateEmailCheckbox.Size = new System.Drawing.Size(208, 16);
			this.alternateEmailCheckbox.TabIndex = 7;
			this.alternateEmailCheckbox.Text = "Use alternate sender email address";
			this.alternateEmailCheckbox.CheckedChanged += new System.EventHandler(this.alternateEmailCheckbox_CheckedChanged);
			// 
			// countryCodeCombo
			// 
			this.countryCodeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.countryCodeCombo.Location = new System.Drawing.Point(100, 72);
			this.countryCodeCombo.Name = "countryCodeCombo";
			this.countryCodeCombo.Size = new System.Drawing.Size(216, 21);
			this.countryCodeCombo.TabIndex = 6;
			this.countryCodeCombo.SelectedIndexChanged += new System.EventHandler(this.countryCodeCombo_SelectedIndexChanged);
			// 
			// defaultCountryCheckbox
			// 
			this.defaultCountryCheckbox.Checked = true;
			this.defaultCountryCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.defaultCountryCheckbox.Location = new System.Drawing.Point(100, 50);
			this.defaultCountryCheckbox.Name = "defaultCountryCheckbox";
			this.defaultCountryCheckbox.Size = new System.Drawing.Size(104, 16);
			this.defaultCountryCheckbox.TabIndex = 5;
			this.defaultCountryCheckbox.Text = "Default Country";
			this.defaultCountryCheckbox.CheckedChanged += new System.EventHandler(this.defaultCountryCheckbox_CheckedChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(16, 24);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(64, 64);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// applicationTab
			// 
			this.applicationTab.Controls.Add(this.groupBox3);
			this.applicationTab.Location = new System.Drawing.Point(4, 22);
			this.applicationTab.Name = "applicationTab";
			this.applicationTab.Size = new System.Drawing.Size(368, 406);
			this.applicationTab.TabIndex = 2;
			this.applicationTab.Text = "FaxIt Credit";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.ccCityBox);
			this.groupBox3.Controls.Add(this.ccStateDropDown);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this.ccZipBox);
			this.groupBox3.Controls.Add(this.ccAddressBox);
			this.groupBox3.Controls.Add(this.ccNameBox);
			this.groupBox3.Controls.Add(this.pictureBox3);
			this.groupBox3.Controls.Add(this.creditAmountLabel);
			this.groupBox3.Controls.Add(this.creditAmountCombo);
			this.groupBox3.Controls.Add(this.ccZipLabel);
			this.groupBox3.Controls.Add(this.ccAddressLabel);
			this.groupBox3.Controls.Add(this.ccNameLabel);
			this.groupBox3.Location = new System.Drawing.Point(16, 16);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(336, 263);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "FaxIt Credit Purchase Settings";
			// 
			// ccZipBox
			// 
			this.ccZipBox.Location = new System.Drawing.Point(104, 227);
			this.ccZipBox.MaxLength = 8;
			this.ccZipBox.Name = "ccZipBox";
			this.ccZipBox.Size = new System.Drawing.Size(72, 20);
			this.ccZipBox.TabIndex = 11;
			this.ccZipBox.TextChanged += new System.EventHandler(this.ccZipBox_TextChanged);
			// 
			// ccAddressBox
			// 
			this.ccAddressBox.Location = new System.Drawing.Point(104, 143);
			this.ccAddressBox.Name = "ccAddressBox";
			this.ccAddressBox.Size = new System.Drawing.Size(216, 20);
			this.ccAddressBox.TabIndex = 5;
			this.ccAddressBox.TextChanged += new System.EventHandler(this.ccAddressBox_TextChanged);
			// 
			// ccNameBox
			// 
			this.ccNameBox.Location = new System.Drawing.Point(104, 101);
			this.ccNameBox.Name = "ccNameBox";
			this.ccNameBox.Size = new System.Drawing.Size(216, 20);
			this.ccNameBox.TabIndex = 3;
			this.ccNameBox.TextChanged += new System.EventHandler(this.ccNameBox_TextChanged);
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(16, 24);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(64, 64);
			this.pictureBox3.TabIndex = 5;
			this.pictureBox3.TabStop = false;
			// 
			// creditAmountLabel
			// 
			this.creditAmountLabel.Location = new System.Drawing.Point(104, 24);
			this.creditAmountLabel.Name = "creditAmountLabel";
			this.creditAmountLabel.Size = new System.Drawing.Size(160, 16);
			this.creditAmountLabel.TabIndex = 0;
			this.creditAmountLabel.Text = "Purchase Amount";
			// 
			// creditAmountCombo
			// 
			this.creditAmountCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.creditAmountCombo.Location = new System.Drawing.Point(104, 43);
			this.creditAmountCombo.Name = "creditAmountCombo";
			this.creditAmountCombo.Size = new System.Drawing.Size(160, 21);
			this.creditAmountCombo.TabIndex = 1;
			this.creditAmountCombo.SelectedIndexChanged += new System.EventHandler(this.creditAmountCombo_SelectedIndexChanged);
			// 
			// ccZipLabel
			// 
			this.ccZipLabel.Location = new System.Drawing.Point(104, 208);
			this.ccZipLabel.Name = "ccZipLabel";
			this.ccZipLabel.Size = new System.Drawing.Size(88, 16);
			this.ccZipLabel.TabIndex = 10;
			this.ccZipLabel.Text = "ZipCode";
			// 
			// ccAddressLabel
			// 
			this.ccAddressLabel.Location = new System.Drawing.Point(104, 124);
			this.ccAddressLabel.Name = "ccAddressLabel";
			this.ccAddressLabel.Size = new System.Drawing.Size(88, 16);
			this.ccAddressLabel.TabIndex = 4;
			this.ccAddressLabel.Text = "Street Addresss";
			// 
			// ccNameLabel
			// 
			this.ccNameLabel.Location = new System.Drawing.Point(104, 82);
			this.ccNameLabel.Name = "ccNameLabel";
			this.ccNameLabel.Size = new System.Drawing.Size(88, 16);
			this.ccNameLabel.TabIndex = 2;
			this.ccNameLabel.Text = "Billing Name";
			// 
			// ApplyButton
			// 
			this.ApplyButton.Enabled = false;
			this.ApplyButton.Location = new System.Drawing.Point(304, 448);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(80, 24);
			this.ApplyButton.TabIndex = 3;
			this.ApplyButton.Text = "Apply";
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// CancelPreferencesButton
			// 
			this.CancelPreferencesButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelPreferencesButton.Location = new System.Drawing.Point(216, 448);
			this.CancelPreferencesButton.Name = "CancelPreferencesButton";
			this.CancelPreferencesButton.Size = new System.Drawing.Size(80, 24);
			this.CancelPreferencesButton.TabIndex = 2;
			this.CancelPreferencesButton.Text = "Cancel";
			this.CancelPreferencesButton.Click += new System.EventHandler(this.CancelPreferencesButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(128, 448);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(80, 24);
			this.OKButton.TabIndex = 1;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(104, 166);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "City";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(273, 166);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(47, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "State";
			// 
			// ccStateDropDown
			// 
			this.ccStateDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ccStateDropDown.FormattingEnabled = true;
			this.ccStateDropDown.Items.AddRange(new object[] {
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
			this.ccStateDropDown.Location = new System.Drawing.Point(274, 185);
			this.ccStateDropDown.Name = "ccStateDropDown";
			this.ccStateDropDown.Size = new System.Drawing.Size(46, 21);
			this.ccStateDropDown.TabIndex = 9;
			this.ccStateDropDown.SelectedIndexChanged += new System.EventHandler(this.ccStateDropDown_SelectedIndexChanged);
			// 
			// ccCityBox
			// 
			this.ccCityBox.Location = new System.Drawing.Point(104, 185);
			this.ccCityBox.Name = "ccCityBox";
			this.ccCityBox.Size = new System.Drawing.Size(164, 20);
			this.ccCityBox.TabIndex = 7;
			this.ccCityBox.TextChanged += new System.EventHandler(this.ccCityBox_TextChanged);
			// 
			// PreferencesForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.CancelPreferencesButton;
			this.ClientSize = new System.Drawing.Size(392, 480);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.CancelPreferencesButton);
			this.Controls.Add(this.ApplyButton);
			this.Controls.Add(this.PreferencesControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreferencesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Application Preferences";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PreferencesForm_FormClosing);
			this.PreferencesControl.ResumeLayout(false);
			this.userTab.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.userAccountBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.userAccountIcon)).EndInit();
			this.deliveryTab.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.applicationTab.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private void savePreferences() {
			UserPreferences preferenceData = UserPreferences.instance();

			string username = preferenceData.Username;
			string password = preferenceData.Password;
			string name =  nameBox.Text.Trim();
			string businessName = companyBox.Text.Trim();
			string primaryPhone = phoneBox.Text.Trim();
			string primaryFax = faxBox.Text.Trim();
			string email = emailBox.Text.Trim();
			bool disableCoverPage = disableCoverLetterCheckbox.Checked;

			try {
				// The server receives the trimmed field values together with the stored username
				// and password, not values typed into this form.
				XmlRpcStruct response = EvbeBexClient.Instance.updateUserInfo(username, password, name,
					businessName, email, primaryPhone, primaryFax, disableCoverPage);

				// Status 0 means the server rejected the update and sent a message in "Error". Apply
				// stays enabled in that case, and when the call failed.
				if (Convert.ToInt32(response["Status"]) == (int) XmlRpcStatusEnum.FAILED)
					MessageBox.Show(this,(string)response["Error"], "Error Saving Preferences", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
					this.ApplyButton.Enabled = false;
			} catch(Exception e) {
				SubmitError.LogError(e);
				MessageBox.Show(this, e.Message, "Error Saving Preferences", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			// Local settings are written whether the server accepted, rejected or threw.
			saveAllPreferences();
		}

		/// <summary>
		/// Writes every control back to the shared UserPreferences and persists it. Name, company,
		/// email, phone and fax are stored as typed, while the alternate email and billing fields
		/// are trimmed.
		/// </summary>
		private void saveAllPreferences() {
			UserPreferences preferenceData = UserPreferences.instance();

			preferenceData.Name = nameBox.Text;
			preferenceData.BusinessName = companyBox.Text;
			preferenceData.EmailAddress = emailBox.Text;
			preferenceData.PrimaryPhone = phoneBox.Text;
			preferenceData.PrimaryFax = faxBox.Text;
			preferenceData.DisableAutoCoverPage = disableCoverLetterCheckbox.Checked;
			// SelectedIndex is -1 when nothing is selected, and updateDialog turns that back into
			// no selection.
			preferenceData.DefaultCountryIndex = countryCodeCombo.SelectedIndex;
			preferenceData.UseDefaultCountry = defaultCountryCheckbox.Checked;
			preferenceData.UseAltEmailAddress = alternateEmailCheckbox.Checked;
			preferenceData.AltEmailAddress = altEmailBox.Text.Trim();
			preferenceData.BillingName = ccNameBox.Text.Trim();
			preferenceData.BillingAddress = ccAddressBox.Text.Trim();
			preferenceData.BillingCity = ccCityBox.Text.Trim();
			// Null when no state is selected.
			preferenceData.BillingState = (string)ccStateDropDown.SelectedItem;
			preferenceData.BillingZipCode = ccZipBox.Text.Trim();
			preferenceData.TopUpAmountIndex = creditAmountCombo.SelectedIndex;
			
			preferenceData.saveSettings();
		}

		//*************************************************  UI Events **************************************************

		private void ApplyButton_Click(object sender, System.EventArgs e) {
			// initializing is false here, so any control whose value changes on reload fires its
			// handler and enables Apply again.
			this.savePreferences();
			this.updateDialog();
		}

		private void OKButton_Click(object sender, System.EventArgs e) {
			this.savePreferences();
			// Hides instead of closing, so the instance and its downloaded lists are kept for the
			// next showing.
			this.Hide();
		}

		private void usernameTextbox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void passwordTextbox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void includeCoverSheetCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void CancelPreferencesButton_Click(object sender, System.EventArgs e) {
			// Edits not applied are dropped: the stored values come back next time it is shown.
			initializing = true;
			updateDialog();
			initializing = false;
			// updateDialog ran with initializing set and left Apply untouched, so it is reset here
			// explicitly.
			ApplyButton.Enabled = false;
			this.Hide();
		}

		private void changePassLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// The three fields are cleared before each showing, so entries from an earlier use do
			// not reappear.
			ChangePasswordFrm.OldPassword = string.Empty;
			ChangePasswordFrm.NewPassword = string.Empty;
			ChangePasswordFrm.ConfirmPassword = string.Empty;
			ChangePasswordFrm.Show();
		}

		private void defaultCountryCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
			// The country list can only be used while Default Country is checked. The handler also
			// runs when updateDialog sets the checkbox, keeping the combo's state in line with the
			// stored flag.
			this.countryCodeCombo.Enabled = this.defaultCountryCheckbox.Checked;
		}

		private void countryCodeCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void disableCoverLetterCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void alternateEmailCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
			// The alternate address box can only be edited while the checkbox is checked. Its
			// designer default is disabled to match the unchecked box.
			this.altEmailBox.Enabled = this.alternateEmailCheckbox.Checked;
		}

		private void altEmailBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void nameBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void companyBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void emailBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void phoneBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void faxBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}
		private void ccNameBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void ccAddressBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void ccCityBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void ccStateDropDown_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void ccZipBox_TextChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void creditAmountCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.updateApplyButton();
		}

		private void updateApplyButton() {
			// The only place Apply is enabled. It is disabled again by a successful save or by
			// Cancel.
			if (!initializing)
				ApplyButton.Enabled = true;
		}

		private void PreferencesForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			// Closing from the title bar is turned into a hide, so this instance stays alive for
			// reuse and is not disposed by closing. Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			e.Cancel = true;
			this.Hide();
		}

	}
}

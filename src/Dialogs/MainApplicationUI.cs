/*
 * Runs a single-instance Windows Forms menu. Main takes a named mutex and then does one of two
 * things: it starts the menu form, or it forwards its command-line text to the window that is
 * already running, using WM_COPYDATA. On Load, the running window tags its own handle with a
 * window property keyed by M_GUID; a second process finds that tag by enumerating top-level
 * windows. The forwarded text goes through the same ParseCommands path as the startup arguments.
 * Load also starts three worker threads: one validates the saved account and enables the task
 * icons, one checks the server version and may show an upgrade dialog, and one touches the shared
 * GlobalForms forms so they are built early.
 */
using System;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using System.Threading;
using Welveno.Preferences;
using Welveno.Datatypes;
using Welveno.Enums;
using Welveno.XMLRPC;
using Welveno.Logging;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;

namespace Welveno.Dialogs
{
    /// <summary>
    /// The main menu form and the program's entry point. Task icons stay disabled until the login
    /// thread finishes, and most icon clicks route through checkIfAccountSetup before showing a
    /// form held in GlobalForms.
    /// </summary>
    public class MainApplicationUI : System.Windows.Forms.Form
    {
		/// <summary>
		/// Opened in the default browser by securePicture_Click.
		/// </summary>
		public const string SecurityVerificationURL = @"https://seal.godaddy.com/verifySeal?sealID=YOUR_SEAL_ID";
		/// <summary>
		/// Serves two roles: it names the mutex that marks a running instance, and it names the
		/// window property that the running window sets on its handle so a second process can
		/// locate it.
		/// </summary>
		public const string M_GUID = "B8B4CB52-8447-47a0-A4E4-317D0F1E437C";
		/// <summary>
		/// Compared numerically with the server's Version in checkForUpdates. Because this is a
		/// double, a server value of 2.9 counts as newer, while 2.10 reads as 2.1 and does not.
		/// </summary>
		public const double AppVersion = 2.873;
		/// <summary>
		/// Stays null until a login succeeds in SetupCurrentUserInfo, which writes the field
		/// directly rather than through the property.
		/// </summary>
		private static UserInfo accountInfo = null;
		
		private const RegistryHive WELVENO_HIVE   = RegistryHive.CurrentUser;
		private const string WELVENO_SUBKEY       = @"Software\Welveno";
		private const string WELVENO_EXE          = @"WelvenoExe";
		
		public static UserInfo AccountInfo
		{
			get
			{
				return accountInfo;
			}
			set
			{
				accountInfo = value;
			}
		}

        private System.Windows.Forms.PictureBox changeSettingsIcon;
        private System.Windows.Forms.Label settingsLabel;
        private System.Windows.Forms.PictureBox myFaxesIcon;
        private System.Windows.Forms.Label myFaxesLabel;
        private System.Windows.Forms.PictureBox purchaseCreditIcon;
        private System.Windows.Forms.Label purchaseCreditLabel;
        private System.Windows.Forms.PictureBox sendFaxIcon;
        private System.Windows.Forms.Label sendFaxLabel;
        private System.Windows.Forms.Label setupAccountLabel;
        private System.Windows.Forms.PictureBox setupAccountIcon;
        private System.Windows.Forms.Label hintLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Panel titlePanel;
        private System.Windows.Forms.PictureBox poweredByPicture;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.PictureBox icoExit;
        private System.Windows.Forms.Label lblExit;
        private System.Windows.Forms.PictureBox icoRxFaxes;
        private System.Windows.Forms.Label lblRxFaxes;
		private PictureBox securePicture;
		
		//WM_DATA message
		private const int WM_COPYDATA = 0x004A;
		// Store Pointer to other instance
		private static IntPtr prevPtr = IntPtr.Zero;

		#region SendMessage
		//Send Data Structure
		private class Win32
		{
			/// <summary>
			/// SendMessage is synchronous: it returns only after the target window's WndProc has
			/// handled the message. Passing the struct by ref marshals it as a pointer in lParam.
			/// </summary>
			[DllImport("user32.dll")]
			public static extern long SendMessage
				(IntPtr hWnd,    // handle to destination window 
				uint Msg,       // message
                uint wParam,       // first message parameter 
                ref COPYDATASTRUCT lParam       // second message parameter 
				);
			
			/// <summary>
			/// Sequential layout mirrors the Win32 COPYDATASTRUCT: an application value, a byte
			/// count, and a pointer to those bytes.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct COPYDATASTRUCT
			{
				public IntPtr dwData;
				public int cbData;
				public IntPtr lpData;
			}
			
			/// <summary>
			/// EnumWindows keeps calling this for each top-level window while it returns nonzero; a
			/// return of zero stops the walk.
			/// </summary>
			public delegate int EnumWindowsProc(System.IntPtr hwnd, int
				lParam);
			
			/// <summary>
			/// Returns zero when the window has no property with that name.
			/// </summary>
			[DllImport("user32", EntryPoint="GetProp")]
			public static extern IntPtr GetProp(IntPtr hwnd, string
				lpString);
			
			/// <summary>
			/// Returns zero on failure, which MainApplicationUI_Load treats as fatal.
			/// </summary>
			[DllImport("user32", EntryPoint="SetProp")]
			public static extern int SetProp(IntPtr hwnd, string lpString,
				int hData);
			
			[DllImport("user32", EntryPoint="RemoveProp")]
			public static extern IntPtr RemoveProp(IntPtr hwnd, string
				lpString);
			
			[DllImport("user32", EntryPoint="GetWindowText")]
			public static extern int GetWindowText(int hwnd,
				StringBuilder lpString, uint bufferSize);
			
			
			/// <summary>
			/// Walks the top-level windows, invoking the callback on each until it returns zero.
			/// </summary>
			[DllImport("user32.dll")]
			public static extern int EnumWindows(EnumWindowsProc callback,
				int lParam);
		}
		#endregion
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Registers this form in GlobalForms before building the controls, then acts on the
        /// startup arguments through the same ParseCommands that handles forwarded messages.
        /// </summary>
        public MainApplicationUI(String[] args)
        {

            //init main forms
            GlobalForms.MainApplicationUIFrm = this;

            InitializeComponent();

            // Replaces the designer placeholder "vX.XX"; the double is formatted using the current
            // culture.
            versionLabel.Text = "v" + MainApplicationUI.AppVersion;

            ToolTip tt = new ToolTip();
            tt.SetToolTip(this.securePicture, "Your information is secured by SSL when using Welveno");
            // Runs last because commands can touch this form's controls, which only exist after
            // InitializeComponent.
            ParseCommands(args);
        }

        /// <summary>
        /// The Windows Forms UI thread must run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            bool mutexAcquired;
            // With initiallyOwned true, the mutex is created and owned in one step when no process
            // holds the name yet. mutexAcquired reports whether that happened.
            Mutex mut = new Mutex (true, M_GUID, out mutexAcquired);
            if (mutexAcquired)
            {
                RunOnce (args);
                // Keeps the mutex reachable until RunOnce returns, so it cannot be collected and
                // release the name while the application runs.
                GC.KeepAlive (mut);
            }
            else
            {
                // Another process already owns the name, so this process only forwards its
                // arguments to that instance and ends.
                SendMessageToRunning ();
            }
        }

		/// <summary>
		/// Runs the message loop for the main form. Any exception that escapes Application.Run is
		/// offered to the user for reporting, and the process then exits with -1.
		/// </summary>
		private static void RunOnce(String[] args)
		{
			// Disables the check that throws when a control is used from a thread other than the
			// one that created it.
			Control.CheckForIllegalCrossThreadCalls = false;
			MainApplicationUI aMainApplicationUI = new MainApplicationUI(args);
			try
			{
                Application.Run(aMainApplicationUI);
                // Exiting with code 0 also ends the worker threads started in Load, which are
                // foreground threads and would otherwise keep the process alive.
                Environment.Exit(0);
			}
			catch (Exception e)
			{
                DialogResult res = MessageBox.Show("A fatal error has occurred in Welveno.\n\nWould you like to report this error to the support team?",
                    "Application Error",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1);

                // Yes sends a bug report; any other answer only logs the error locally.
                if (res.Equals(DialogResult.Yes))
                {
                    SubmitError.LogBug(e);
                    MessageBox.Show("The error report has been transmitted, Welveno will now exit", "Error reporting complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    SubmitError.LogError(e);
                }

                Environment.Exit(-1);
			}
			
		}
		
		/// <summary>
		/// Runs on its own thread, started from Load. When the server's status is successful and
		/// its Version is greater than AppVersion, the main window is hidden and a modal upgrade
		/// form is shown: AutoUpgradeForm if RequiredUpdate is true, otherwise the optional notice.
		/// Any exception reports a bug and ends the process.
		/// </summary>
		private void checkForUpdates()
		{
			bool requiredUpdate = false;
			
			try
			{
				UserPreferences pref = UserPreferences.instance();
				
				XmlRpcStruct response = EvbeBexClient.Instance.getVersionInfo();
				
				if (Convert.ToInt32(response["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
				{
					string downloadLink = (string) response["HTTPDownload"];
					
					// Parsed with en-US rules, so a textual value such as "2.9" reads as 2.9
					// whatever the local decimal separator is.
					double version = Convert.ToDouble(response["Version"], CultureInfo.GetCultureInfo("en-US"));
					
					// if the required update flag exists, then what is it set to?
					if (response.ContainsKey("RequiredUpdate"))
					{
						requiredUpdate = Convert.ToBoolean(response["RequiredUpdate"]);
					}
					
					// Example: the server sends 2.9 and AppVersion is 2.873, so 2.9 > 2.873 and an
					// update is offered. If the server sends 2.873 or less, nothing is shown.
					if (version > MainApplicationUI.AppVersion)
					{
						Logger.log(LogType.INFO,"Current version is " + MainApplicationUI.AppVersion + ", latest available version is " + version);

						// The main window is hidden before the update dialog is shown, both on the
						// window's own thread, which runs their messages.
						this.Invoke((MethodInvoker) delegate
						{
							this.Hide();
							
							// Invoke waits for this delegate to finish, so the worker thread stays
							// here until the user closes the dialog and only then records the
							// check time.
							if (requiredUpdate)
							{
								AutoUpgradeForm autoUpgradeForm = new AutoUpgradeForm(downloadLink);
								autoUpgradeForm.ShowDialog(this);
							}
							else
							{
								NewVersionAvailableForm aNewVersionAvailableForm = new NewVersionAvailableForm(downloadLink);
								aNewVersionAvailableForm.ShowDialog(this);
							}
						});
					}
					else
					{
						requiredUpdate = false;
					}
				}
				// Reached for any response that did not throw, including one with an unsuccessful
				// status.
				pref.setLastUpdateCheck(DateTime.Now);
				pref.saveSettings();
			}
			catch (Exception e)
			{
				// Report the error to support
                SubmitError.LogBug(e);

				// Shown with no owner from this worker thread; once it is dismissed, the process
				// ends with -1.
				MessageBox.Show(null, "The FaxIt Nice Server is unavailable.\nThis incident has been reported to support staff and we will work to resolve this ASAP.\n\nWe sincerely apologize for any inconvenience this has caused you.\nWelveno will exit now, please try again later.",
					"FaxIt Nice Server is unavailable",
					MessageBoxButtons.OK, MessageBoxIcon.Error);

                Environment.Exit(-1);
			}
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
				}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainApplicationUI));
            this.titleLabel = new System.Windows.Forms.Label();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.hintLabel = new System.Windows.Forms.Label();
            this.changeSettingsIcon = new System.Windows.Forms.PictureBox();
            this.settingsLabel = new System.Windows.Forms.Label();
            this.myFaxesIcon = new System.Windows.Forms.PictureBox();
            this.myFaxesLabel = new System.Windows.Forms.Label();
            this.purchaseCreditIcon = new System.Windows.Forms.PictureBox();
            this.purchaseCreditLabel = new System.Windows.Forms.Label();
            this.icoExit = new System.Windows.Forms.PictureBox();
            this.setupAccountIcon = new System.Windows.Forms.PictureBox();
            this.sendFaxIcon = new System.Windows.Forms.PictureBox();
            this.lblExit = new System.Windows.Forms.Label();
            this.setupAccountLabel = new System.Windows.Forms.Label();
            this.sendFaxLabel = new System.Windows.Forms.Label();
            this.poweredByPicture = new System.Windows.Forms.PictureBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.icoRxFaxes = new System.Windows.Forms.PictureBox();
            this.lblRxFaxes = new System.Windows.Forms.Label();
            this.securePicture = new System.Windows.Forms.PictureBox();
            this.titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.changeSettingsIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.myFaxesIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.purchaseCreditIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.icoExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.setupAccountIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sendFaxIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.poweredByPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.icoRxFaxes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.securePicture)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.titleLabel.Location = new System.Drawing.Point(13, 8);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(309, 16);
            this.titleLabel.TabIndex = 10;
            this.titleLabel.Text = "Welcome - What would you like to do?";
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((byte)(200)), ((byte)(223)), ((byte)(255)));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.hintLabel);
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-8, -8);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(712, 56);
            this.titlePanel.TabIndex = 11;
            // 
            // hintLabel
            // 
            this.hintLabel.Location = new System.Drawing.Point(16, 24);
            this.hintLabel.Name = "hintLabel";
            this.hintLabel.Size = new System.Drawing.Size(306, 32);
            this.hintLabel.TabIndex = 11;
            this.hintLabel.Text = "Logging in...";
            this.hintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // changeSettingsIcon
            // 
            this.changeSettingsIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.changeSettingsIcon.Enabled = false;
            this.changeSettingsIcon.Image = ((System.Drawing.Image)(resources.GetObject("changeSettingsIcon.Image")));
            this.changeSettingsIcon.Location = new System.Drawing.Point(128, 176);
            this.changeSettingsIcon.Name = "changeSettingsIcon";
            this.changeSettingsIcon.Size = new System.Drawing.Size(64, 64);
            this.changeSettingsIcon.TabIndex = 14;
            this.changeSettingsIcon.TabStop = false;
            this.changeSettingsIcon.MouseLeave += new System.EventHandler(this.changeSettingsIcon_MouseLeave);
            this.changeSettingsIcon.Click += new System.EventHandler(this.changeSettingsIcon_Click);
            this.changeSettingsIcon.MouseHover += new System.EventHandler(this.changeSettingsIcon_MouseHover);
            // 
            // settingsLabel
            // 
            this.settingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.settingsLabel.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.settingsLabel.Location = new System.Drawing.Point(128, 240);
            this.settingsLabel.Name = "settingsLabel";
            this.settingsLabel.Size = new System.Drawing.Size(64, 24);
            this.settingsLabel.TabIndex = 15;
            this.settingsLabel.Text = "Change Settings";
            this.settingsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // myFaxesIcon
            // 
            this.myFaxesIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.myFaxesIcon.Enabled = false;
            this.myFaxesIcon.Image = ((System.Drawing.Image)(resources.GetObject("myFaxesIcon.Image")));
            this.myFaxesIcon.Location = new System.Drawing.Point(128, 64);
            this.myFaxesIcon.Name = "myFaxesIcon";
            this.myFaxesIcon.Size = new System.Drawing.Size(64, 64);
            this.myFaxesIcon.TabIndex = 16;
            this.myFaxesIcon.TabStop = false;
            this.myFaxesIcon.MouseLeave += new System.EventHandler(this.myFaxesIcon_MouseLeave);
            this.myFaxesIcon.Click += new System.EventHandler(this.myFaxesIcon_Click);
            this.myFaxesIcon.MouseHover += new System.EventHandler(this.myFaxesIcon_MouseHover);
            // 
            // myFaxesLabel
            // 
            this.myFaxesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.myFaxesLabel.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.myFaxesLabel.Location = new System.Drawing.Point(125, 128);
            this.myFaxesLabel.Name = "myFaxesLabel";
            this.myFaxesLabel.Size = new System.Drawing.Size(64, 24);
            this.myFaxesLabel.TabIndex = 17;
            this.myFaxesLabel.Text = "Outbox";
            this.myFaxesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // purchaseCreditIcon
            // 
            this.purchaseCreditIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.purchaseCreditIcon.Enabled = false;
            this.purchaseCreditIcon.Image = ((System.Drawing.Image)(resources.GetObject("purchaseCreditIcon.Image")));
            this.purchaseCreditIcon.Location = new System.Drawing.Point(240, 64);
            this.purchaseCreditIcon.Name = "purchaseCreditIcon";
            this.purchaseCreditIcon.Size = new System.Drawing.Size(64, 64);
            this.purchaseCreditIcon.TabIndex = 18;
            this.purchaseCreditIcon.TabStop = false;
            this.purchaseCreditIcon.MouseLeave += new System.EventHandler(this.purchaseCreditIcon_MouseLeave);
            this.purchaseCreditIcon.Click += new System.EventHandler(this.purchaseCreditIcon_Click);
            this.purchaseCreditIcon.MouseHover += new System.EventHandler(this.purchaseCreditIcon_MouseHover);
            // 
            // purchaseCreditLabel
            // 
            this.purchaseCreditLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.purchaseCreditLabel.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.purchaseCreditLabel.Location = new System.Drawing.Point(232, 128);
            this.purchaseCreditLabel.Name = "purchaseCreditLabel";
            this.purchaseCreditLabel.Size = new System.Drawing.Size(83, 42);
            this.purchaseCreditLabel.TabIndex = 19;
            this.purchaseCreditLabel.Text = "Purchase FaxIt Credit";
            this.purchaseCreditLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // icoExit
            // 
            this.icoExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.icoExit.Image = ((System.Drawing.Image)(resources.GetObject("icoExit.Image")));
            this.icoExit.Location = new System.Drawing.Point(240, 176);
            this.icoExit.Name = "icoExit";
            this.icoExit.Size = new System.Drawing.Size(64, 64);
            this.icoExit.TabIndex = 22;
            this.icoExit.TabStop = false;
            this.icoExit.MouseLeave += new System.EventHandler(this.exitIcon_MouseLeave);
            this.icoExit.Click += new System.EventHandler(this.exitIcon_Click);
            this.icoExit.MouseHover += new System.EventHandler(this.exitIcon_MouseHover);
            // 
            // setupAccountIcon
            // 
            this.setupAccountIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.setupAccountIcon.Enabled = false;
            this.setupAccountIcon.Image = ((System.Drawing.Image)(resources.GetObject("setupAccountIcon.Image")));
            this.setupAccountIcon.Location = new System.Drawing.Point(16, 176);
            this.setupAccountIcon.Name = "setupAccountIcon";
            this.setupAccountIcon.Size = new System.Drawing.Size(64, 64);
            this.setupAccountIcon.TabIndex = 21;
            this.setupAccountIcon.TabStop = false;
            this.setupAccountIcon.MouseLeave += new System.EventHandler(this.setupAccountIcon_MouseLeave);
            this.setupAccountIcon.Click += new System.EventHandler(this.setupAccountIcon_Click);
            this.setupAccountIcon.MouseHover += new System.EventHandler(this.setupAccountIcon_MouseHover);
            // 
            // sendFaxIcon
            // 
            this.sendFaxIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.sendFaxIcon.Enabled = false;
            this.sendFaxIcon.Image = ((System.Drawing.Image)(resources.GetObject("sendFaxIcon.Image")));
            this.sendFaxIcon.Location = new System.Drawing.Point(16, 64);
            this.sendFaxIcon.Name = "sendFaxIcon";
            this.sendFaxIcon.Size = new System.Drawing.Size(64, 64);
            this.sendFaxIcon.TabIndex = 20;
            this.sendFaxIcon.TabStop = false;
            this.sendFaxIcon.MouseLeave += new System.EventHandler(this.sendFaxIcon_MouseLeave);
            this.sendFaxIcon.Click += new System.EventHandler(this.sendFaxIcon_Click);
            this.sendFaxIcon.MouseHover += new System.EventHandler(this.sendFaxIcon_MouseHover);
            // 
            // lblExit
            // 
            this.lblExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExit.Location = new System.Drawing.Point(232, 240);
            this.lblExit.Name = "lblExit";
            this.lblExit.Size = new System.Drawing.Size(72, 24);
            this.lblExit.TabIndex = 25;
            this.lblExit.Text = "Exit Welveno";
            this.lblExit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // setupAccountLabel
            // 
            this.setupAccountLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupAccountLabel.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.setupAccountLabel.Location = new System.Drawing.Point(16, 240);
            this.setupAccountLabel.Name = "setupAccountLabel";
            this.setupAccountLabel.Size = new System.Drawing.Size(64, 24);
            this.setupAccountLabel.TabIndex = 24;
            this.setupAccountLabel.Text = "Setup Account";
            this.setupAccountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sendFaxLabel
            // 
            this.sendFaxLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sendFaxLabel.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.sendFaxLabel.Location = new System.Drawing.Point(16, 128);
            this.sendFaxLabel.Name = "sendFaxLabel";
            this.sendFaxLabel.Size = new System.Drawing.Size(64, 24);
            this.sendFaxLabel.TabIndex = 23;
            this.sendFaxLabel.Text = "Send Fax";
            this.sendFaxLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // poweredByPicture
            // 
            this.poweredByPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.poweredByPicture.Image = ((System.Drawing.Image)(resources.GetObject("poweredByPicture.Image")));
            this.poweredByPicture.Location = new System.Drawing.Point(0, 279);
            this.poweredByPicture.Name = "poweredByPicture";
            this.poweredByPicture.Size = new System.Drawing.Size(323, 64);
            this.poweredByPicture.TabIndex = 26;
            this.poweredByPicture.TabStop = false;
            this.poweredByPicture.Click += new System.EventHandler(this.poweredByPicture_Click);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(234, 346);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(53, 22);
            this.versionLabel.TabIndex = 27;
            this.versionLabel.Text = "vX.XX";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // icoRxFaxes
            // 
            this.icoRxFaxes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.icoRxFaxes.Enabled = false;
            this.icoRxFaxes.Image = ((System.Drawing.Image)(resources.GetObject("icoRxFaxes.Image")));
            this.icoRxFaxes.Location = new System.Drawing.Point(240, 176);
            this.icoRxFaxes.Name = "icoRxFaxes";
            this.icoRxFaxes.Size = new System.Drawing.Size(64, 64);
            this.icoRxFaxes.TabIndex = 28;
            this.icoRxFaxes.TabStop = false;
            this.icoRxFaxes.MouseLeave += new System.EventHandler(this.icoRxFaxes_MouseLeave);
            this.icoRxFaxes.Click += new System.EventHandler(this.icoRxFaxes_Click);
            this.icoRxFaxes.MouseHover += new System.EventHandler(this.icoRxFaxes_MouseHover);
            // 
            // lblRxFaxes
            // 
            this.lblRxFaxes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRxFaxes.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.lblRxFaxes.Location = new System.Drawing.Point(240, 240);
            this.lblRxFaxes.Name = "lblRxFaxes";
            this.lblRxFaxes.Size = new System.Drawing.Size(64, 24);
            this.lblRxFaxes.TabIndex = 29;
            this.lblRxFaxes.Text = "Receive Faxes";
            this.lblRxFaxes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // securePicture
            // 
            this.securePicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.securePicture.Image = ((System.Drawing.Image)(resources.GetObject("securePicture.Image")));
            this.securePicture.Location = new System.Drawing.Point(291, 344);
            this.securePicture.Name = "securePicture";
            this.securePicture.Size = new System.Drawing.Size(24, 24);
            this.securePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.securePicture.TabIndex = 30;
            this.securePicture.TabStop = false;
            this.securePicture.Click += new System.EventHandler(this.securePicture_Click);
            // 
            // MainApplicationUI
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(322, 373);
            this.Controls.Add(this.securePicture);
            this.Controls.Add(this.lblRxFaxes);
            this.Controls.Add(this.icoRxFaxes);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.poweredByPicture);
            this.Controls.Add(this.lblExit);
            this.Controls.Add(this.setupAccountLabel);
            this.Controls.Add(this.sendFaxLabel);
            this.Controls.Add(this.icoExit);
            this.Controls.Add(this.setupAccountIcon);
            this.Controls.Add(this.sendFaxIcon);
            this.Controls.Add(this.purchaseCreditLabel);
            this.Controls.Add(this.purchaseCreditIcon);
            this.Controls.Add(this.myFaxesLabel);
            this.Controls.Add(this.myFaxesIcon);
            this.Controls.Add(this.settingsLabel);
            this.Controls.Add(this.changeSettingsIcon);
            this.Controls.Add(this.titlePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainApplicationUI";
            this.Text = "Welveno - For All Your Fax Needs";
            this.Load += new System.EventHandler(this.MainApplicationUI_Load);
            this.Closed += new System.EventHandler(this.MainApplicationUI_Closed);
            this.titlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.changeSettingsIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.myFaxesIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.purchaseCreditIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.icoExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.setupAccountIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sendFaxIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.poweredByPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.icoRxFaxes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.securePicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Starts a fresh send: passing true clears the shared fax data and rebuilds the send-fax
        /// forms first.
        /// </summary>
        private void sendFaxButton_Click(object sender, System.EventArgs e)
        {
            showSelectFilesDialog(true);
        }

        /// <summary>
        /// Used when files arrive as command arguments. It stores them as the shared file list and
        /// opens the fax-details form directly, without the file selection step. If account setup
        /// closes with no username saved, nothing is shown.
        /// </summary>
        private void showFaxInfoDialog(string[] files)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                var data = Welveno.Dialogs.SendFax.FaxData.instance();
                data.FileList = files;

                GlobalForms.FaxInfoFrm.Show();
                GlobalForms.FaxInfoFrm.WindowState = FormWindowState.Normal;
                GlobalForms.FaxInfoFrm.Activate();
            }
        }

		/// <summary>
		/// With reset false, the shared FaxData and the existing send forms are kept. The SendFax
		/// command relies on this so the recipient it just filled in survives.
		/// </summary>
		private void showSelectFilesDialog(bool reset)
		{
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
			{
				if (reset)
				{
					SendFax.FaxData.instance().reset();
                    GlobalForms.RecreateSendFaxForms();	
				}
				GlobalForms.SelectFilesToFaxFrm.Show();
				GlobalForms.SelectFilesToFaxFrm.WindowState = FormWindowState.Normal;
				GlobalForms.SelectFilesToFaxFrm.Activate();
			}
		}
		
		/// <summary>
		/// Shows account setup modally when no username is saved. Callers re-read the username
		/// afterwards because the dialog may close without saving one.
		/// </summary>
		private void checkIfAccountSetup()
		{
			if (UserPreferences.instance().Username.Equals(""))
			{
				GlobalForms.SetupAccountFrm.ShowDialog(this);
			}
		}

        private void exitButton_Click(object sender, System.EventArgs e)
        {
            // Ends the whole process with code 0, including the worker threads, instead of closing
            // the form.
            Environment.Exit(0);
        }

        private void purchaseCreditButton_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                GlobalForms.AddFaxItCreditFrm.Show();
                GlobalForms.AddFaxItCreditFrm.WindowState = FormWindowState.Normal;
                GlobalForms.AddFaxItCreditFrm.Activate();
            }
        }

        /// <summary>
        /// Opens setup regardless of whether a username is already saved.
        /// </summary>
        private void createNewAccountButton_Click(object sender, System.EventArgs e)
        {
            GlobalForms.SetupAccountFrm.ShowDialog(this);
        }
        
        private void changeSettingsButton_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                GlobalForms.PreferencesFrm.Show();
                GlobalForms.PreferencesFrm.WindowState = FormWindowState.Normal;
                GlobalForms.PreferencesFrm.Activate();
            }
        }

        private void viewUserFaxesButton_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                GlobalForms.ViewMyFaxesFrm.Show();
                GlobalForms.ViewMyFaxesFrm.WindowState = FormWindowState.Normal;
                GlobalForms.ViewMyFaxesFrm.Activate();
            }
        }

        /// <summary>
        /// HideAll runs only after the username check passes, so cancelling setup leaves other open
        /// forms as they were.
        /// </summary>
        private void changeSettingsIcon_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                HideAll();
                GlobalForms.PreferencesFrm.Show();
                GlobalForms.PreferencesFrm.WindowState = FormWindowState.Normal;
                GlobalForms.PreferencesFrm.Activate();
            }
        }

        /// <summary>
        /// Unlike the settings icon, this hides the other forms before the username check runs.
        /// </summary>
        private void sendFaxIcon_Click(object sender, System.EventArgs e)
        {
            HideAll();
            showSelectFilesDialog(true);
        }

        /// <summary>
        /// Does not call HideAll, and HideAll does not hide ViewMyFaxesFrm either.
        /// </summary>
        private void myFaxesIcon_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                GlobalForms.ViewMyFaxesFrm.Show();
                GlobalForms.ViewMyFaxesFrm.WindowState = FormWindowState.Normal;
                GlobalForms.ViewMyFaxesFrm.Activate();
            }
        }

        private void purchaseCreditIcon_Click(object sender, System.EventArgs e)
        {
            checkIfAccountSetup();

            if (!UserPreferences.instance().Username.Equals(""))
            {
                HideAll();
                // Rebuilds the credit form on every icon click before showing it;
                // purchaseCreditButton_Click shows the existing instance instead.
                GlobalForms.RecreateAddFaxItCreditForm();

                GlobalForms.AddFaxItCreditFrm.Show();
                GlobalForms.AddFaxItCreditFrm.WindowState = FormWindowState.Normal;
                GlobalForms.AddFaxItCreditFrm.Activate();
            }
        }

        private void setupAccountIcon_Click(object sender, System.EventArgs e)
        {
            HideAll();

            // Shown modally with this form as owner, so the menu is blocked until setup closes.
            GlobalForms.SetupAccountFrm.ShowDialog(this);
        }

        private void exitIcon_Click(object sender, System.EventArgs e)
        {
            Environment.Exit(0);
		}

        /// <summary>
        /// Every icon has a hover/leave pair that sets and then clears hintLabel. Hovering
        /// therefore overwrites the login status text that SetupCurrentUserInfo left there.
        /// </summary>
        private void exitIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Exit the application";
		}

        private void exitIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }

        private void sendFaxIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Send a fax to anywhere in the world";
        }

        private void sendFaxIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }

        private void myFaxesIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Manage faxes you have previously sent";
        }

        private void myFaxesIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }

        private void purchaseCreditIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Top up your FaxIt Credit";
        }

        private void purchaseCreditIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }

        private void setupAccountIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Register a new or exisiting FaxIt Nice user account";
        }

        private void setupAccountIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }
       
        private void changeSettingsIcon_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Change Welveno application settings and preferences";
        }

        private void changeSettingsIcon_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
		}
		

		private void poweredByPicture_Click(object sender, System.EventArgs e)
		{
			// Process.Start with a URL hands it to the shell, which opens the default browser.
			Process.Start("https://www.evbebex.example");
		}

        /// <summary>
        /// Opens the receiving packages page in the browser; no account check is made first.
        /// </summary>
        private void icoRxFaxes_Click(object sender, System.EventArgs e)
        {
            Process.Start("https://www.evbebex.example/evbebex/app/template/ReceiveFaxPackages.vm");
        }

        private void icoRxFaxes_MouseHover(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "Receive faxes using your own toll free number";
        }

        private void icoRxFaxes_MouseLeave(object sender, System.EventArgs e)
        {
            this.hintLabel.Text = "";
        }

        // Callback method
        private static int WindowEnumProc(IntPtr hWnd, int lParam)
		{
			// The running instance stored its own handle as the property's data, so a nonzero
			// value is the window to send to. Windows without the property return zero.
			IntPtr storedHandle = Win32.GetProp(hWnd, M_GUID);
			if (storedHandle.ToInt32() != 0)
			{
				prevPtr = storedHandle;
				// Returning zero stops EnumWindows at the first window that carries the property.
				return 0;
			}
			return 1;
		}
		
		//Check for previous Instance
		private static void GetRunningInstance()
		{
			// The delegate is held in a local for the whole EnumWindows call, which covers the
			// whole time native code uses it.
			Win32.EnumWindowsProc callback = new Win32.EnumWindowsProc(WindowEnumProc);
			Win32.EnumWindows(callback, 0);
		}

        /// <summary>
        /// Handles command text forwarded by a second instance. Every message, WM_COPYDATA
        /// included, is still passed on to the base procedure.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                // LParam points into the sender's struct, which stays valid only during this call
                // because the sender is blocked in SendMessage.
                Win32.COPYDATASTRUCT copyData = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(Win32.COPYDATASTRUCT));
                if (copyData.cbData > 0)
                {
                    // cbData counts the bytes of the ANSI text and its terminating null, and only
                    // those are read. A message with cbData 0 is not parsed.
                    string strData = Marshal.PtrToStringAnsi(copyData.lpData, copyData.cbData - 1);
                    Logger.log(LogType.INFO, "Received commands: " + strData);
                    // Commands run inside this message, so the sending process waits in
                    // SendMessage until they finish, including any modal dialog they open.
                    ParseCommands(strData);
                }

            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Builds a CommandLineArgs from one joined string, the form that SendMessageToRunning
        /// forwards.
        /// </summary>
        private void ParseCommands(string strData)
        {
            CommandLineArgs cl = new CommandLineArgs(strData);
            ParseCommands(cl);
        }

        /// <summary>
        /// Builds a CommandLineArgs from the argument array that Main receives.
        /// </summary>
        private void ParseCommands(string[] strData)
        {
            CommandLineArgs cl = new CommandLineArgs(strData);
            ParseCommands(cl);
        }

        /// <summary>
        /// Dispatches on cl.Action, tested in this order: Quit, Hide, Show, ShowRegistration,
        /// SendFax. Any other action falls through to the file list, and if there are no files the
        /// window is only activated.
        /// </summary>
        private void ParseCommands(CommandLineArgs cl)
        {
            if (cl.Action.Equals("Quit"))
            {
                Environment.Exit(0);
            }
            else if (cl.Action.Equals("Hide"))
            {
                this.Hide();
            }
            else if (cl.Action.Equals("Show"))
            {
                this.Show();
                // Setting Normal restores a minimised window before Activate brings it to the
                // front.
                this.WindowState = FormWindowState.Normal;
                this.Activate();
            }
            else if (cl.Action.Equals("ShowRegistration"))
            {
                HideAll();
                GlobalForms.SetupAccountFrm.ShowDialog(this);
            }
            else if (cl.Action.Equals("SendFax"))
            {
                HideAll();

                var data = Welveno.Dialogs.SendFax.FaxData.instance();
                data.waitForEverythingToDownload();
                data.RecipientName = cl.RecipientName;

                SupportedCountry country;
                // A non-empty ISO code takes precedence; only without one is the country detected
                // from the fax number.
                if (cl.ISOCode != null && !cl.ISOCode.Equals(string.Empty))
                {
                    country = data.SelectSupportedCountryFromISOCode(cl.ISOCode);
                }
                else
                {
                    country = data.SelectSupportedCountryFromFaxNumber(cl.FaxNumber);
                }

                // If no country is found, the shared FaxNumber keeps its previous value.
                if (country != null)
                {
                    data.FaxNumber = cl.FaxNumber;
                    // Example: with country code 44 and a number of "+44123456", the "+44" prefix
                    // is removed, leaving "123456". Replace removes every occurrence of the
                    // prefix.
                    if (data.FaxNumber.StartsWith("+" + country.CountryCode))
                    {
                        data.FaxNumber = data.FaxNumber.Replace("+" + country.CountryCode, "");
                    }
                }

                // The details form loads the prepared data before file selection opens; reset
                // false below keeps that data.
                GlobalForms.FaxInfoFrm.loadFaxData();
                showSelectFilesDialog(false);
            }
            else if (cl.Files != null && cl.Files.Length > 0)
            {
                // Files given without a recognised action skip file selection and go straight to
                // the fax details.
                showFaxInfoDialog(cl.Files);
            }
            else
            {
                this.Activate();
            }
        }

        /// <summary>
        /// Hides the forms held in GlobalForms that the tasks open. Because it is static, it acts
        /// on the shared instances rather than on this form.
        /// </summary>
        public static void HideAll()
        {
            GlobalForms.ChangePasswordFrm.Hide();
            GlobalForms.TermsAndConditionsFrm.Hide();
            GlobalForms.SupportedFilesFrm.Hide();
            GlobalForms.FaxInfoFrm.Hide();
            GlobalForms.PreferencesFrm.Hide();
            GlobalForms.SetupAccountFrm.Hide();
            GlobalForms.AddFaxItCreditFrm.Hide();
            GlobalForms.SendFaxFrm.Hide();
            GlobalForms.FaxInfoFrm.Hide();
        }

        /// <summary>
        /// Reads each GlobalForms property and discards the value; only the side effects of the
        /// reads matter.
        /// </summary>
        private void InitAllForms() {
            _ = GlobalForms.ChangePasswordFrm;
            _ = GlobalForms.TermsAndConditionsFrm;
            _ = GlobalForms.SupportedFilesFrm;
            _ = GlobalForms.FaxInfoFrm;
            _ = GlobalForms.ViewMyFaxesFrm;
            _ = GlobalForms.PreferencesFrm;
            _ = GlobalForms.SetupAccountFrm;
            _ = GlobalForms.AddFaxItCreditFrm;
            _ = GlobalForms.SendFaxFrm;
        }

        /// <summary>
        /// Enables the task icons and gives their labels the normal text colour. The labels
        /// themselves stay enabled, so colour is their only availability cue.
        /// </summary>
        public void EnableControls()
        {
            sendFaxIcon.Enabled = true;
            changeSettingsIcon.Enabled = true;
            myFaxesIcon.Enabled = true;
            purchaseCreditIcon.Enabled = true;
            sendFaxIcon.Enabled = true;
            icoExit.Enabled = true;
            icoRxFaxes.Enabled = true;
            setupAccountIcon.Enabled = true;

            sendFaxLabel.ForeColor = SystemColors.ControlText;
            settingsLabel.ForeColor = SystemColors.ControlText;
            myFaxesLabel.ForeColor = SystemColors.ControlText;
            purchaseCreditLabel.ForeColor = SystemColors.ControlText;
            lblExit.ForeColor = SystemColors.ControlText;
            lblRxFaxes.ForeColor = SystemColors.ControlText;
            setupAccountLabel.ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        /// The reverse of EnableControls: icons are disabled and labels take the InactiveBorder
        /// colour that the designer gives most of them initially.
        /// </summary>
        public void DisableControls()
        {
            sendFaxIcon.Enabled = false;
            changeSettingsIcon.Enabled = false;
            myFaxesIcon.Enabled = false;
            purchaseCreditIcon.Enabled = false;
            sendFaxIcon.Enabled = false;
            icoExit.Enabled = false;
            icoRxFaxes.Enabled = false;
            changeSettingsIcon.Enabled = false;
            setupAccountIcon.Enabled = false;

            sendFaxLabel.ForeColor = SystemColors.InactiveBorder;
            settingsLabel.ForeColor = SystemColors.InactiveBorder;
            myFaxesLabel.ForeColor = SystemColors.InactiveBorder;
            purchaseCreditLabel.ForeColor = SystemColors.InactiveBorder;
            lblExit.ForeColor = SystemColors.InactiveBorder;
            lblRxFaxes.ForeColor = SystemColors.InactiveBorder;
            settingsLabel.ForeColor = SystemColors.InactiveBorder;
            setupAccountLabel.ForeColor = SystemColors.InactiveBorder;
        }

        /// <summary>
        /// Tags the window first so later instances can find it, then starts the three worker
        /// threads and returns without waiting for any of them.
        /// </summary>
        private void MainApplicationUI_Load(object sender, EventArgs e)
        {
            //Send unique MessageID GUID to prevent multiple instance start
            if (Win32.SetProp(this.Handle, M_GUID, (int)this.Handle) == 0)
            {
                Logger.log(LogType.ERROR, "Could not set AppID");
                // Load stops here, so no worker thread is started.
                throw new ApplicationException("Could not set AppID");
            }
            // The returned thread is not kept.
            StartSetupCurrentUserInfoThread();
            
            Thread updateCheck = new Thread(new ThreadStart(checkForUpdates));
            updateCheck.Name = "Check for update";
            updateCheck.Start();

            Thread downloadData = new Thread(new ThreadStart(DownloadData));
            downloadData.Name = "Forms DownloadData";
            downloadData.Start();
        }

        /// <summary>
        /// Touching FaxData and the forms makes this worker thread the one that triggers their
        /// construction. Only a WebException is caught and logged; other exception types are not
        /// handled here.
        /// </summary>
        private void DownloadData()
        {
            try
            {
                Welveno.Dialogs.SendFax.FaxData.instance();
                _ = GlobalForms.ViewMyFaxesFrm;
                _ = GlobalForms.PreferencesFrm;
                // Call all the rest to download data
                this.InitAllForms();
            }
            catch (WebException fex)
            {
                SubmitError.LogError(fex);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It validates the saved username and password with the server;
        /// on success it stores AccountInfo, puts the account name in the title, and enables every
        /// task. The setup icon is enabled last on every path that does not exit the process.
        /// </summary>
        private void SetupCurrentUserInfo()
        {
            Stopwatch st = new Stopwatch();
            // Measures how long validation takes, for the minimum delay below.
            st.Start();

            // All tasks stay disabled until the login succeeds. The Receive and Exit icons share
            // one position, so exactly one of them is made visible. The controls are changed on
            // the window's own thread, here and below.
            this.Invoke((MethodInvoker) delegate
            {
                DisableControls();
                icoRxFaxes.Visible = true;
                lblRxFaxes.Visible = true;
                icoExit.Visible = false;
                lblExit.Visible = false;
            });

            UserPreferences pref = UserPreferences.instance();
            if (!pref.Username.Equals(""))
            {
                try
                {
                    XmlRpcStruct response = EvbeBexClient.Instance.validateUser(pref.Username, pref.Password);

                    if (Convert.ToInt32(response["Status"]) == (int)XmlRpcStatusEnum.SUCCESSFUL)
                    {
                        accountInfo = UserInfo.toUserInfo(response);
                        // Example: if validation took 600 ms, waitTime is 2000 − 600 = 1400 and
                        // the thread sleeps 1400 ms before showing success. After 2000 ms or more,
                        // waitTime is zero or negative and there is no sleep.
                        int waitTime = 2000 - ((int)st.ElapsedMilliseconds);
                        if (waitTime > 0) {
                            Thread.Sleep(waitTime);
                        }
                        this.Invoke((MethodInvoker) delegate
                        {
                            hintLabel.Text = "Logged in successfully";
                            this.Text = "Welveno - " + accountInfo.Name;
                            // For a receiving user, the Receive icon and label are swapped back
                            // for Exit, which shares the same position.
                            if (accountInfo.ReceivingUser) {
                                icoRxFaxes.Visible = false;
                                lblRxFaxes.Visible = false;
                                icoExit.Visible = true;
                                lblExit.Visible = true;
                            }
                            EnableControls();
                        });
                    }
                    else
                    {
                        // The service refused the saved account: its reason replaces "Logging in...".
                        this.Invoke((MethodInvoker) delegate { hintLabel.Text = (string) response["Error"]; });
                    }
                }
                catch (Exception ex)
                {
                    //Report the error to support
                    SubmitError.LogBug(ex);

                    // The same notice and exit code as a failed update check: the process ends
                    // with -1 after the bug report.
                    MessageBox.Show(null, "The FaxIt Nice Server is unavailable.\nThis incident has been reported to support staff and we will work to resolve this ASAP.\n\nWe sincerely apologize for any inconvenience this has caused you.\nWelveno will exit now, please try again later.",
                        "FaxIt Nice Server is unavailable",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    Environment.Exit(-1);
                }
            }
            else
            {
                // No saved username, so validation is skipped and only the setup icon becomes
                // usable below.
                this.Invoke((MethodInvoker) delegate { hintLabel.Text = "Please setup an account"; });
            }

            this.Invoke((MethodInvoker) delegate
            {
                setupAccountIcon.Enabled = true;
                setupAccountLabel.ForeColor = SystemColors.ControlText;
            });
        }

        /// <summary>
        /// Starts SetupCurrentUserInfo on a new named thread and returns that thread to the caller.
        /// </summary>
        public Thread StartSetupCurrentUserInfoThread()
        {
            Thread updateUserInfo = new Thread(new ThreadStart(SetupCurrentUserInfo));
            updateUserInfo.Name = "SetupCurrentUserInfo";
            updateUserInfo.Start();

            return updateUserInfo;
        }

		/// <summary>
		/// Sends message to currently running instance
		/// </summary>
		private static void SendMessageToRunning()
		{
			//Get Running process        
			GetRunningInstance();
			
			// Element 0 is the program itself, so the loop below starts at 1.
			string[] strArg = Environment.GetCommandLineArgs();
			string strData = string.Empty;
			
			if (strArg != null && strArg.Length > 1)
			{
				for (int intCounter = 1; intCounter < strArg.Length; intCounter++)
				{
					// Each argument is trimmed and joined with single spaces. Example: the
					// arguments Action=SendFax and FaxNumber=123 become "Action=SendFax
					// FaxNumber=123". Any quoting around arguments that contained spaces is lost.
					strData += strArg[intCounter].Trim() + " ";
				}
				
				strData = strData.Trim();
			}
			else
			{
				// With no arguments, the running window is just restored and brought to the front.
				strData = "Action=Show";
			} 
			
			//Send Message		
			IntPtr stringBuffer = Marshal.StringToHGlobalAnsi(strData);
			
			Win32.COPYDATASTRUCT copyData = new Win32.COPYDATASTRUCT();
			// WndProc does not read dwData.
			copyData.dwData = IntPtr.Zero;
			// The size in bytes of the ANSI text and its terminating null, all of which is copied.
			copyData.cbData = Encoding.Default.GetByteCount(strData) + 1;
			copyData.lpData = stringBuffer;
			Logger.log(LogType.INFO, "Sending commands: " + strData);
            // Blocks until the running window's WndProc has processed the commands.
            Win32.SendMessage(prevPtr, WM_COPYDATA, 0, ref copyData);
			// Freed only after SendMessage returns, because the receiver reads this buffer during
			// the call.
			Marshal.FreeHGlobal(stringBuffer);
        }

        private void MainApplicationUI_Closed(object sender, EventArgs e)
        {
            // Closing the menu ends the whole process, including hidden forms and any worker
            // threads still running.
            Environment.Exit(0);
        }

        private void securePicture_Click(object sender, EventArgs e)
        {
            // Opens the verification page in the default browser.
            Process.Start(SecurityVerificationURL);
        }
	}
}

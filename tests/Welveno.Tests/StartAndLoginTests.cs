/*
 * Checks the main window's start-up login, the no-account state, handing commands from a second
 * launch to the running window, how task forms close, and bug logging. Login is rerun by starting
 * the window's user-info thread and joining it, so the label and icon states can be read straight
 * after. Commands are passed by building a message whose `lParam` points at a `CopyData` block and
 * calling the window's `WndProc` on the UI thread.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Dialogs;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class StartAndLoginTests
    {
        private ProgramFixture program;

        public StartAndLoginTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void SavedAccountLogsInWithTheHoldersNameInTheTitle()
        {
            // The login thread changes the window's controls on the window's own thread.
            PictureBox sendFax = ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon");
            // `|=` keeps the flag true once any `EnabledChanged` fires off the UI thread, even if
            // later ones do not.
            bool offThread = false;
            EventHandler check = (sender, e) => offThread |= sendFax.InvokeRequired;
            sendFax.EnabledChanged += check;
            program.Main.StartSetupCurrentUserInfoThread().Join();
            sendFax.EnabledChanged -= check;
            Assert.False(offThread);

            UserPreferences prefs = UserPreferences.instance();
            XmlRpcStruct account = EvbeBexClient.Instance.validateUser(prefs.Username, prefs.Password);
            Assert.Equal("Welveno - " + account["Name"], program.Main.Text);
            // Name and business name differ in the account, so the title check proves the title
            // uses the holder's name.
            Assert.NotEqual(account["Name"], account["BusinessName"]);
            Assert.Equal("Logged in successfully", ProgramFixture.Get<Label>(program.Main, "hintLabel").Text);
            Assert.True(ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon").Enabled);
        }

        [Fact]
        public void WithoutAnAccountOnlySetupIsOffered()
        {
            UserPreferences prefs = UserPreferences.instance();
            string username = prefs.Username;
            try
            {
                // An empty username makes login offer only Setup.
                prefs.Username = "";
                program.Main.StartSetupCurrentUserInfoThread().Join();

                Assert.Equal("Please setup an account", ProgramFixture.Get<Label>(program.Main, "hintLabel").Text);
                Assert.False(ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon").Enabled);
                Assert.True(ProgramFixture.Get<PictureBox>(program.Main, "setupAccountIcon").Enabled);
            }
            finally
            {
                prefs.Username = username;
                // The saved username is restored and login run again, so later tests start logged
                // in.
                program.Main.StartSetupCurrentUserInfoThread().Join();
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in declared order, so `StructureToPtr` writes them in
        /// the order the window reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CopyData
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private void forward(string commandLine)
        {
            CopyData data = new CopyData();
            // The count includes the terminating null byte. For example, "Action=Hide" is 11
            // bytes, so `cbData` is 12.
            data.cbData = System.Text.Encoding.Default.GetByteCount(commandLine) + 1;
            data.lpData = Marshal.StringToHGlobalAnsi(commandLine);
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, lParam, false);
            Message message = Message.Create(program.Main.Handle, 0x004A, IntPtr.Zero, lParam);
            // `WndProc` is called directly and runs to the end before `OnUi` returns. Only then
            // are both unmanaged blocks safe to free.
            program.OnUi(() => ProgramFixture.Call(program.Main, "WndProc", message));
            Marshal.FreeHGlobal(lParam);
            Marshal.FreeHGlobal(data.lpData);
        }

        [Fact]
        public void SecondLaunchFindsTheRunningWindowAndItsCommandsReachIt()
        {
            // The running window marked itself through the user32 stand-in when it loaded.
            ProgramFixture.Call(typeof(MainApplicationUI), "GetRunningInstance");
            Assert.Equal(program.Main.Handle, (IntPtr) typeof(MainApplicationUI).GetField("prevPtr",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));

            forward("Action=Hide");
            Assert.False(program.Main.Visible);
            forward("Action=Show");
            Assert.True(program.Main.Visible);
        }

        [Fact]
        public void TaskFormsHideWhenTheUserClosesThemAndCloseOnExitOrShutdown()
        {
            foreach (Form form in new Form[] {GlobalForms.SelectFilesToFaxFrm, GlobalForms.FaxInfoFrm, GlobalForms.PreferencesFrm,
                GlobalForms.AddFaxItCreditFrm, GlobalForms.ViewMyFaxesFrm, GlobalForms.ChangePasswordFrm,
                GlobalForms.TermsAndConditionsFrm, GlobalForms.SupportedFilesFrm})
            {
                FormClosingEventArgs user = new FormClosingEventArgs(CloseReason.UserClosing, false);
                FormClosingEventArgs exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                // Each form gets a user close, an application-exit close and a shutdown close in
                // turn. Only the user close is cancelled, so the form is hidden rather than
                // closed.
                program.OnUi(() => Array.ForEach(new[] {user, exit, shutdown}, e => ProgramFixture.Call(form, "OnFormClosing", e)));
                Assert.True(user.Cancel);
                Assert.False(exit.Cancel || shutdown.Cancel);
            }
        }

        [Fact]
        public void BugReportIsWrittenToTheErrorLog()
        {
            // The GUID makes the message unique, so a line left in the log by an earlier run
            // cannot satisfy the check.
            string message = "fatal " + Guid.NewGuid();
            SubmitError.LogBug(new InvalidOperationException(message));

            string log = File.ReadAllText(Path.Combine(Application.StartupPath, "error.log"));
            Assert.Contains("Bug report: System.InvalidOperationException: " + message, log);
        }
    }
}

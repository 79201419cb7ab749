/*
 * Drives the new-account window against the fax service: one successful sign-up, and the refusals
 * for bad input, a taken username and an unreachable service. `fill` sets every field on the UI
 * thread. The create click is posted so its message boxes can be answered here. Each test ends
 * with `mainTakesInputAgain`, so a window the Setup flow left disabled or modal shows up as a
 * failure.
 */
using System;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Dialogs;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Dialogs.CreateNewAccount;
using Welveno.Dialogs.SendFax;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class SetupAccountTests
    {
        private ProgramFixture program;

        public SetupAccountTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Opens Setup through the main window's icon and returns once the form is visible.
        /// </summary>
        private SetupNewAccountForm openSetup()
        {
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "setupAccountIcon"));
            return ProgramFixture.WaitForVisible<SetupNewAccountForm>();
        }

        /// <summary>
        /// Only the username and the two password fields vary between calls. The terms box is
        /// always ticked.
        /// </summary>
        private void fill(SetupNewAccountForm setup, string username, string password, string confirmPassword)
        {
            program.OnUi(() =>
            {
                ProgramFixture.Get<TextBox>(setup, "nameTextbox").Text = "Grace Newcomer";
                ProgramFixture.Get<TextBox>(setup, "userTextbox").Text = username;
                ProgramFixture.Get<TextBox>(setup, "passTextbox").Text = password;
                ProgramFixture.Get<TextBox>(setup, "confirmPassTextbox").Text = confirmPassword;
                ProgramFixture.Get<TextBox>(setup, "emailTextbox").Text = "grace@example.com";
                ProgramFixture.Get<TextBox>(setup, "confirmEmailTextbox").Text = "grace@example.com";
                ProgramFixture.Get<TextBox>(setup, "phoneTextbox").Text = "5550000";
                ProgramFixture.Get<TextBox>(setup, "businessTextbox").Text = "Newcomer Inc";
                ProgramFixture.Get<CheckBox>(setup, "tandcCheckbox").Checked = true;
            });
        }

        /// <summary>
        /// However Setup ended, the main window takes input again: a click on Send Fax opens the wizard.
        /// </summary>
        private void mainTakesInputAgain()
        {
            ProgramFixture.WaitFor(() => program.Main.Enabled, 10);
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon"));
            // The wizard's first page is hidden again, so it does not stay open for the tests that
            // follow.
            program.OnUi(ProgramFixture.WaitForVisible<SelectFilesToFaxPage>().Hide);
        }

        [Fact]
        public void NewAccountIsRegisteredSavedAndLoggedIn()
        {
            // A random suffix keeps the username new on every run, so the service cannot refuse it
            // as taken.
            string username = "grace" + Guid.NewGuid().ToString("N").Substring(0, 8);
            SetupNewAccountForm setup = openSetup();
            program.Post(() => ProgramFixture.Call(ProgramFixture.Get<LinkLabel>(setup, "termsAndConditionsLink"), "OnLinkClicked",
                new LinkLabelLinkClickedEventArgs(null)));
            TermsAndConditionsForm terms = ProgramFixture.WaitForVisible<TermsAndConditionsForm>();
            // The terms window shows exactly the "TandC" text the service returns.
            Assert.Equal(EvbeBexClient.Instance.getTermsAndConditions()["TandC"], terms.TermsAndConditions);
            program.OnUi(terms.Hide);
            fill(setup, username, "secret", "secret");

            program.Post(ProgramFixture.Get<Button>(setup, "createAccountButton").PerformClick);

            // `AnswerMessageBox` returns the box's title first and its text second.
            Assert.Equal("Account Created", ProgramFixture.AnswerMessageBox()[0]);
            // A successful sign-up goes straight on to the credit form.
            AddFaxItCreditForm credit = ProgramFixture.WaitForVisible<AddFaxItCreditForm>();
            UserPreferences prefs = UserPreferences.instance();
            // Reloading from the file shows the new account was saved, not just held in memory.
            prefs.reloadSettings();
            Assert.Equal(username, prefs.Username);
            Assert.Equal("secret", prefs.Password);
            // The title changes only after the login that follows sign-up, so it is waited for
            // rather than read once.
            ProgramFixture.WaitFor(() => program.Main.Text == "Welveno - Grace Newcomer");
            program.OnUi(credit.Hide);
            mainTakesInputAgain();
        }

        [Fact]
        public void SetupRefusesABlankNameMismatchedPasswordsATakenUsernameAndAnUnreachableService()
        {
            string current = UserPreferences.instance().Username;
            SetupNewAccountForm setup = openSetup();
            Button create = ProgramFixture.Get<Button>(setup, "createAccountButton");

            fill(setup, "grace" + Guid.NewGuid().ToString("N").Substring(0, 8), "secret", "secret2");
            // A name of one space counts as blank: the create button is disabled until a real name
            // is typed.
            program.OnUi(() => ProgramFixture.Get<TextBox>(setup, "nameTextbox").Text = " ");
            Assert.False(create.Enabled);
            program.OnUi(() => ProgramFixture.Get<TextBox>(setup, "nameTextbox").Text = "Grace Newcomer");
            Assert.True(create.Enabled);
            program.Post(ProgramFixture.Get<Button>(setup, "createAccountButton").PerformClick);
            string[] shown = ProgramFixture.AnswerMessageBox();
            Assert.Equal("Account Creation Failed", shown[0]);
            // Validation errors are listed with numbers, so the mismatch shows as item "(1)".
            Assert.Contains("(1) Passwords do not match", shown[1]);

            // The logged-in account's own username is the taken one the service must refuse.
            fill(setup, current, "secret", "secret");
            program.Post(ProgramFixture.Get<Button>(setup, "createAccountButton").PerformClick);
            Assert.Equal(new[] {"Error Creating Account", "The username '" + current + "' is already taken"}, ProgramFixture.AnswerMessageBox());

            fill(setup, "grace" + Guid.NewGuid().ToString("N").Substring(0, 8), "secret", "secret");
            ProgramFixture.WithServiceUnreachable(() =>
            {
                program.Post(create.PerformClick);
                Assert.Equal("Error Creating Account", ProgramFixture.AnswerMessageBox()[0]);
            });
            // After the failed call the form stays open, and its cursor is back to the default.
            Assert.True(setup.Visible);
            Assert.Equal(Cursors.Default, setup.Cursor);

            // None of the failures replaced the saved account.
            Assert.Equal(current, UserPreferences.instance().Username);
            program.OnUi(ProgramFixture.Get<Button>(setup, "cancelButton").PerformClick);
            mainTakesInputAgain();
        }
    }
}

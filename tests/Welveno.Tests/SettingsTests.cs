/*
 * Drives the settings and change-password windows through the running program and checks that
 * changes reach both the fax service and welveno.ini. Control values are changed on the UI thread
 * with `OnUi`. OK clicks are posted, so this thread can then answer any message box and wait for
 * the window to hide. Every test shares the `UserPreferences` singleton and the ini file, so tests
 * that change stored values put them back in a finally block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Welveno.Dialogs;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class SettingsTests
    {
        private ProgramFixture program;

        public SettingsTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Reads the file again on every call, so each assertion sees what is on disk at that
        /// moment.
        /// </summary>
        private static string settingsFile()
        {
            return File.ReadAllText(Path.Combine(Application.StartupPath, "welveno.ini"));
        }

        /// <summary>
        /// Opens settings the way a user does, through the main window's icon, and returns once the
        /// form is visible.
        /// </summary>
        private PreferencesForm openSettings()
        {
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "changeSettingsIcon"));
            return ProgramFixture.WaitForVisible<PreferencesForm>();
        }

        [Fact]
        public void AccountDetailsGoToTheServiceAndDefaultsToWelvenoIni()
        {
            PreferencesForm settings = openSettings();
            program.OnUi(() =>
            {
                ProgramFixture.Get<TextBox>(settings, "phoneBox").Text = "5559999";
                ProgramFixture.Get<CheckBox>(settings, "defaultCountryCheckbox").Checked = true;
                ProgramFixture.Get<ComboBox>(settings, "countryCodeCombo").SelectedIndex = 2;
                ProgramFixture.Get<TextBox>(settings, "ccNameBox").Text = "Ada Billing";
            });

            // The click is posted rather than run with `OnUi`, because its handler may show a
            // message box that this thread must then answer.
            program.Post(ProgramFixture.Get<Button>(settings, "OKButton").PerformClick);
            // The form hides once the OK handler has finished, so the service and the ini file can
            // be checked from here on.
            ProgramFixture.WaitFor(() => !settings.Visible);

            UserPreferences prefs = UserPreferences.instance();
            // The phone number is read back from the service's account record, not from the form.
            Assert.Equal("5559999", EvbeBexClient.Instance.validateUser(prefs.Username, prefs.Password)["PrimaryPhone"]);
            Assert.Contains("Use Default Country=True", settingsFile());
            Assert.Contains("Default Country Index=2", settingsFile());
            Assert.Contains("Billing Name=Ada Billing", settingsFile());
        }

        [Fact]
        public void UnreachableServiceIsShownAndTheDefaultsAreStillSaved()
        {
            PreferencesForm settings = openSettings();
            program.OnUi(() => ProgramFixture.Get<TextBox>(settings, "ccNameBox").Text = "Ada Offline");

            // While the service cannot be reached, OK shows an error box titled "Error Saving
            // Preferences". The form still closes afterwards and the local defaults are still
            // written.
            ProgramFixture.WithServiceUnreachable(() =>
            {
                program.Post(ProgramFixture.Get<Button>(settings, "OKButton").PerformClick);
                Assert.Equal("Error Saving Preferences", ProgramFixture.AnswerMessageBox()[0]);
            });
            ProgramFixture.WaitFor(() => !settings.Visible);
            Assert.Contains("Billing Name=Ada Offline", settingsFile());
        }

        [Fact]
        public void StoredChoicesPastTheServicesListsStillOpenTheSettings()
        {
            UserPreferences prefs = UserPreferences.instance();
            int country = prefs.DefaultCountryIndex;
            int amount = prefs.TopUpAmountIndex;
            // Indexes far past any list the service returns test that opening the forms copes with
            // a stored choice that no longer exists.
            prefs.DefaultCountryIndex = 100000;
            prefs.TopUpAmountIndex = 100000;
            prefs.saveSettings();
            try
            {
                PreferencesForm settings = program.OnUi(() => new PreferencesForm());
                // The country combo is left with no selection (-1) rather than failing to open.
                // The credit form only has to construct without throwing.
                Assert.Equal(-1, ProgramFixture.Get<ComboBox>(settings, "countryCodeCombo").SelectedIndex);
                program.OnUi(settings.Dispose);
                program.OnUi(() => new AddFaxItCreditForm()).Dispose();
            }
            finally
            {
                // The original indexes are restored and saved, so later tests read the same ini
                // file as before.
                prefs.DefaultCountryIndex = country;
                prefs.TopUpAmountIndex = amount;
                prefs.saveSettings();
            }
        }

        /// <summary>
        /// Opens the change-password form from the settings window, invoking the link label's
        /// protected `OnLinkClicked` directly with no link.
        /// </summary>
        private ChangePasswordForm openChangePassword()
        {
            PreferencesForm settings = openSettings();
            program.Post(() => ProgramFixture.Call(ProgramFixture.Get<LinkLabel>(settings, "changePassLink"), "OnLinkClicked",
                new LinkLabelLinkClickedEventArgs(null)));
            return ProgramFixture.WaitForVisible<ChangePasswordForm>();
        }

        [Fact]
        public void PasswordChangeReachesTheServiceAndTheSavedSettings()
        {
            UserPreferences prefs = UserPreferences.instance();
            // A random suffix gives each run a new password, so a password left over from an
            // earlier run cannot make the checks pass.
            string newPassword = "pw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ChangePasswordForm change = openChangePassword();
            program.OnUi(() =>
            {
                change.OldPassword = prefs.Password;
                change.NewPassword = newPassword;
                change.ConfirmPassword = newPassword;
            });

            program.Post(ProgramFixture.Get<Button>(change, "okButton").PerformClick);
            ProgramFixture.WaitFor(() => !change.Visible);

            // The service now accepts the new password (Status 1), and reloading from the file
            // shows it was saved locally too.
            Assert.Equal(1, Convert.ToInt32(EvbeBexClient.Instance.validateUser(prefs.Username, newPassword)["Status"]));
            prefs.reloadSettings();
            Assert.Equal(newPassword, prefs.Password);
        }

        [Fact]
        public void RefusedPasswordChangeShowsTheServicesError()
        {
            UserPreferences prefs = UserPreferences.instance();
            string password = prefs.Password;
            ChangePasswordForm change = openChangePassword();
            program.OnUi(() =>
            {
                change.OldPassword = password;
                // Mismatched new passwords must be refused with the error box below. Both the
                // saved password and the one the service accepts stay unchanged.
                change.NewPassword = "first";
                change.ConfirmPassword = "second";
            });

            program.Post(ProgramFixture.Get<Button>(change, "okButton").PerformClick);

            Assert.Equal(new[] {"Error Changing Password", "The new password and its confirmation do not match"}, ProgramFixture.AnswerMessageBox());
            Assert.Equal(password, prefs.Password);
            Assert.Equal(1, Convert.ToInt32(EvbeBexClient.Instance.validateUser(prefs.Username, password)["Status"]));
            // The form stays open after the error, so it is hidden here for the tests that follow.
            program.OnUi(change.Hide);
        }

        [Fact]
        public void SavedSettingsLoadAgainWithTheAccountEncrypted()
        {
            UserPreferences prefs = UserPreferences.instance();
            string username = prefs.Username;
            string password = prefs.Password;
            prefs.saveSettings();

            // Neither the username line nor the password appears as plain text in the file, yet
            // both load back unchanged.
            Assert.DoesNotContain("Username=" + username, settingsFile());
            Assert.DoesNotContain(password, settingsFile());
            Assert.DoesNotContain("YOUR_CLIENT_PASSWORD", settingsFile());
            prefs.reloadSettings();
            Assert.Equal(username, prefs.Username);
            Assert.Equal(password, prefs.Password);
            Assert.Equal("YOUR_CLIENT_NAME", prefs.ClientName);
            Assert.Equal("YOUR_CLIENT_PASSWORD", prefs.ClientPassword);

            // An account saved without a password, and no top-up amount chosen, load again.
            int amount = prefs.TopUpAmountIndex;
            prefs.Password = "";
            prefs.TopUpAmountIndex = -1;
            prefs.saveSettings();
            try
            {
                // The reload runs on a task with a ten-second bound, so a reload that never
                // returns fails this assertion instead of stopping the test run.
                Assert.True(System.Threading.Tasks.Task.Run(() => prefs.reloadSettings()).Wait(10000));
                Assert.Equal(username, prefs.Username);
                Assert.Equal("", prefs.Password);
                Assert.Equal(-1, prefs.TopUpAmountIndex);
            }
            finally
            {
                // The password and top-up index are put back and saved for the tests that follow.
                prefs.Password = password;
                prefs.TopUpAmountIndex = amount;
                prefs.saveSettings();
            }
        }
    }
}

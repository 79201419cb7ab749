using System.IO;
using System.Windows.Forms;
using Welveno.Datatypes;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class PurchaseCreditTests
    {
        private ProgramFixture program;

        public PurchaseCreditTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void PurchaseIsConfirmedThenRefusedByTheBillingStandIn()
        {
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "purchaseCreditIcon"));
            AddFaxItCreditForm credit = ProgramFixture.WaitForVisible<AddFaxItCreditForm>();
            // Polling the label waits until the new account's balance has been loaded into the
            // form.
            ProgramFixture.WaitFor(() => ProgramFixture.Get<Label>(credit, "balanceLabel").Text == "$0.00");
            ComboBox amounts = ProgramFixture.Get<ComboBox>(credit, "amountsComboBox");
            Assert.Equal("$25.00 ($2.50 Bonus Credit)", amounts.Items[1]);
            Assert.Equal(UserPreferences.instance().TopUpAmountIndex, amounts.SelectedIndex);
            // All the card fields are set in one UI-thread call, before the purchase is started.
            program.OnUi(() =>
            {
                ProgramFixture.Get<TextBox>(credit, "nameTextbox").Text = "Ada Card Holder";
                ProgramFixture.Get<TextBox>(credit, "cardNoTextbox").Text = "4111111111111111";
                ProgramFixture.Get<TextBox>(credit, "cvcTextBox").Text = "123";
                ProgramFixture.Get<TextBox>(credit, "billingAddressTextBox").Text = "1 Main Street";
                ProgramFixture.Get<TextBox>(credit, "cityTextBox").Text = "Springfield";
                ProgramFixture.Get<ComboBox>(credit, "stateComboBox").SelectedIndex = 0;
                ProgramFixture.Get<TextBox>(credit, "zipTextBox").Text = "12345";
            });

            // Posted because the purchase opens modal message boxes that the test thread answers
            // in turn. The first is a confirmation naming the card's last four digits, answered
            // with OK; the second is the refusal.
            program.Post(ProgramFixture.Get<Button>(credit, "purchaseButton").PerformClick);

            Assert.Contains("will be charged to xxxx-xxxx-xxxx-1111", ProgramFixture.AnswerMessageBox()[1]);
            string[] refused = ProgramFixture.AnswerMessageBox();
            Assert.Equal("FaxIt Credit Purchase Error", refused[0]);
            Assert.StartsWith("The payment was not taken", refused[1]);
            UserPreferences prefs = UserPreferences.instance();
            Assert.Equal(0f, new FaxItCreditBalance(EvbeBexClient.Instance.getFaxItCreditBalance(prefs.Username, prefs.Password)).USDBalance);
            // The ini file read here is the copy the fixture placed beside the executable.
            Assert.Contains("Billing Name=Ada Card Holder", File.ReadAllText(Path.Combine(Application.StartupPath, "welveno.ini")));
            program.OnUi(credit.Hide);
        }
    }
}

/*
 * Feeds argument lists to the main window's private ParseCommands on the UI thread. It then checks
 * what ParseCommands leaves in the shared FaxData singleton and which wizard form it shows. Plain
 * file paths are expected to become the fax's file list and open the fax info step. Action=SendFax
 * with its key=value pairs is expected to fill the recipient and country. Each test hides the
 * forms it caused to appear, because every test in the collection shares one running program.
 */
using System.Windows.Forms;
using Welveno.Dialogs;
using Welveno.Datatypes;
using Welveno.Dialogs.SendFax;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class CommandLineTests
    {
        private ProgramFixture program;

        public CommandLineTests(ProgramFixture program)
        {
            this.program = program;
        }

        private void parse(params string[] args)
        {
            // The cast makes the string array a single argument; without it, params would spread
            // each string into its own argument and no one-parameter ParseCommands would match.
            program.OnUi(() => ProgramFixture.Call(program.Main, "ParseCommands", (object) args));
        }

        private int countryIndex(string isoCode)
        {
            SupportedCountry[] countries = FaxData.instance().SupportedCountries;
            // Exact, case-sensitive match on ISOCode; gives -1 when no supported country has the
            // code.
            return System.Array.FindIndex(countries, c => c.ISOCode == isoCode);
        }

        [Fact]
        public void FilesOpenTheFaxInfoStepWithThem()
        {
            parse("/tmp/letter.pdf", "/tmp/invoice.doc");

            Assert.Equal(new[] {"/tmp/letter.pdf", "/tmp/invoice.doc"}, FaxData.instance().FileList);
            Assert.True(GlobalForms.FaxInfoFrm.Visible);
            program.OnUi(() => GlobalForms.FaxInfoFrm.Hide());
        }

        [Fact]
        public void SendFaxPicksTheCountryByISOCodeOrByTheNumbersCode()
        {
            // The lower-case "de" is expected to select the DE entry.
            parse("Action=SendFax", "FaxNumber=7654321", "RecipientName=Bob", "ISOCode=de");
            Assert.Equal(countryIndex("DE"), FaxData.instance().CountryIndex);
            Assert.Equal("7654321", FaxData.instance().FaxNumber);
            Assert.Equal("Bob", FaxData.instance().RecipientName);
            Assert.True(GlobalForms.SelectFilesToFaxFrm.Visible);

            // There is no ISOCode here, so the country has to come from the +44 prefix, which is
            // expected to be taken off the stored number.
            parse("Action=SendFax", "FaxNumber=+447654321", "RecipientName=Bob");
            Assert.Equal(countryIndex("GB"), FaxData.instance().CountryIndex);
            Assert.Equal("7654321", FaxData.instance().FaxNumber);
            program.OnUi(() => MainApplicationUI.HideAll());
            program.OnUi(() => GlobalForms.SelectFilesToFaxFrm.Hide());
        }

        [Fact]
        public void SendFaxWithAnUnknownCountryCodeKeepsTheNumberAndCountry()
        {
            // Known values are set first so the test can see that they survive a number whose
            // prefix matches no country.
            program.OnUi(() => { FaxData.instance().FaxNumber = "1111"; FaxData.instance().CountryIndex = countryIndex("GB"); });

            parse("Action=SendFax", "FaxNumber=+9997654321", "RecipientName=Bob");

            Assert.Equal("1111", FaxData.instance().FaxNumber);
            Assert.Equal(countryIndex("GB"), FaxData.instance().CountryIndex);
            program.OnUi(() => GlobalForms.SelectFilesToFaxFrm.Hide());
        }

        [Fact]
        public void SendFaxListsEachCountryOnce()
        {
            parse("Action=SendFax", "FaxNumber=7654321", "RecipientName=Bob", "ISOCode=GB");

            ComboBox countries = ProgramFixture.Get<ComboBox>(GlobalForms.FaxInfoFrm, "countryComboBox");
            // One combo entry for each supported country, with the selection shown as its name and
            // dialling code.
            Assert.Equal(FaxData.instance().SupportedCountries.Length, countries.Items.Count);
            Assert.Equal("United Kingdom (+44)", countries.SelectedItem);
            program.OnUi(() => GlobalForms.SelectFilesToFaxFrm.Hide());
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Welveno.Dialogs;
using Welveno.Dialogs.SendFax;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class SendFaxTests
    {
        private ProgramFixture program;

        public SendFaxTests(ProgramFixture program)
        {
            this.program = program;
        }

        public static string NewFile(string name, string content)
        {
            // Each file gets its own folder, so tests can reuse a name such as letter.txt without
            // clashing.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        private void fillFaxInfo(FaxInfoForm form, string name, string email, string number, string subject)
        {
            // All four fields are set in one UI-thread call, and the test reads Next only after
            // that call returns.
            program.OnUi(() =>
            {
                ProgramFixture.Get<TextBox>(form, "nameBox").Text = name;
                ProgramFixture.Get<TextBox>(form, "emailBox").Text = email;
                ProgramFixture.Get<TextBox>(form, "numberBox").Text = number;
                ProgramFixture.Get<TextBox>(form, "subjectBox").Text = subject;
            });
        }

        /// <summary>
        /// Goes through the wizard from the main window's Send Fax icon to the send step.
        /// </summary>
        private SendFaxForm openSendStep(string file)
        {
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon"));
            SelectFilesToFaxPage select = ProgramFixture.WaitForVisible<SelectFilesToFaxPage>();
            // Cast to object so the array is passed as the single argument of addToFileList.
            program.OnUi(() => ProgramFixture.Call(select, "addToFileList", (object) new[] {file}));
            Button next = ProgramFixture.Get<Button>(select, "nextButton");
            Assert.True(next.Enabled);
            // Posted so the test thread does not wait for whatever the click opens; WaitForVisible
            // then finds the next step.
            program.Post(next.PerformClick);

            FaxInfoForm info = ProgramFixture.WaitForVisible<FaxInfoForm>();
            fillFaxInfo(info, "Bob Receiver", "bob@example.com", "7654321", "Letter");
            // The combo holds display strings, so the country is chosen by its text.
            program.OnUi(() => ProgramFixture.Get<ComboBox>(info, "countryComboBox").SelectedItem = "United Kingdom (+44)");
            Assert.True(ProgramFixture.Get<Button>(info, "nextButton").Enabled);
            program.Post(ProgramFixture.Get<Button>(info, "nextButton").PerformClick);
            return ProgramFixture.WaitForVisible<SendFaxForm>();
        }

        [Fact]
        public void FaxGoesFromTheSendFaxIconToTheQueuedSummary()
        {
            // A GUID in the content lets the test tell this fax's uploaded file apart from any
            // other.
            string content = "Dear Bob, " + Guid.NewGuid();
            SendFaxForm send = openSendStep(NewFile("letter.txt", content));

            program.Post(ProgramFixture.Get<Button>(send, "sendButton").PerformClick);
            Label summary = ProgramFixture.Get<Label>(send, "summaryBox");
            ProgramFixture.WaitFor(() => summary.Text.Length > 0);

            Assert.StartsWith("Congratulations - your fax has been queued for delivery", summary.Text);
            Assert.Contains("Fax Number - +44 7654321", summary.Text);
            // The uploader reports the names it used on the remote side; the uploaded copy is read
            // back from the upload home and must match the local content.
            string[] uploaded = ProgramFixture.Get<FileUploader>(send, "fileUploader").getRemoteFileNames();
            Assert.Equal(content, File.ReadAllText(Path.Combine(ProgramFixture.UploadHome, uploaded[0])));
            Assert.Equal(1, FaxData.instance().CalculatedCost.PagesUploaded);
            // Once the fax is queued, a second press of the send button is expected to close the
            // step.
            program.Post(ProgramFixture.Get<Button>(send, "sendButton").PerformClick);
            ProgramFixture.WaitFor(() => !send.Visible);
        }

        [Fact]
        public void PreviewThatCannotOpenIsReportedAndWelvenoGoesOn()
        {
            SendFaxForm send = openSendStep(NewFile("letter.txt", "Preview me"));
            program.OnUi(() => ProgramFixture.Get<CheckBox>(send, "previewCheckBox").Checked = true);

            // The preview opens a web page, which Mono cannot do here.
            program.Post(ProgramFixture.Get<Button>(send, "sendButton").PerformClick);

            Assert.Equal("Fax Preparation Error", ProgramFixture.AnswerMessageBox()[0]);
            // After the failed preview the fax is expected to be back at READY_TO_SEND. The main
            // window, checked on the UI thread, still has its handle, which shows the program
            // carried on.
            Assert.Equal(FaxProgressEnum.READY_TO_SEND, FaxData.instance().CurrentProgress);
            Assert.True(program.OnUi(() => program.Main.IsHandleCreated));
            program.OnUi(send.Hide);
        }

        [Fact]
        public void UploadThatFailsIsReportedOnTheSendStep()
        {
            string file = NewFile("letter.txt", "Moved away before sending");
            SendFaxForm send = openSendStep(file);
            // The file is removed after it was listed, so only the upload on the send step can
            // fail.
            File.Delete(file);

            program.Post(ProgramFixture.Get<Button>(send, "sendButton").PerformClick);

            Assert.Equal("File Upload Error", ProgramFixture.AnswerMessageBox()[0]);
            Label summary = ProgramFixture.Get<Label>(send, "summaryBox");
            ProgramFixture.WaitFor(() => summary.Text.Length > 0);
            Assert.StartsWith("Sorry, there was an error sending your fax.", summary.Text);
            program.OnUi(send.Hide);
        }

        [Fact]
        public void UnsupportedFileIsRefused()
        {
            string file = NewFile("drawing.xyz", "not a document");
            // The shared select page is used without being shown; the call is posted because the
            // refusal arrives as a modal message box.
            SelectFilesToFaxPage select = GlobalForms.SelectFilesToFaxFrm;

            program.Post(() => ProgramFixture.Call(select, "addToFileList", (object) new[] {file}));

            Assert.Equal("Files with extension .xyz are not supported", ProgramFixture.AnswerMessageBox()[1]);
            Assert.Empty(ProgramFixture.Get<ListView>(select, "fileList").Items);
        }

        [Fact]
        public void CountriesAndFileTypesThatFailedToDownloadMatchNothing()
        {
            FieldInfo shared = typeof(FaxData).GetField("theInstance", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = shared.GetValue(null);
            try
            {
                ProgramFixture.WithServiceUnreachable(() =>
                {
                    // Clearing the private singleton makes instance() build a new FaxData while
                    // the proxy points at a closed port, so every download it waits for fails. The
                    // finally block puts the saved instance back so the other tests keep the
                    // downloaded data.
                    shared.SetValue(null, null);
                    FaxData.instance().waitForEverythingToDownload();
                });

                Assert.Null(FaxData.instance().SelectSupportedCountryFromFaxNumber("+447654321"));
                Assert.Null(FaxData.instance().SelectSupportedCountryFromISOCode("GB"));
                Assert.Null(FaxData.instance().getCountryFromId(3));
                Assert.False(FaxData.instance().isExtensionSupported("pdf"));
            }
            finally
            {
                shared.SetValue(null, saved);
            }
        }

        [Fact]
        public void NextNeedsRecipientValidEmailNumberAndSubject()
        {
            // The form checks its inputs while it is shown.
            FaxInfoForm info = GlobalForms.FaxInfoFrm;
            Button next = ProgramFixture.Get<Button>(info, "nextButton");
            program.OnUi(info.Show);

            // An empty e-mail keeps Next enabled. Each following fill makes one field invalid, and
            // Next is expected to be disabled for each: an address with no dot after the at-sign,
            // a short number, a number with a dash, a blank name and an empty subject.
            fillFaxInfo(info, "Bob", "", "7654321", "Letter");
            Assert.True(next.Enabled);
            fillFaxInfo(info, "Bob", "bob@example", "7654321", "Letter");
            Assert.False(next.Enabled);
            fillFaxInfo(info, "Bob", "bob@example.com", "123", "Letter");
            Assert.False(next.Enabled);
            fillFaxInfo(info, "Bob", "bob@example.com", "76-54321", "Letter");
            Assert.False(next.Enabled);
            fillFaxInfo(info, " ", "bob@example.com", "7654321", "Letter");
            Assert.False(next.Enabled);
            fillFaxInfo(info, "Bob", "bob@example.com", "7654321", "");
            Assert.False(next.Enabled);
            // A long e-mail without an at-sign is refused at once.
            program.Post(() => fillFaxInfo(info, "Bob", new string('b', 40), "7654321", "Letter"));
            // The previous fill left the subject empty, and the subject is set last, so seeing
            // "Letter" shows the posted fill has finished; the wait is cut to 10 seconds.
            ProgramFixture.WaitFor(() => ProgramFixture.Get<TextBox>(info, "subjectBox").Text == "Letter", 10);
            Assert.False(next.Enabled);
            // With no country selected, otherwise valid fields are expected to keep Next disabled.
            program.OnUi(() => ProgramFixture.Get<ComboBox>(info, "countryComboBox").SelectedIndex = -1);
            fillFaxInfo(info, "Bob", "bob@example.com", "7654321", "Letter");
            Assert.False(next.Enabled);
            program.OnUi(info.Hide);
        }
    }
}

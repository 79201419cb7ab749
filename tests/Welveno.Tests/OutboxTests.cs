using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Datatypes;
using Welveno.Dialogs;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class OutboxTests
    {
        private ProgramFixture program;

        public OutboxTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// A fax to the United Kingdom sent with the saved account through the program's service
        /// client, as SendFaxForm sends it; gives back its job id.
        /// </summary>
        private static int sendFax(string subject)
        {
            // A fresh name for each fax, written straight into the upload home, so faxes from
            // different tests never share a file.
            string name = Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(ProgramFixture.UploadHome, name), subject);
            XmlRpcStruct prepared = EvbeBexClient.Instance.prepareFax(new[] {name});
            UserPreferences prefs = UserPreferences.instance();
            XmlRpcStruct request = new XmlRpcStruct();
            request.Add("Username", prefs.Username);
            request.Add("Password", prefs.Password);
            request.Add("PreviewFile", prepared["PreparedFile"]);
            request.Add("CountryId", 3);
            request.Add("FaxNumber", "7654321");
            request.Add("ReceiverName", "Bob Receiver");
            request.Add("Subject", subject);
            request.Add("SenderEmail", prefs.EmailAddress);
            request.Add("ReceiverEmail", "");
            request.Add("CoverPageComments", "");
            request.Add("DisableAutoCoverPage", false);
            // The service answers with an untyped struct, so the job id is converted from whatever
            // numeric object it holds.
            return Convert.ToInt32(EvbeBexClient.Instance.sendFaxUsingFaxItCredit(request)["EvbeBexJobId"]);
        }

        private ViewMyFaxesForm openOutbox()
        {
            // Hiding first matters: a form still visible from an earlier test would satisfy
            // WaitForVisible before the click had any effect.
            program.OnUi(() => GlobalForms.ViewMyFaxesFrm.Hide());
            program.Click(ProgramFixture.Get<PictureBox>(program.Main, "myFaxesIcon"));
            ViewMyFaxesForm outbox = ProgramFixture.WaitForVisible<ViewMyFaxesForm>();
            // The list fills as the form shows, before the UI thread takes the next call.
            program.OnUi(() => { });
            return outbox;
        }

        private static ListView list(ViewMyFaxesForm outbox)
        {
            return ProgramFixture.Get<ListView>(outbox, "faxList");
        }

        private static ListViewItem row(ViewMyFaxesForm outbox, int jobId)
        {
            // Gives null when no row's first column holds the id, which the WaitFor conditions
            // below check before reading a row.
            foreach (ListViewItem item in list(outbox).Items)
                if (item.Text == jobId.ToString())
                    return item;
            return null;
        }

        private void select(ViewMyFaxesForm outbox, int jobId)
        {
            program.OnUi(() => row(outbox, jobId).Selected = true);
        }

        private void click(ViewMyFaxesForm outbox, string button)
        {
            // Posted rather than invoked: these clicks open modal message boxes, and Invoke would
            // block the test thread until the box closed, leaving nothing to answer it.
            program.Post(ProgramFixture.Get<Button>(outbox, button).PerformClick);
        }

        [Fact]
        public void OutboxListsSentFaxesAndSortsByColumn()
        {
            int first = sendFax("First letter");
            int second = sendFax("Second letter");

            ViewMyFaxesForm outbox = openOutbox();
            // In order, the row's columns are job id, today's date, the number with its +44
            // prefix, the receiver and the subject.
            Assert.Equal(new[] {second.ToString(), DateTime.Now.ToString("yyyy-MM-dd"), "+44 7654321", "Bob Receiver", "Second letter"},
                columns(row(outbox, second)));

            // Call finds the protected ListView.OnColumnClick by the argument's type. The first
            // click on column 0 is expected to sort by job id ascending, so the earlier fax comes
            // first; the second click reverses the order.
            program.OnUi(() => ProgramFixture.Call(list(outbox), "OnColumnClick", new ColumnClickEventArgs(0)));
            Assert.True(index(outbox, first) < index(outbox, second));
            program.OnUi(() => ProgramFixture.Call(list(outbox), "OnColumnClick", new ColumnClickEventArgs(0)));
            Assert.True(index(outbox, first) > index(outbox, second));
            program.OnUi(outbox.Hide);
        }

        private static string[] columns(ListViewItem item)
        {
            List<string> texts = new List<string>();
            // SubItems includes the item's own text as its first entry, so the array starts with
            // the job id.
            foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                texts.Add(sub.Text);
            return texts.ToArray();
        }

        private static int index(ViewMyFaxesForm outbox, int jobId)
        {
            return row(outbox, jobId).Index;
        }

        [Fact]
        public void RequeueToANewNumberReachesTheService()
        {
            int job = sendFax("Requeued letter");
            ViewMyFaxesForm outbox = openOutbox();
            select(outbox, job);
            program.OnUi(() => ProgramFixture.Get<TextBox>(outbox, "newFaxNumberBox").Text = "1239876");

            click(outbox, "requeueButton");

            Assert.Equal("Your fax has been queued for delivery again.", ProgramFixture.AnswerMessageBox()[1]);
            // The list is refilled after the requeue, so the row may be missing for a moment;
            // column 2 holds the number, which is expected to keep the +44 prefix.
            ProgramFixture.WaitFor(() => row(outbox, job) != null && row(outbox, job).SubItems[2].Text == "+44 1239876");
            program.OnUi(outbox.Hide);
        }

        [Fact]
        public void RefundIsGivenOnceAndThenRefused()
        {
            UserPreferences prefs = UserPreferences.instance();
            int refunded = sendFax("Refunded letter");
            int other = sendFax("Letter refunded elsewhere");
            ViewMyFaxesForm outbox = openOutbox();

            select(outbox, refunded);
            click(outbox, "refundButton");
            Assert.Equal("Your fax has been refunded.", ProgramFixture.AnswerMessageBox()[1]);
            // CanRefund lives on the MyFaxInfo in the row's Tag; once it turns false, the row is
            // selected again so the button state reflects the refunded fax.
            ProgramFixture.WaitFor(() => row(outbox, refunded) != null && !((MyFaxInfo) row(outbox, refunded).Tag).CanRefund);
            select(outbox, refunded);
            Assert.False(ProgramFixture.Get<Button>(outbox, "refundButton").Enabled);

            // Refunded by another session while this list still offers it.
            Assert.Equal(1, Convert.ToInt32(EvbeBexClient.Instance.refundFax(other, prefs.Username, prefs.Password, prefs.EmailAddress)["Status"]));
            // The list still offers this fax, so the refusal has to come from the service's
            // answer, shown as a message box.
            select(outbox, other);
            click(outbox, "refundButton");
            string[] shown = ProgramFixture.AnswerMessageBox();
            Assert.Equal("Refund Fax", shown[0]);
            Assert.Equal("This fax has already been refunded", shown[1]);
            program.OnUi(outbox.Hide);
        }
    }
}

/*
 * Turns uploaded files into a priced fax on a worker thread. It calls prepareFax with the remote
 * file names, then calculateFaxCost for the chosen country and fax number, and stores both results
 * on the shared FaxData instance. Progress updates go through the updateProgress delegate,
 * marshalled onto this control's thread. The outcome goes to the parent SendFaxForm's
 * fileConverted delegate as a success flag and a message. The parent must be a SendFaxForm.
 */
using System;
using System.Windows.Forms;

using Welveno.Datatypes;
using Welveno.Enums;
using Welveno.Preferences;
using Welveno.XMLRPC;

namespace Welveno.Dialogs.SendFax
{
    /// <summary>
    /// Has the service prepare the uploaded files as one fax and price it, then reports back
    /// through the parent SendFaxForm's fileConverted delegate.
    /// </summary>
    public class FileConvertor : UserControl
    {
        private ProgressBar progressBar;
        private Label titleLabel;

        private string[] remoteFiles;

        /// <summary>
        /// Control.Invoke needs a delegate instance, so the constructor points this at
        /// updateProgressComponents. The values passed, 0, 50 and 100, fit the bar's default 0 to
        /// 100 range.
        /// </summary>
        public UpdateProgress updateProgress;

        private System.ComponentModel.Container components;

		public FileConvertor(Control parent)
		{
			InitializeComponent();

			Parent = parent;
			updateProgress = updateProgressComponents;
		}

		private void updateProgressComponents(String message, int progress)
		{
			titleLabel.Text = message;
			progressBar.Value = progress;
			// Refresh repaints both controls at once rather than at the next paint message.
			titleLabel.Refresh();
			progressBar.Refresh();
		}

        public void convertFiles(Control parent, string[] remoteFileNames)
        {
			Parent = parent;
			remoteFiles = remoteFileNames;

			System.Threading.Thread converting = new System.Threading.Thread(performConversion);
			converting.Name = "File Convert Thread";
			// The thread is started and never joined, so convertFiles returns immediately and the
			// result arrives later through fileConverted.
			converting.Start();
		}

        private void performConversion()
        {
			try
			{
				FaxData data = FaxData.instance();
				UserPreferences prefs = UserPreferences.instance();
				// If the parent is anything other than a SendFaxForm, this cast throws, and the
				// catch below handles it.
				SendFaxForm form = (SendFaxForm) Parent;

				this.Invoke(this.updateProgress, new object[] {"Preparing your fax...", 0});
				data.PreparedFaxInfo = new PreparedFaxInfo(EvbeBexClient.Instance.prepareFax(remoteFiles));
				// A failed prepare stops here, before pricing; the form receives false and the
				// service's error text.
				if (!data.PreparedFaxInfo.Status)
				{
					form.Invoke(form.fileConverted, new object[] {false, data.PreparedFaxInfo.Error});
					return;
				}

				this.Invoke(this.updateProgress, new object[] {"Calculating the cost of your fax...", 50});
				// CountryIndex selects an entry of SupportedCountries, and that country's id, not
				// the index, is sent to the service.
				int countryId = data.SupportedCountries[data.CountryIndex].CountryId;
				data.CalculatedCost = CalculatedFaxCost.toCalculatedFaxCost(EvbeBexClient.Instance.calculateFaxCost(
					prefs.Username, prefs.Password, countryId, data.FaxNumber, data.PreparedFaxInfo.PreparedFile));
				if (data.CalculatedCost.Status != XmlRpcStatusEnum.SUCCESSFUL)
				{
					form.Invoke(form.fileConverted, new object[] {false, data.CalculatedCost.Error});
					return;
				}

				this.Invoke(this.updateProgress, new object[] {"Fax prepared", 100});
				// For example, 3 pages costing 12.5 give "3 page(s) prepared, cost $12.50". The
				// format groups larger amounts, so 1234.5 gives $1,234.50.
				form.Invoke(form.fileConverted, new object[] {true, data.CalculatedCost.PagesUploaded + " page(s) prepared, cost "
					+ data.CalculatedCost.EstimatedCost.ToString("$#,###,##0.00")});
			}
			catch (Exception e)
			{
				// On any exception the error is logged, a message is shown and the bar is reset to
				// 0; fileConverted is not called on this path.
				SubmitError.LogError(e);
				MessageBox.Show(this, "An error occurred while preparing your fax. Please try again later.", "Fax Preparation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Invoke(this.updateProgress, new object[] {"Fax preparation failed", 0});
			}
        }

		private void InitializeComponent()
		{
			progressBar = new ProgressBar();
			titleLabel = new Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			progressBar.Location = new System.Drawing.Point(8, 28);
			progressBar.Name = "progressBar";
			progressBar.Size = new System.Drawing.Size(328, 24);
			progressBar.Step = 1;
			progressBar.TabIndex = 0;
			// 
			// titleLabel
			// 
			titleLabel.Location = new System.Drawing.Point(8, 8);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new System.Drawing.Size(328, 16);
			titleLabel.TabIndex = 1;
			// 
			// FileConvertor
			// 
			this.Controls.Add(titleLabel);
			this.Controls.Add(progressBar);
			this.Name = "FileConvertor";
			this.Size = new System.Drawing.Size(344, 56);
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
    }
}

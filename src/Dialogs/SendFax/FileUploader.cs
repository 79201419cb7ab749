/*
 * Uploads the files listed in FaxData over SCP to the host in the user preferences, and shows
 * progress in a label and a bar. uploadFiles starts a background thread that gives each file a
 * random name, connects and sends the first file. Each transfer-end event then sends the next
 * file, so the files go one at a time. UI updates return to the control's thread through Invoke.
 * The result, a flag and a message, goes to the parent SendFaxForm's fileUploaded delegate, so
 * Parent must be a SendFaxForm.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Tamir.SharpSsh;

using Welveno.Preferences;

namespace Welveno.Dialogs.SendFax
{
    public partial class FileUploader : UserControl
    {
        private ProgressBar progressBar;
        private Label titleLabel;

        /// <summary>
        /// Parallel arrays where remoteFiles[i] is the upload name for localFiles[i]; both are
        /// rebuilt at the start of each upload.
        /// </summary>
        private string[] localFiles;
        private string[] remoteFiles;

        private SshTransferProtocolBase scpClient;
        private String host;

        public UpdateProgress updateProgress;

        /// <summary>
        /// Counts finished transfers, which is also the index of the next file to send; it is reset
        /// to zero before each upload.
        /// </summary>
        private int uploadedCount;

        private System.ComponentModel.Container components;

		public FileUploader(Control parent)
		{
			InitializeComponent();
			
			Parent = parent;
			updateProgress = updateProgressComponents;
			setupHostName();
			// setupSCPClient reads host, so setupHostName must run first.
			setupSCPClient();
		}

		public void cancelUpload()
        {
			if (scpClient != null && scpClient.Connected)
            {
				scpClient.Close();
			}
		}
		
		private void updateProgressComponents(String message, int progress)
		{
			titleLabel.Text = message;
			// The bar keeps its default range of 0 to 100, and a value outside it throws.
			progressBar.Value = progress;
			titleLabel.Refresh();
			progressBar.Refresh();
		}

        public String[] getRemoteFileNames()
        {
            return (remoteFiles);
        }

        public void uploadFiles(Control parent)
        {
			Parent = parent;

			// The upload runs off the UI thread, which is why every control update below goes
			// through Invoke.
			System.Threading.Thread uploading = new System.Threading.Thread(performUpload);
			uploading.Name = "File Upload Thread";
			uploading.Start();
		}

        private void performUpload()
        {
			generateRemoteFileNames();
			String errorMessage = "An error occurred while uploading your file(s). Please check your firewall settings to ensure outgoing SSH connections to our server are permitted.";

			try
			{
				scpClient.Connect();
				if (scpClient.Connected)
				{
					// Only the first file is sent here; the others are chained from
					// sshCp_OnTransferEnd.
					scpClient.Put(localFiles[0], remoteFiles[0]);
				}
				else
				{
					((SendFaxForm) Parent).Invoke(((SendFaxForm) Parent).fileUploaded, new object[] {false, errorMessage});
					this.Invoke(this.updateProgress, new object[] {"File upload failed", 0});
				}
			}
			catch (Exception e)
			{
				SubmitError.LogError(e);
				this.Invoke((MethodInvoker) delegate { MessageBox.Show(this, errorMessage, "File Upload Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
				this.Invoke(this.updateProgress, new object[] {"File upload failed", 0});
				((SendFaxForm) Parent).Invoke(((SendFaxForm) Parent).fileUploaded, new object[] {false, errorMessage});
			}				
        }

		/// <summary>
		/// Takes the files from FaxData and gives each a unique name in the upload account's home;
		/// the extension stays so the service can tell the file type.
		/// </summary>
		private void generateRemoteFileNames()
		{
			localFiles = FaxData.instance().FileList;
			remoteFiles = new string[localFiles.Length];
			for (int i = 0; i < localFiles.Length; i++)
			{
				// A file named report.pdf becomes 32 hex digits followed by .pdf.
				remoteFiles[i] = Guid.NewGuid().ToString("N") + Path.GetExtension(localFiles[i]);
			}
			uploadedCount = 0;
		}

		private void setupSCPClient()
		{
			scpClient = new Scp(host, UserPreferences.instance().ClientName); 
            scpClient.Password = UserPreferences.instance().ClientPassword;
            scpClient.OnTransferProgress += new FileTransferEvent(sshCp_OnTransferProgress);
            scpClient.OnTransferEnd += new FileTransferEvent(sshCp_OnTransferEnd);
		}
		
		private void setupHostName()
		{
			UserPreferences preferences = UserPreferences.instance();
			host = preferences.HostName;
			// Scp needs a bare host name, so every http or https scheme prefix is removed; any
			// path after the host stays.
			host = host.Replace("https://", "");
			host = host.Replace("http://", "");
		}

        private void sshCp_OnTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            // Keeps the text after the last directory separator; a path with no separator is used
            // whole.
            String fileName = src.Split(Path.DirectorySeparatorChar)[src.Split(Path.DirectorySeparatorChar).Length - 1]; //some work to get just the file name out of the path
			// Float division keeps the fraction before scaling; 512 of 2048 bytes gives 25. An empty
			// file counts as done.
			int progress = totalBytes == 0 ? 100 : (int) (100f * ((float) transferredBytes /  totalBytes));
			this.Invoke(updateProgress, new object[] {"Uploading " + fileName + "...", progress});
		}

		private void sshCp_OnTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
		{
			uploadedCount ++; 
			// With 3 files, the first end raises the count to 1 and sends localFiles[1]; the third
			// end raises it to 3 and reports success.
			if (uploadedCount < remoteFiles.Length)
			{ //more files to upload
				scpClient.Put(localFiles[uploadedCount], remoteFiles[uploadedCount]);
			}
			else
			{ //all files have now been uploaded
				((SendFaxForm) Parent).Invoke(((SendFaxForm)Parent).fileUploaded,
				    new object[] {true, remoteFiles.Length + " files uploaded"});
                this.Invoke(this.updateProgress, new object[] {"Files uploaded !!", 100});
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
			// FileUploader
			// 
			this.Controls.Add(titleLabel);
			this.Controls.Add(progressBar);
			this.Name = "FileUploader";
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

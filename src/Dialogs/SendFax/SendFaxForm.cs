/*
 * Runs the last step of a fax wizard: uploading the files, converting them, optionally previewing,
 * and then sending the fax over XML-RPC. The send button starts uploadfiles, which picks a stage
 * from the shared FaxData progress value; each completion handler moves that value forward and
 * starts the next stage. On failure it moves back to READY_TO_UPLOAD, or to READY_TO_SEND if
 * delivery failed. Every outcome ends in SendFaxForm_faxDeliveredHandler, which is called through
 * Invoke so that it runs on the form's thread and replaces the progress controls with a summary.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Welveno.Enums;
using CookComputing.XmlRpc;
using System.Diagnostics;

namespace Welveno.Dialogs.SendFax
{
	public class SendFaxForm : System.Windows.Forms.Form
	{
		#region " Local variables"
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
	
		/// <summary>
		/// The uploader and convertor are created once and placed at the same point. Each is added
		/// to Controls only while its stage runs.
		/// </summary>
		private FileUploader fileUploader;
		private FileConvertor fileConvertor;
		#endregion

		#region "Delegates"
		/// <summary>
		/// Public delegate fields bound to the completion handlers. The form passes itself to the
		/// uploader and convertor.
		/// </summary>
		public FaxDelivered faxDelivered;
		public FileUploaded fileUploaded;
		public FileConverted fileConverted;
		private System.Windows.Forms.Label titleLabel;
		#endregion
		
		#region " Windows Controls"
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.PictureBox uploadImage;
		private Label summaryBox;
		private CheckBox previewCheckBox;
		#endregion
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		public SendFaxForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			fileUploader= new FileUploader(this);
			fileUploader.Location = new System.Drawing.Point(45,128);
			fileConvertor = new FileConvertor(this);
			fileConvertor.Location = new System.Drawing.Point(45,128);
			faxDelivered = new FaxDelivered(SendFaxForm_faxDeliveredHandler);
			fileUploaded = new FileUploaded(fileUploader_FileUploadComplete);
			fileConverted = new FileConverted(fileConvertor_FileConvertionComplete);
		}
		private void fileUploader_FileUploadComplete(bool success,string message)
		{
			// The uploader is removed on both outcomes, so the form's progress area is freed
			// before the next control or the summary is shown.
			this.Controls.Remove(fileUploader);
			if(success)
			{
				FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_CONVERT;
				this.Controls.Add(fileConvertor);
				this.fileConvertor.BringToFront();
				this.ResumeLayout(false);
				// Conversion works on the remote names from the upload that just finished.
				fileConvertor.convertFiles(this,fileUploader.getRemoteFileNames());
			}
			else
			{
				FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;
				Exception e = new Exception(message);
				this.Invoke(faxDelivered,new Object[]{false,e});
			}
		}
		private void fileConvertor_FileConvertionComplete(bool success,string message)
		{
			this.Controls.Remove(fileConvertor);
			if(success)
			{
				FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_SEND;
				// Preview mode is read from the button text that previewCheckBox_CheckedChanged
				// sets. For example, with the box checked the text is "Preview Fax", so the
				// prepared file is opened and the text becomes "Send Fax". The next click finds
				// READY_TO_SEND in uploadfiles and calls deliverFax.
				if(sendButton.Text.Equals("Preview Fax"))
				{
					Process.Start(FaxData.instance().PreparedFaxInfo.HTTPPreparedFile);
					sendButton.Text = "Send Fax";
					this.enableButtons();
					// The checkbox is disabled here so the button text cannot switch back to
					// "Preview Fax" after a preview.
					this.previewCheckBox.Enabled = false;
				}
				else
				{
					//send Fax
					deliverFax();
				}
			}
			else
			{
				FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;
				Exception e = new Exception(message);
				this.Invoke(faxDelivered,new Object[]{false,e});
			}
		}

		/// <summary>
		/// Resumes from the shared progress stage: READY_TO_UPLOAD uploads first, READY_TO_CONVERT reconverts
		/// the files already uploaded, and any other stage skips straight to preview or delivery.
		/// </summary>
		private void uploadfiles()
		{
			if(FaxData.instance().CurrentProgress == FaxProgressEnum.READY_TO_UPLOAD)
			{
				this.Controls.Add(fileUploader);
				this.fileUploader.BringToFront();
				this.ResumeLayout(false);
				fileUploader.uploadFiles(this);
			}
			else if(FaxData.instance().CurrentProgress == FaxProgressEnum.READY_TO_CONVERT)
			{
				// The uploader's earlier remote file names are reused, so a retry skips the
				// upload.
				fileConvertor.convertFiles(this,fileUploader.getRemoteFileNames());
			}
			else
			{
				if(sendButton.Text.Equals("Preview Fax"))
				{
					Process.Start(FaxData.instance().PreparedFaxInfo.HTTPPreparedFile);
					sendButton.Text = "Send Fax";
					this.enableButtons();
					this.previewCheckBox.Enabled = false;
				}
				else
				{
					deliverFax();
				}
			}
		}
		
		/// <summary>
		/// All three controls are disabled while a stage runs, so another click cannot start it
		/// twice.
		/// </summary>
		private void disableButtons()
		{
			this.sendButton.Enabled = false;
			this.backButton.Enabled = false;
			this.previewCheckBox.Enabled = false;
		}
		
		private void enableButtons()
		{
			this.sendButton.Enabled = true;
			this.backButton.Enabled = true;
			this.previewCheckBox.Enabled = true;
		}
		
		private void deliverFax()
		{
			try
			{
				FaxData data = FaxData.instance();
				XmlRpcStruct request = new XmlRpcStruct();
				request.Add("Username",UserPreferences.instance().Username);
				request.Add("Password",UserPreferences.instance().Password);
				request.Add("PreviewFile",data.PreparedFaxInfo.PreparedFile);
				// CountryIndex selects the entry in SupportedCountries. An index out of range
				// throws here, and the catch below reports it as a failed delivery.
				request.Add("CountryId",data.SupportedCountries[data.CountryIndex].CountryId);
				request.Add("FaxNumber",data.FaxNumber);
				request.Add("ReceiverName",data.RecipientName);
				request.Add("Subject",data.Subject);
				// UseAltEmailAddress decides which stored address is sent as the sender.
				request.Add("SenderEmail",UserPreferences.instance().UseAltEmailAddress? UserPreferences.instance().AltEmailAddress : UserPreferences.instance().EmailAddress);
				request.Add("ReceiverEmail",data.RecipientEmail);
				// The comment lines are joined with newlines, so {"Hi","Thanks"} becomes
				// "Hi\nThanks".
				request.Add("CoverPageComments",string.Join("\n",data.CoverLetterComments));
				request.Add("DisableAutoCoverPage",data.DisableCoverLetter);
				
				XmlRpcStruct response = EvbeBexClient.Instance.sendFaxUsingFaxItCredit(request);
				
				// Only a Status equal to FAILED counts as an error. Every other status is treated
				// as success.
				if(Convert.ToInt32(response["Status"]) == (int) XmlRpcStatusEnum.FAILED)
				{
					throw(new Exception("An error occurred while attempting to send fax - "+response["Error"]));
				}
				this.Invoke(faxDelivered,new Object[]{true,null});
			}
			catch(Exception e)
			{
				// The progress is kept at READY_TO_SEND, so a later call to uploadfiles goes
				// straight to delivery without uploading or converting again.
				FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_SEND;
				this.Invoke(faxDelivered,new Object[]{false,e});
			}
		
		}
		
		private void SendFaxForm_faxDeliveredHandler(bool success,Exception e)
		{
			this.previewCheckBox.Visible = false;
			if(success)
			{
				FaxData data = FaxData.instance();
				this.summaryBox.Text = 
					"Congratulations - your fax has been queued for delivery\n\n"+
					"Fax Details:\n"+
					"    Recipient Name - "+data.RecipientName+"\n"+
					"    Recipient Email - "+data.RecipientEmail+"\n"+
					"    Subject - "+data.Subject+"\n"+
					"    Fax Number - +"+data.SupportedCountries[data.CountryIndex].CountryCode+" "+data.FaxNumber+"\n";
					this.cancelButton.Enabled = false;
					this.backButton.Enabled = false;
					// After success the send button only closes the wizard. sendButton_Click
					// checks for this "Finish" text.
					this.sendButton.Text = "Finish";
					this.sendButton.Enabled = true;

			}
			else
			{
				// The error is logged before its message is shown to the user.
				SubmitError.LogError(e);
				this.summaryBox.Text = "Sorry, there was an error sending your fax.\n\nError Message: "+e.Message;
				this.cancelButton.Enabled = true;
				this.backButton.Enabled = true;
				this.sendButton.Text = "Send Fax";
				// After a failure, only Back or Cancel can continue from here.
				this.sendButton.Enabled = false;
	
			}
			this.Controls.Remove(fileUploader);
			this.Controls.Remove(fileConvertor);
			this.Controls.Add(this.summaryBox);
			this.ResumeLayout();
		}
		
		#region "Windows Designer Code"
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendFaxForm));
            this.titlePanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.uploadImage = new System.Windows.Forms.PictureBox();
            this.backButton = new System.Windows.Forms.Button();
            this.sendButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.previewCheckBox = new System.Windows.Forms.CheckBox();
            this.summaryBox = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uploadImage)).BeginInit();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(223)))), ((int)(((byte)(255)))));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.uploadImage);
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-24, -24);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(520, 88);
            this.titlePanel.TabIndex = 0;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(32, 32);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(368, 48);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "All the information required to send a fax has been gathered. Click the \'Send Fax" +
                "\' button to send your fax. You can go back and change information by clicking t" +
                "he back button.";
            // 
            // uploadImage
            // 
            this.uploadImage.Image = ((System.Drawing.Image)(resources.GetObject("uploadImage.Image")));
            this.uploadImage.Location = new System.Drawing.Point(392, 24);
            this.uploadImage.Name = "uploadImage";
            this.uploadImage.Size = new System.Drawing.Size(64, 56);
            this.uploadImage.TabIndex = 6;
            this.uploadImage.TabStop = false;
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(272, 224);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 23);
            this.backButton.TabIndex = 3;
            this.backButton.Text = "<< Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(352, 224);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 23);
            this.sendButton.TabIndex = 4;
            this.sendButton.Text = "Send Fax";
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(8, 224);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // previewCheckBox
            // 
            this.previewCheckBox.Location = new System.Drawing.Point(16, 80);
            this.previewCheckBox.Name = "previewCheckBox";
            this.previewCheckBox.Size = new System.Drawing.Size(232, 24);
            this.previewCheckBox.TabIndex = 7;
            this.previewCheckBox.Text = "I want to preview my fax before I send it";
            this.previewCheckBox.CheckedChanged += new System.EventHandler(this.previewCheckBox_CheckedChanged);
            // 
            // summaryBox
            // 
            this.summaryBox.Location = new System.Drawing.Point(16, 80);
            this.summaryBox.Name = "summaryBox";
            this.summaryBox.Size = new System.Drawing.Size(408, 128);
            this.summaryBox.TabIndex = 8;
            // 
            // SendFaxForm
            // 
            this.AcceptButton = this.sendButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(434, 255);
            this.Controls.Add(this.previewCheckBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.titlePanel);
            this.Controls.Add(this.summaryBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SendFaxForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Uploading and Sending Fax";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SendFaxForm_FormClosing);
            this.titlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uploadImage)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region "Event Handlers"
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Any running upload is stopped and pending messages are processed before the form is
			// disposed.
			this.fileUploader.cancelUpload();
			System.Windows.Forms.Application.DoEvents();
			this.Dispose();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			this.fileUploader.cancelUpload();
			System.Windows.Forms.Application.DoEvents();
			this.Dispose();
			// The fax info form is rebuilt and shown restored and active, so the user can edit the
			// details and start again.
			GlobalForms.RecreateFaxInfoForm();
			GlobalForms.FaxInfoFrm.Show();
			GlobalForms.FaxInfoFrm.WindowState = FormWindowState.Normal;
			GlobalForms.FaxInfoFrm.Activate();
		}
		#endregion 

		private void sendButton_Click(object sender, System.EventArgs e)
		{
			if(sendButton.Text.Trim().Equals("Finish"))
			{
				// Hide only hides the form; it does not raise FormClosing, so the FaxData reset
				// below does not run on this path.
				this.Hide();
			}
			else
			{
				this.disableButtons();
				this.uploadfiles();
			}
		}

		private void previewCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if(this.previewCheckBox.Checked)
			{
				this.sendButton.Text = "Preview Fax";
			}
			else
			{
				this.sendButton.Text = "Send Fax";
			}
		}

		private void SendFaxForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Clears the shared fax state so the next fax starts again at READY_TO_UPLOAD.
			FaxData.instance().reset();
		}

	}
}

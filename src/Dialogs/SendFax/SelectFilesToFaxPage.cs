/*
 * Lets the user build the list of files to fax, by browsing or by dropping files on the list, and
 * shows each file's name, size in KB and folder. The constructor starts a loader thread that
 * restores the earlier selection and the duplicates setting from the shared FaxData instance, and
 * enables Browse only once FaxData's downloads finish. Files reach the list only through
 * addToFileList, which checks the extension and write access and, unless duplicates are allowed,
 * skips a full path already listed. Back, Next and Cancel all save the list with updateFaxData and
 * hide the form, and a user close only hides it, so the same instance is shown again later.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Welveno.Dialogs.SendFax 
{
	public class SelectFilesToFaxPage : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox allowDuplicatesCheckBox;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button selectFilesButton;
		private System.Windows.Forms.ColumnHeader fileNameColumn;
		private System.Windows.Forms.ListView fileList;
		private System.Windows.Forms.ColumnHeader sizeColumnHeader;
		private System.Windows.Forms.ColumnHeader pathColumnHeader;
		private System.Windows.Forms.OpenFileDialog selectFileToFaxFileDialog;
		private System.Windows.Forms.LinkLabel supportFileTypesLinkLabel;
		private System.Windows.Forms.Label introLabel;
		private Panel titlePanel;
		private Button deleteFiles;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Runs load once for this form instance; it is started by the constructor.
		/// </summary>
		private Thread formLoaderThread = null;


		public SelectFilesToFaxPage()
		{
			InitializeComponent();
			CenterToParent();
			// InitializeComponent has to run first, because load reads and sets the controls it
			// creates.
			formLoaderThread = new Thread(new ThreadStart(load));
			formLoaderThread.Name = "Select files form loader thread";
			formLoaderThread.Start();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFilesToFaxPage));
			this.allowDuplicatesCheckBox = new System.Windows.Forms.CheckBox();
			this.supportFileTypesLinkLabel = new System.Windows.Forms.LinkLabel();
			this.nextButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.introLabel = new System.Windows.Forms.Label();
			this.selectFilesButton = new System.Windows.Forms.Button();
			this.fileList = new System.Windows.Forms.ListView();
			this.fileNameColumn = new System.Windows.Forms.ColumnHeader();
			this.sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.pathColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.selectFileToFaxFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.deleteFiles = new System.Windows.Forms.Button();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// allowDuplicatesCheckBox
			// 
			this.allowDuplicatesCheckBox.Location = new System.Drawing.Point(16, 66);
			this.allowDuplicatesCheckBox.Name = "allowDuplicatesCheckBox";
			this.allowDuplicatesCheckBox.Size = new System.Drawing.Size(160, 16);
			this.allowDuplicatesCheckBox.TabIndex = 1;
			this.allowDuplicatesCheckBox.Text = "Allow duplicate file entries";
			this.allowDuplicatesCheckBox.CheckedChanged += new System.EventHandler(this.allowDuplicatesCheckBox_CheckedChanged);
			// 
			// supportFileTypesLinkLabel
			// 
			this.supportFileTypesLinkLabel.Location = new System.Drawing.Point(320, 65);
			this.supportFileTypesLinkLabel.Name = "supportFileTypesLinkLabel";
			this.supportFileTypesLinkLabel.Size = new System.Drawing.Size(168, 16);
			this.supportFileTypesLinkLabel.TabIndex = 3;
			this.supportFileTypesLinkLabel.TabStop = true;
			this.supportFileTypesLinkLabel.Text = "What file types are supported?";
			this.supportFileTypesLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.supportFileTypesLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.supportFileTypesLinkLabel_LinkClicked);
			// 
			// nextButton
			// 
			this.nextButton.Enabled = false;
			this.nextButton.Location = new System.Drawing.Point(416, 336);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(75, 23);
			this.nextButton.TabIndex = 7;
			this.nextButton.Text = "Next >>";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// backButton
			// 
			this.backButton.Enabled = false;
			this.backButton.Location = new System.Drawing.Point(336, 336);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(75, 23);
			this.backButton.TabIndex = 6;
			this.backButton.Text = "<< Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(16, 336);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(24, 26);
			this.introLabel.Name = "introLabel";
			this.introLabel.Size = new System.Drawing.Size(480, 32);
			this.introLabel.TabIndex = 6;
			this.introLabel.Text = "Select the files that you would like to fax by clicking the \'Select Files\' butto" +
				"n or by dragging and dropping the files onto the box below. To remove files, sele" +
				"ct the files and press the delete key.";
			// 
			// selectFilesButton
			// 
			this.selectFilesButton.Enabled = false;
			this.selectFilesButton.Location = new System.Drawing.Point(400, 292);
			this.selectFilesButton.Name = "selectFilesButton";
			this.selectFilesButton.Size = new System.Drawing.Size(88, 23);
			this.selectFilesButton.TabIndex = 4;
			this.selectFilesButton.Text = "Browse ...";
			this.selectFilesButton.Click += new System.EventHandler(this.selectFilesButton_Click);
			// 
			// fileList
			// 
			this.fileList.AllowDrop = true;
			this.fileList.AutoArrange = false;
			this.fileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.fileNameColumn,
																					   this.sizeColumnHeader,
																					   this.pathColumnHeader});
			this.fileList.FullRowSelect = true;
			this.fileList.Location = new System.Drawing.Point(16, 88);
			this.fileList.Name = "fileList";
			this.fileList.Size = new System.Drawing.Size(472, 200);
			this.fileList.TabIndex = 2;
			this.fileList.UseCompatibleStateImageBehavior = false;
			this.fileList.View = System.Windows.Forms.View.Details;
			this.fileList.DragDrop += new System.Windows.Forms.DragEventHandler(fileList_DragDrop);
			this.fileList.KeyUp += new System.Windows.Forms.KeyEventHandler(fileList_KeyUp);
			this.fileList.DragOver += new System.Windows.Forms.DragEventHandler(fileList_DragOver);
			// 
			// fileNameColumn
			// 
			this.fileNameColumn.Text = "File Name";
			this.fileNameColumn.Width = 160;
			// 
			// sizeColumnHeader
			// 
			this.sizeColumnHeader.Text = "Size";
			this.sizeColumnHeader.Width = 59;
			// 
			// pathColumnHeader
			// 
			this.pathColumnHeader.Text = "Path";
			this.pathColumnHeader.Width = 248;
			// 
			// selectFileToFaxFileDialog
			// 
			this.selectFileToFaxFileDialog.Multiselect = true;
			this.selectFileToFaxFileDialog.Title = "Select Files to Fax";
			this.selectFileToFaxFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.selectFileToFaxFileDialog_FileOk);
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.Add(this.introLabel);
			this.titlePanel.Location = new System.Drawing.Point(-8, -16);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(560, 64);
			this.titlePanel.TabIndex = 8;
			// 
			// deleteFiles
			// 
			this.deleteFiles.Location = new System.Drawing.Point(16, 291);
			this.deleteFiles.Name = "deleteFiles";
			this.deleteFiles.Size = new System.Drawing.Size(144, 24);
			this.deleteFiles.TabIndex = 9;
			this.deleteFiles.Text = "Remove Selected Files";
			this.deleteFiles.Click += new System.EventHandler(this.removeFiles_Click);
			// 
			// SelectFilesToFaxPage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 368);
			this.Controls.Add(this.deleteFiles);
			this.Controls.Add(this.titlePanel);
			this.Controls.Add(this.fileList);
			this.Controls.Add(this.selectFilesButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.supportFileTypesLinkLabel);
			this.Controls.Add(this.allowDuplicatesCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SelectFilesToFaxPage";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Files To Fax";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectFilesToFaxPage_FormClosing);
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void updateFaxData() 
		{
			// The files restored by load are added on this thread, through an Invoke that load
			// queues as soon as the form is made, so they are in the list before a click on it is
			// handled. Waiting here for load, which then waits on this thread, would hang the form.
			ArrayList fileNames = new ArrayList();

			foreach(ListViewItem item in fileList.Items) 
			{
				// Rebuilds the full path from the Path column (index 2) and the File Name column
				// (index 0), the order addToFileList fills them in; folder C:\docs with name a.pdf
				// gives C:\docs\a.pdf.
				String fqfileName = item.SubItems[2].Text + Path.DirectorySeparatorChar + item.SubItems[0].Text;
				fileNames.Add(fqfileName);
			}
			
			String[] tempFQFileNames = new String[fileNames.Count];
			fileNames.CopyTo(tempFQFileNames);
			FaxData.instance().FileList = tempFQFileNames;
			FaxData.instance().AllowDuplicates = allowDuplicatesCheckBox.Checked;
			// Saving always marks the fax as ready to upload, whichever button led here.
			FaxData.instance().CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;
		}

		private void load() 
		{
			FaxData faxData = FaxData.instance();
			// Runs on the loader thread, so the controls are touched through Invoke on the form's
			// own thread; only the wait for the downloads stays here.
			this.Invoke((MethodInvoker) delegate { allowDuplicatesCheckBox.Checked = faxData.AllowDuplicates; });
			String[] fileNames = faxData.FileList;
			this.Invoke((MethodInvoker) delegate { addToFileList(fileNames); });
			faxData.waitForEverythingToDownload();
			this.Invoke((MethodInvoker) delegate { selectFilesButton.Enabled = true; });
		}

		private void fileList_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only a drop of files gets the Copy effect; any other data leaves the effect unset,
			// so the list does not accept it.
			if(e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void fileList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			addToFileList(files);
		}

		private void fileList_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			
			if(e.KeyCode == Keys.Delete )
			{
				removeSelectedFiles();
			}
			
		}

		private void removeSelectedFiles()
		{
			ListView.SelectedListViewItemCollection selectedItems = fileList.SelectedItems;

			foreach(ListViewItem item in selectedItems)
			{
				item.Remove();
			}

			// Next and Remove Selected Files stay enabled only while at least one file is listed;
			// emptying the list disables both.
			this.nextButton.Enabled = fileList.Items.Count > 0;
			deleteFiles.Enabled = fileList.Items.Count > 0;
		}

		private void selectFilesButton_Click(object sender, System.EventArgs e)
		{
			selectFileToFaxFileDialog.Multiselect = true;
			
			// Builds the dialog filter from FaxData's extensions: pdf and doc become "Supported
			// files|*.pdf;*.doc".
			System.Collections.Specialized.StringCollection supportedExtensions = FaxData.instance().getSupportedExtensions();
			String[] filterExtensions = new String[supportedExtensions.Count];
			supportedExtensions.CopyTo(filterExtensions,0);
			for(int x=0;x<filterExtensions.Length;x++)
			{
				filterExtensions[x] = "*." + filterExtensions[x];
			}
			selectFileToFaxFileDialog.Filter = "Supported files|" + String.Join(";", filterExtensions);
			
			// The chosen files are added by the FileOk handler, not from the result of this call.
			selectFileToFaxFileDialog.ShowDialog(this);	
		}

		private void selectFileToFaxFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			String[] fileNames = selectFileToFaxFileDialog.FileNames;
			addToFileList(fileNames);
		}

		private void addToFileList(String[] fileNames)
		{
			foreach(String fileName in fileNames)
			{
				// The extension is the text after the last dot, so report.v2.pdf gives pdf.
				String [] fileNameSplit = fileName.Split('.');
				String extension = fileNameSplit[fileNameSplit.Length-1];
				if(!FaxData.instance().isExtensionSupported(extension))
				{
					MessageBox.Show(this,"Files with extension ."+extension+" are not supported", "Cannot Add File",MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				}
				FileInfo info = new FileInfo(fileName);

				if(isLocked(info)) 
				{
					MessageBox.Show(this,"File '"+fileName+"' is in use by another application", "Cannot Add File",MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				}
				else 
				{
					String[] itemData = new String[3];
					itemData[0] = info.Name;
					// Whole KB, rounded down: 2,560,000 bytes shows "2,500 KB", and a file under
					// 1024 bytes shows "0 KB".
					itemData[1] = (info.Length/1024).ToString("#,###,##0 KB");
					itemData[2] = info.DirectoryName;

					ListViewItem item = new System.Windows.Forms.ListViewItem(itemData);
					// With duplicates allowed, the file is added even if the same path is already
					// listed.
					if( allowDuplicatesCheckBox.Checked ) 
					{
						fileList.Items.Add(item); 
					} 
					else 
					{
						bool match = false;

						foreach(ListViewItem listedItem in fileList.Items)
						{
							// Uses the same path rebuild as updateFaxData, and compares with
							// exact, case-sensitive string equality.
							match = fileName.Equals(listedItem.SubItems[2].Text + Path.DirectorySeparatorChar + listedItem.SubItems[0].Text);
							if(match) break;
						}
						if(match == false) fileList.Items.Add(item); 
					}
				}
			}
			// Recomputed after every batch, so the buttons match the list whether files were added
			// or not.
			nextButton.Enabled = (fileList.Items != null && fileList.Items.Count > 0);
			deleteFiles.Enabled = nextButton.Enabled;
		}
		
		/// <summary>
		/// Any failure to open for writing counts as locked, so read-only, access-denied or missing
		/// files are rejected too.
		/// </summary>
		private bool isLocked(FileInfo file) 
		{
			bool locked = false;
			try 
			{
				// The stream is closed at once; opening it only tests whether write access is
				// granted.
				FileStream stream=file.Open(FileMode.Open, FileAccess.Write);
				stream.Close();
			} 
			catch(Exception e) 
			{
				locked = true;
				Console.Out.Write(e);
			}
			return locked;
		}

		private void allowDuplicatesCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only unchecking prunes the list; checking leaves the current entries as they are.
			// The key is the same rebuilt full path used when adding files.
			if(!allowDuplicatesCheckBox.Checked) 
			{
				Hashtable fileNames = new Hashtable(fileList.Items.Count);

				foreach(ListViewItem item in fileList.Items)
				{
					String fqFileName = item.SubItems[2].Text + Path.DirectorySeparatorChar + item.SubItems[0].Text;

					if(!fileNames.ContainsKey(fqFileName)) 
					{
						fileNames.Add(fqFileName,item);
					} 					
					else 
					{
						fileList.Items.Remove(item);
					}
				}
			}
		}

		private void supportFileTypesLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Opens the supported file types page with the system's default handler for the
			// address.
			Process.Start("https://www.sendservice.example/portal/app/template/SupportedDocTypes.vm");
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			updateFaxData();
			Hide();
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			updateFaxData();
			Hide();
			// Saves first, so the next form sees the current list in FaxData.
			GlobalForms.FaxInfoFrm.Show();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			updateFaxData();
			Hide();
		}

		private void removeFiles_Click(object sender, EventArgs e)
		{
			removeSelectedFiles();
		}

		private void SelectFilesToFaxPage_FormClosing(object sender, FormClosingEventArgs e)
		{
			//prevent from closing the app for good by setting the closing args to cancel
			//all we need to do is hide the form until we need it again
			//application exit and shutdown close it
			if (e.CloseReason != CloseReason.UserClosing) return;
			// Cancelling the close and hiding keeps this instance alive so it can be shown again,
			// while closes for any other reason, such as application exit, go through.
			e.Cancel = true;
			Hide();
		}

	}
}

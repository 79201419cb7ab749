/*
 * Lists the account's sent faxes and lets the user open, requeue or refund the selected one. Each
 * time the form becomes visible, the list is rebuilt from the service. It asks for the ids first,
 * then for their records in batches of BATCH_SIZE, wrapping each record in MyFaxInfo and keeping
 * it on its row's Tag. The buttons follow the selected record's flags. Requeue and refund first
 * ask the service whether the action is allowed, and a successful action reloads the list. The
 * service calls run on the UI thread from the event handlers.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Datatypes;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Welveno.Enums;

namespace Welveno.Dialogs
{
	/// <summary>
	/// The outbox: the faxes sent with the saved account, which can be viewed, requeued or
	/// refunded.
	/// </summary>
	public class ViewMyFaxesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// How many fax records are asked for in one call.
		/// </summary>
		private const int BATCH_SIZE = 20;

		private System.Windows.Forms.ListView faxList;
		private System.Windows.Forms.ColumnHeader jobIdColumn;
		private System.Windows.Forms.ColumnHeader dateColumn;
		private System.Windows.Forms.ColumnHeader faxNumberColumn;
		private System.Windows.Forms.ColumnHeader receiverColumn;
		private System.Windows.Forms.ColumnHeader subjectColumn;
		private System.Windows.Forms.Button viewButton;
		private System.Windows.Forms.Button requeueButton;
		private System.Windows.Forms.Label newFaxNumberLabel;
		private System.Windows.Forms.TextBox newFaxNumberBox;
		private System.Windows.Forms.Button refundButton;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Compares rows by the clicked column. It is attached in the constructor, after
		/// InitializeComponent has created the list.
		/// </summary>
		private ListViewColumnSorter sorter = new ListViewColumnSorter();

		public ViewMyFaxesForm()
		{
			InitializeComponent();
			faxList.ListViewItemSorter = sorter;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.faxList = new System.Windows.Forms.ListView();
			this.jobIdColumn = new System.Windows.Forms.ColumnHeader();
			this.dateColumn = new System.Windows.Forms.ColumnHeader();
			this.faxNumberColumn = new System.Windows.Forms.ColumnHeader();
			this.receiverColumn = new System.Windows.Forms.ColumnHeader();
			this.subjectColumn = new System.Windows.Forms.ColumnHeader();
			this.viewButton = new System.Windows.Forms.Button();
			this.requeueButton = new System.Windows.Forms.Button();
			this.newFaxNumberLabel = new System.Windows.Forms.Label();
			this.newFaxNumberBox = new System.Windows.Forms.TextBox();
			this.refundButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// faxList
			// 
			this.faxList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					 this.jobIdColumn,
																					 this.dateColumn,
																					 this.faxNumberColumn,
																					 this.receiverColumn,
																					 this.subjectColumn});
			this.faxList.FullRowSelect = true;
			this.faxList.HideSelection = false;
			this.faxList.Location = new System.Drawing.Point(8, 8);
			this.faxList.MultiSelect = false;
			this.faxList.Name = "faxList";
			this.faxList.Size = new System.Drawing.Size(560, 280);
			this.faxList.TabIndex = 0;
			this.faxList.UseCompatibleStateImageBehavior = false;
			this.faxList.View = System.Windows.Forms.View.Details;
			this.faxList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.faxList_ColumnClick);
			this.faxList.SelectedIndexChanged += new System.EventHandler(this.faxList_SelectedIndexChanged);
			// 
			// jobIdColumn
			// 
			this.jobIdColumn.Text = "Job Id";
			this.jobIdColumn.Width = 60;
			// 
			// dateColumn
			// 
			this.dateColumn.Text = "Date";
			this.dateColumn.Width = 80;
			// 
			// faxNumberColumn
			// 
			this.faxNumberColumn.Text = "Fax Number";
			this.faxNumberColumn.Width = 130;
			// 
			// receiverColumn
			// 
			this.receiverColumn.Text = "Receiver";
			this.receiverColumn.Width = 130;
			// 
			// subjectColumn
			// 
			this.subjectColumn.Text = "Subject";
			this.subjectColumn.Width = 150;
			// 
			// viewButton
			// 
			this.viewButton.Enabled = false;
			this.viewButton.Location = new System.Drawing.Point(8, 296);
			this.viewButton.Name = "viewButton";
			this.viewButton.Size = new System.Drawing.Size(75, 23);
			this.viewButton.TabIndex = 1;
			this.viewButton.Text = "View";
			this.viewButton.Click += new System.EventHandler(this.viewButton_Click);
			// 
			// requeueButton
			// 
			this.requeueButton.Enabled = false;
			this.requeueButton.Location = new System.Drawing.Point(96, 296);
			this.requeueButton.Name = "requeueButton";
			this.requeueButton.Size = new System.Drawing.Size(75, 23);
			this.requeueButton.TabIndex = 2;
			this.requeueButton.Text = "Requeue";
			this.requeueButton.Click += new System.EventHandler(this.requeueButton_Click);
			// 
			// newFaxNumberLabel
			// 
			this.newFaxNumberLabel.Location = new System.Drawing.Point(176, 300);
			this.newFaxNumberLabel.Name = "newFaxNumberLabel";
			this.newFaxNumberLabel.Size = new System.Drawing.Size(96, 16);
			this.newFaxNumberLabel.Text = "New fax number";
			// 
			// newFaxNumberBox
			// 
			this.newFaxNumberBox.Location = new System.Drawing.Point(272, 297);
			this.newFaxNumberBox.Name = "newFaxNumberBox";
			this.newFaxNumberBox.Size = new System.Drawing.Size(120, 20);
			this.newFaxNumberBox.TabIndex = 3;
			// 
			// refundButton
			// 
			this.refundButton.Enabled = false;
			this.refundButton.Location = new System.Drawing.Point(408, 296);
			this.refundButton.Name = "refundButton";
			this.refundButton.Size = new System.Drawing.Size(75, 23);
			this.refundButton.TabIndex = 4;
			this.refundButton.Text = "Refund";
			this.refundButton.Click += new System.EventHandler(this.refundButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(493, 296);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 5;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// ViewMyFaxesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(576, 327);
			this.Controls.Add(this.faxList);
			this.Controls.Add(this.viewButton);
			this.Controls.Add(this.requeueButton);
			this.Controls.Add(this.newFaxNumberLabel);
			this.Controls.Add(this.newFaxNumberBox);
			this.Controls.Add(this.refundButton);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "ViewMyFaxesForm";
			this.Text = "Outbox";
			this.VisibleChanged += new System.EventHandler(this.ViewMyFaxesForm_VisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ViewMyFaxesForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Asks for the ids first, then for the records in batches.
		/// </summary>
		private void loadFaxes()
		{
			UserPreferences prefs = UserPreferences.instance();
			// Clearing first means a reload replaces rows instead of appending to them. A null id
			// array leaves the list empty.
			faxList.Items.Clear();
			int[] ids = EvbeBexClient.Instance.getMySentFaxesIds(prefs.Username, prefs.Password);
			if (ids != null)
			{
				// For example, 45 ids give batches starting at 0, 20 and 40, holding 20, 20 and 5
				// ids; the inner bound stops the last batch at the array's end.
				for (int start = 0; start < ids.Length; start += BATCH_SIZE)
				{
					ArrayList batch = new ArrayList();
					for (int i = start; i < ids.Length && i < start + BATCH_SIZE; i++)
					{
						batch.Add(ids[i]);
					}
					foreach (XmlRpcStruct record in EvbeBexClient.Instance.getMySentFaxesBatch(prefs.Username, prefs.Password, batch))
					{
						MyFaxInfo fax = new MyFaxInfo(record);
						// The columns come from fax.SubItems, and Tag keeps the whole record for
						// selectedFax and the button handlers.
						ListViewItem item = new ListViewItem(fax.SubItems);
						item.Tag = fax;
						faxList.Items.Add(item);
					}
				}
			}
			// Clearing the list also removed the selection, so the buttons end up disabled until a
			// row is picked.
			updateButtons();
		}

		private MyFaxInfo selectedFax()
		{
			// Returns null when nothing is selected. MultiSelect is off, so at most one row can be
			// selected.
			return faxList.SelectedItems.Count > 0 ? (MyFaxInfo) faxList.SelectedItems[0].Tag : null;
		}

		private void updateButtons()
		{
			MyFaxInfo fax = selectedFax();
			viewButton.Enabled = fax != null && fax.CanView;
			// Requeue also requires the fax not to be in progress, as IsInProgress reports at the
			// moment the buttons are updated.
			requeueButton.Enabled = fax != null && fax.CanRequeue && !fax.IsInProgress();
			refundButton.Enabled = fax != null && fax.CanRefund;
		}

		private string senderEmail()
		{
			UserPreferences prefs = UserPreferences.instance();
			// Requeue and refund send this address: the alternative address when that setting is
			// on, otherwise the account address.
			return prefs.UseAltEmailAddress ? prefs.AltEmailAddress : prefs.EmailAddress;
		}

		/// <summary>
		/// Shows the service's Error when it refused.
		/// </summary>
		private bool refused(XmlRpcStruct response, string caption)
		{
			// Any status other than SUCCESSFUL counts as a refusal, and the reply's Error text is
			// shown under the given caption.
			if (Convert.ToInt32(response["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
				return false;
			MessageBox.Show(this, (string)response["Error"], caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return true;
		}

		/// <summary>
		/// Shows the service's answer, then fills the list again when it acted.
		/// </summary>
		private void showAnswer(XmlRpcStruct response, string success, string caption)
		{
			if (!refused(response, caption))
			{
				MessageBox.Show(this, success, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Only a successful action reloads the list; after a refusal the rows and the
				// selection stay as they were.
				loadFaxes();
			}
		}

		private void faxList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// A second click on the same column reverses the order.
			sorter.Order = (e.Column == sorter.SortColumn && sorter.Order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			// SortColumn is set only after Order has been chosen, because that choice compares
			// against the previous column. For example, clicking column 2 twice sorts ascending
			// then descending, and a following click on column 3 starts ascending again.
			sorter.SortColumn = e.Column;
			// Changing the sorter's properties does not re-sort the list, so Sort is called
			// explicitly.
			faxList.Sort();
		}

		private void faxList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateButtons();
		}

		private void viewButton_Click(object sender, System.EventArgs e)
		{
			// Opens the record's HTTPFile with the shell; the button is enabled only when CanView
			// was true for the selected row.
			Process.Start(selectedFax().HTTPFile);
		}

		private void requeueButton_Click(object sender, System.EventArgs e)
		{
			UserPreferences prefs = UserPreferences.instance();
			int jobId = selectedFax().JobId;
			// The allowed check runs first, and its refusal returns here, so requeueFax is not
			// called when the service has already said no.
			if (refused(EvbeBexClient.Instance.requeueFaxAllowed(jobId, prefs.Username, prefs.Password, senderEmail()), "Requeue Fax"))
				return;
			string newNumber = newFaxNumberBox.Text.Trim();
			// An empty or whitespace-only box requeues to the original number; otherwise the
			// trimmed number is passed as the extra argument.
			XmlRpcStruct response = newNumber.Equals("")
				? EvbeBexClient.Instance.requeueFax(jobId, prefs.Username, prefs.Password, senderEmail())
				: EvbeBexClient.Instance.requeueFax(jobId, prefs.Username, prefs.Password, senderEmail(), newNumber);
			showAnswer(response, "Your fax has been queued for delivery again.", "Requeue Fax");
		}

		private void refundButton_Click(object sender, System.EventArgs e)
		{
			UserPreferences prefs = UserPreferences.instance();
			int jobId = selectedFax().JobId;
			// As with requeue, refundFax is called only after refundFaxAllowed succeeded.
			if (refused(EvbeBexClient.Instance.refundFaxAllowed(jobId, prefs.Username, prefs.Password, senderEmail()), "Refund Fax"))
				return;
			showAnswer(EvbeBexClient.Instance.refundFax(jobId, prefs.Username, prefs.Password, senderEmail()),
				"Your fax has been refunded.", "Refund Fax");
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void ViewMyFaxesForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// Every showing reloads, so a hidden and reopened outbox lists current faxes; hiding
			// the form does not reload.
			if (Visible)
				loadFaxes();
		}

		private void ViewMyFaxesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Application exit and shutdown close it.
			if (e.CloseReason != CloseReason.UserClosing) return;
			// Hiding instead of closing keeps the instance and its sort order for GlobalForms to
			// reuse.
			e.Cancel = true;
			this.Hide();
		}
	}
}

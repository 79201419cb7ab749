/*
 * Holds one sent-fax record from an XML-RPC struct: the constructor copies its fields when Status
 * equals the successful code, and otherwise keeps only the error text. SubItems lays the values
 * out as list-view columns. IsInProgress tests the status id against a static set of finished
 * codes, which the first instance built fills.
 */
using System.Collections;
using CookComputing.XmlRpc;
using Welveno.Dialogs.SendFax;
using Welveno.Enums;
using System;

namespace Welveno.Datatypes
{
	public class MyFaxInfo

	{
		private bool status;
		private string error;
		private int jobId;
		private string date;
		private string receiverName;
		private string faxNumber;
		private SupportedCountry country;
		private int countryId;
		private string subject;
		private string faxStatusId;
		private string description;
		private bool requeueAllowed;
		private bool refundAllowed;
		private string httpFile;

		public string FaxStatusId
		{
			get {return faxStatusId;}
		}

		public int JobId
		{
			get {return jobId;}
		}

		public string Subject
		{
			get {return subject;}
		}

		public string ViewDate
		{
			// Keeps the text before the first space, so a date followed by a time shows only the
			// date; a value without a space is returned whole, and null or empty gives UNKNOWN.
			get
			{
				if (date != null && !date.Equals(""))
					return date.Split(' ')[0];
				else
					return "UNKNOWN";
			}
		}

		public string FaxNumber
		{
			get {return faxNumber;}
		}

		public string ReceiverName
		{
			get {return receiverName;}
		}

		public string HTTPFile
		{
			get {return httpFile;}
		}

		public bool CanRequeue
		{
			get {return requeueAllowed;}
		}

		public bool CanView
		{
			get {return !HTTPFile.Equals(string.Empty);}
		}

		public bool CanRefund
		{
			get {return refundAllowed;}
		}

		// create a date format for the dates
		System.IFormatProvider df = new DateFormatter();
		
		private static Hashtable NotInProgressStatusIds = new Hashtable();

		public MyFaxInfo(XmlRpcStruct data)
		{
			// The table is static, so it is filled once, by whichever instance is built first
			// while it is empty, and every instance then reads it.
			if(NotInProgressStatusIds.Keys.Count==0)
			{
				NotInProgressStatusIds.Add( "D", "D");
				NotInProgressStatusIds.Add( "Done", "Done");
				NotInProgressStatusIds.Add( "F", "F");
				NotInProgressStatusIds.Add( "Failed", "Failed");
			}

			// Convert.ToInt32 lets Status arrive as an int or a numeric string; only a value equal
			// to SUCCESSFUL (1) sets status.
			this.status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
			if(status) 
			{
				// Direct casts need these members to hold boxed ints and strings; on a failed
				// record none are read, so they keep their defaults.
				this.jobId = (int)data["EvbeBexJobId"];
				this.date = (string)data["Date"];
				this.httpFile = (string)data["HTTPFile"];
				this.receiverName = (string)data["ReceiverName"];
				this.faxNumber = (string)data["FaxNumber"];
				this.countryId = (int)data["CountryId"];
				this.country = FaxData.instance().getCountryFromId(countryId);

				this.subject = (string)data["Subject"];
				this.faxStatusId = (string)data["FaxStatusId"];
				this.description = (string)data["FaxStatusDescription"];
				// Only a value of exactly 1 grants the flag; any other number yields false.
				this.refundAllowed = (Convert.ToInt32(data["RefundFaxAllowed"]) == 1);
				this.requeueAllowed = (Convert.ToInt32(data["RequeueFaxAllowed"]) == 1);
			}
			else 
			{
				this.error = (string)data["Error"];
			}
			
		}

		public bool IsInProgress() 
		{
			// A null id, as on a failed record, counts as in progress; D, Done, F and Failed do
			// not, and any other id does.
			return faxStatusId == null || !NotInProgressStatusIds.ContainsKey(faxStatusId);
		}

		#region format for the listview
		public string[] SubItems
		{
			get
			{		
				string[] subitems = new string[5];
				int i = 0;
				
				subitems[i++] = JobId.ToString();
				subitems[i++] = ViewDate;
				if(country!=null)
				{
					// With a country code of 44 and number 123 this column reads "+44 123".
					subitems[i++] = "+" + country.CountryCode + " " + FaxNumber;
				}
				else
				{
					subitems[i++] = FaxNumber;
				}
				subitems[i++] = ReceiverName;
				subitems[i++] = Subject;

				return subitems;
			}
		}
		#endregion

		#region minor helper class
		// Minor helper class providing a universal sortable date format
		private class DateFormatter : System.IFormatProvider
		{
			/// <summary>
			/// Ignores formatType and builds a new DateTimeFormatInfo on each call, with short,
			/// long and month-day patterns all set to the universal sortable pattern.
			/// </summary>
			public object GetFormat(System.Type formatType)
			{
				System.Globalization.DateTimeFormatInfo formatInfo =
					new System.Globalization.DateTimeFormatInfo();
				formatInfo.ShortDatePattern = formatInfo.UniversalSortableDateTimePattern;
				formatInfo.LongDatePattern = formatInfo.UniversalSortableDateTimePattern;
				formatInfo.MonthDayPattern = formatInfo.UniversalSortableDateTimePattern;
 
				return formatInfo;
			}
		} 
		#endregion
	}
}

using System;
using System.Globalization;
using CookComputing.XmlRpc;
using Welveno.Logging;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    /// <summary>
    /// A class representing info and T&amp;Cs fetched from the server to display to users.
    /// </summary>
	public class TermsAndConditions
	{
		public bool Status;
		public string Error;
		public string TandC;
		
		public TermsAndConditions(XmlRpcStruct data)
		{
            // The server signals success with Status 1; any other value, or a missing key that
            // converts to 0, counts as failure.
            this.Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
			if(this.Status)
			{
				this.TandC = (string)data["TandC"];
			}
			else
			{
				this.Error = (string)data["Error"];
			}
		}
	}

    /// <summary>
    /// A class representing a FaxIt Nice FaxJobStatus.
    /// </summary>
	public class FaxStatus
	{
		public bool Status;
		public string Error;
		
		public string FaxStatusId;
		public string Description;
		
		public FaxStatus(XmlRpcStruct data)
		{
		    this.Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
			if(Status)
			{
				// Direct string casts: if the server sends FaxStatusId as an integer this throws
				// InvalidCastException.
				this.FaxStatusId = (string) data["FaxStatusId"];
				this.Description = (string) data["Description"];
			}
			else
			{
				this.Error = (string) data["Error"];
			}
		}
	}

    /// <summary>
    /// A struct representing an option to purchase FaxIt Nice credit
    /// </summary>
    public class FaxItCreditAmount
    {
        public int FaxItCreditPurchaseId;
        public float USDAmount;

        public float USDBonus;

        public FaxItCreditAmount(XmlRpcStruct data)
        {
            // Direct unboxing needs the id to arrive as an XML-RPC int.
            this.FaxItCreditPurchaseId = (int) ((System.Collections.Hashtable)data)["FaxItCreditPurchaseId"];
            // Parsing with en-US makes a decimal point work when the amount arrives as a string,
            // whatever the user's locale; a double passes through unchanged, e.g. "10.50" gives
            // 10.5.
            this.USDAmount = (float) Convert.ToDouble(((System.Collections.Hashtable)data)["USDAmount"], CultureInfo.GetCultureInfo("en-US"));
            this.USDBonus = (float) Convert.ToDouble(((System.Collections.Hashtable)data)["USDBonus"], CultureInfo.GetCultureInfo("en-US"));
        }
    }
}

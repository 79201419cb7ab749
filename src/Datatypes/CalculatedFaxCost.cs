/*
 * Turns an XML-RPC reply struct into a fax cost result holding a status, the prepared file URL and
 * name, a price and a page count. toCalculatedFaxCost reads the status code first. On success it
 * copies the four reply fields. On any other code it marks the result FAILED, takes the error text
 * and fills fixed placeholder values. The status and error fields and the STATUS_KEY and ERROR_KEY
 * names come from XmlRpcDataTypeBase.
 */
using System;

using Welveno.Enums;

using CookComputing.XmlRpc;

namespace Welveno.Datatypes
{
	public class CalculatedFaxCost : XmlRpcDataTypeBase
	{
		private const String PREPARED_FILE_URL_KEY = "HTTPPreparedFile";
		private const String PREPARED_FILE_KEY = "PreparedFile";
		private const String PRICE_KEY = "USDPrice";
		private const String PAGES_UPLOADED_KEY = "PagesUploaded";

		private String preparedFileUrl;
		private String preparedFile;
		private Decimal estimatedCost;
		private Int32 pagesUploaded;
        
		/// <summary>
		/// Stores each argument as given, with no checks, so a caller can build a result without a
		/// reply struct.
		/// </summary>
		public CalculatedFaxCost(XmlRpcStatusEnum status, String preparedFileUrl, String preparedFile, Decimal estimatedCost, Int32 pagesUploaded, String error) 
		{
			this.status = status;
			this.preparedFileUrl = preparedFileUrl;
			this.preparedFile = preparedFile;
			this.estimatedCost = estimatedCost;
			this.pagesUploaded = pagesUploaded;
			this.error = error;
		}
        
		public static CalculatedFaxCost toCalculatedFaxCost(XmlRpcStruct xmlRpcStruct) 
		{
			
			XmlRpcStatusEnum status;
			String preparedFileUrl;
			String preparedFile;
			Decimal estimatedCost;
			Int32 pagesUploaded;
			String error;

			// Any status code other than SUCCESSFUL falls into the failed branch, including codes
			// XmlRpcStatusEnum does not name.
			if (Convert.ToInt32(xmlRpcStruct[STATUS_KEY]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
			{
				status = XmlRpcStatusEnum.SUCCESSFUL;
				error = null;

				preparedFileUrl = (String) xmlRpcStruct[PREPARED_FILE_URL_KEY];
				preparedFile = (String) xmlRpcStruct[PREPARED_FILE_KEY];
				// Convert.ToDecimal accepts the numeric or string forms XML-RPC may carry; for
				// example, a double 1.25 becomes 1.25M.
				estimatedCost = Convert.ToDecimal(xmlRpcStruct[PRICE_KEY]);
				pagesUploaded = Convert.ToInt32(xmlRpcStruct[PAGES_UPLOADED_KEY]);
			}
			else
			{
				status = XmlRpcStatusEnum.FAILED;
				error = (String) xmlRpcStruct[ERROR_KEY];
                
				// On failure the two file fields hold the text "Not available" rather than null,
				// and cost and page count are zero.
				preparedFileUrl = "Not available";
				preparedFile = "Not available";

				estimatedCost = 0.0M;
				pagesUploaded = 0;
			}

			return new CalculatedFaxCost(status, preparedFileUrl, preparedFile, estimatedCost, pagesUploaded, error);
		}

		public String PreparedFileUrl
		{
			get
			{
				return this.preparedFileUrl;
			}
			set
			{
				this.preparedFileUrl = value;
			}
		}

		public String PreparedFile
		{
			get
			{
				return this.preparedFile;
			}
			set
			{
				this.preparedFile = value;
			}
        }

		public Decimal EstimatedCost
		{
			get
			{
				return this.estimatedCost;
			}
			set
			{
				this.estimatedCost = value;
			}
        }


		public Int32 PagesUploaded
		{
			get
			{
				return this.pagesUploaded;
			}
			set
			{
				this.pagesUploaded = value;
			}
        }
	}
}

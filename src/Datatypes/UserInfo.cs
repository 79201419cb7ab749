/*
 * Turns a user-details struct from an XML-RPC response into a typed object whose fields callers
 * can read or change through properties. The static toUserInfo reads the status code first and
 * copies the detail fields only on success. On failure it keeps only the error text, and every
 * other field stays empty or false. Status and error live in the inherited base, along with the
 * keys used to find them.
 */
using System;

using CookComputing.XmlRpc;

using Welveno.Enums;

namespace Welveno.Datatypes
{
	public class UserInfo : XmlRpcDataTypeBase
	{
		/// <summary>
		/// Struct keys for the response; the last two are read only when the struct contains them.
		/// </summary>
		private const string NAME_KEY                 = "Name";
		private const string BUSINESS_NAME_KEY        = "BusinessName";
		private const string USER_EMAIL_KEY           = "UserEmail";
		private const string PRIMARY_PHONE_KEY        = "PrimaryPhone";
		private const string PRIMARY_FAX_KEY          = "PrimaryFax";
		private const string DISABLE_COVER_PAGE_KEY   = "DisableAutoCoverPage";
		private const string RXUSER_KEY               = "ReceivingUser";
		private const string PLA_KEY                  = "PersonalLoginArgs";

		private string name;
		private string businessName;
		private string userEmail;
		private string primaryPhone;
		private string primaryFax;
		private string personalLoginArgs;
		private bool   disableAutoCoverPage;
		private bool   receivingUser;

		/// <summary>
		/// Stores each argument as given; status and error go into fields declared by the base
		/// class.
		/// </summary>
		public UserInfo(XmlRpcStatusEnum status, string name, string businessName, string userEmail, string primaryPhone, string primaryFax, bool disableAutoCoverPage, bool receivingUser, string personalLoginArgs, string error)
		{
			this.status = status;
			this.name = name;
			this.businessName = businessName;
			this.userEmail = userEmail;
			this.primaryPhone = primaryPhone;
			this.primaryFax = primaryFax;
			this.disableAutoCoverPage = disableAutoCoverPage;
			this.receivingUser = receivingUser;
			this.personalLoginArgs = personalLoginArgs;
			this.error = error;
		}

		/// <summary>
		/// Builds a UserInfo from a response struct. The defaults below are what a failed response
		/// yields: for example, a struct whose status is not SUCCESSFUL gives an empty Name and a
		/// false ReceivingUser.
		/// </summary>
		public static UserInfo toUserInfo(XmlRpcStruct xmlRpcStruct)
		{
			XmlRpcStatusEnum status = XmlRpcStatusEnum.FAILED;
			string error = null;
			string name = string.Empty;
			string businessName = string.Empty;
			string userEmail = string.Empty;
			string primaryPhone = string.Empty;
			string primaryFax = string.Empty;
			string personalLoginArgs = string.Empty;
			bool disableAutoCoverPage = false;
			bool receivingUser = false;

			// The status value is converted to int and compared with the enum's numeric value, so
			// any other number counts as failure.
			if (System.Convert.ToInt32(xmlRpcStruct[STATUS_KEY]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
			{
				status = XmlRpcStatusEnum.SUCCESSFUL;

				name = System.Convert.ToString(xmlRpcStruct[NAME_KEY]);
				businessName = System.Convert.ToString(xmlRpcStruct[BUSINESS_NAME_KEY]);
				userEmail = System.Convert.ToString(xmlRpcStruct[USER_EMAIL_KEY]);
				primaryPhone = System.Convert.ToString(xmlRpcStruct[PRIMARY_PHONE_KEY]);
				primaryFax = System.Convert.ToString(xmlRpcStruct[PRIMARY_FAX_KEY]);
				// Unlike the two keys below, this one is read without a presence check.
				disableAutoCoverPage = System.Convert.ToBoolean(xmlRpcStruct[DISABLE_COVER_PAGE_KEY]);

				// ReceivingUser may be absent from the struct, in which case it stays false.
				if (xmlRpcStruct.ContainsKey(RXUSER_KEY))
				{
					receivingUser = System.Convert.ToBoolean(xmlRpcStruct[RXUSER_KEY]);
				}

				// PersonalLoginArgs likewise stays empty when its key is absent.
				if (xmlRpcStruct.ContainsKey(PLA_KEY))
				{
					personalLoginArgs = System.Convert.ToString(xmlRpcStruct[PLA_KEY]);
				}
			}
			else
			{
				// A direct cast rather than Convert, so an error value that is not a string throws
				// InvalidCastException.
				error = (string) xmlRpcStruct[ERROR_KEY];
			}
			return new UserInfo(status, name, businessName, userEmail, primaryPhone, primaryFax, disableAutoCoverPage,receivingUser, personalLoginArgs, error);
		}

		/// <summary>
		/// A plain read-write property like the rest below; the setters do no validation.
		/// </summary>
		public string PersonalLoginArgs
		{
			get { return personalLoginArgs; }
			set { personalLoginArgs = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string BusinessName
		{
			get { return businessName; }
			set { businessName = value; }
		}

		public string UserEmail
		{
			get { return userEmail; }
			set { userEmail = value; }
		}

		public string PrimaryPhone
		{
			get { return primaryPhone; }
			set { primaryPhone = value; }
		}

		public string PrimaryFax
		{
			get { return primaryFax; }
			set { primaryFax = value; }
		}

		public bool DisableAutoCoverPage
		{
			get { return disableAutoCoverPage; }
			set { disableAutoCoverPage = value; }
		}

		public bool ReceivingUser
		{
			get { return receivingUser; }
			set { receivingUser = value; }
		}
	}
}

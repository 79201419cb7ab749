using System;
using System.Collections;
using System.Text;
using System.IO;

using CookComputing.XmlRpc;
using Welveno.Logging;
using Welveno.Preferences;
using Welveno.Datatypes;
using Welveno.Enums;



namespace Welveno.XMLRPC
{
    /// <summary>
    /// This is the client class. It calls on the RPC server that provides access to the EvbeBex service.
    /// This class implements a Singleton.
    /// </summary>
	public class EvbeBexClient
	{
		/// <summary>
		/// The single instance is built eagerly when the class is first touched, so the Basic auth
		/// header and host URL are taken from the preferences at that moment; later preference
		/// changes do not reach this proxy.
		/// </summary>
		private static EvbeBexClient client = new EvbeBexClient();
        private IAlneNix rpcClient;
        private UserPreferences prefs;
		
		/// <summary>
		/// Every caller shares this one instance and its one proxy, which is why the methods that
		/// touch the proxy are marked Synchronized.
		/// </summary>
		public static EvbeBexClient Instance
		{
			get
			{
				return client;
			}
		}

        /// <summary>
        /// Private client constructor - instantiate the RPC client here.
        /// </summary>
		private EvbeBexClient()
		{
			// Create a custom 'auth' header for calling the server
			this.prefs = UserPreferences.instance();
			
			// Client name and password are joined with a colon and Base64 encoded as the HTTP
			// Basic scheme expects; ASCII encoding turns any non-ASCII character into '?', so such
			// credentials would not match on the server.
			string auth = prefs.ClientName + ":" + prefs.ClientPassword;
			string code = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(auth));
            // The proxy is generated from the IAlneNix interface at run time; the casts below work
            // because the generated type derives from XmlRpcClientProtocol.
            this.rpcClient = (IAlneNix)XmlRpcProxyGen.Create(typeof(IAlneNix));
			((XmlRpcClientProtocol)rpcClient).Url = prefs.HostName;
			((XmlRpcClientProtocol)rpcClient).Headers.Add("Authorization", code);
            ((XmlRpcClientProtocol)rpcClient).KeepAlive = false;
        }

        /// <summary>
        /// Prepare all files in a list to be sent as one fax. (For the user, it appears that multiple files are sent on one continuous fax).
        /// </summary>
        /// <param name="fileList">An array of Postscript files</param>
        /// <returns>A struct with success status and the returned prepared string</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct prepareFax(string[] fileList)
		{
		    // The server reads the count first and then expects keys File0 to File(NumFiles-1), so
		    // the order of the list is the page order of the combined fax.
		    XmlRpcStruct rpcFileList = new XmlRpcStruct();
		    rpcFileList.Add("NumFiles", fileList.Length);
		    
		    // An empty list still sends a struct with NumFiles 0 and no file entries.
		    for(int i = 0; i < fileList.Length; i++)
		    {
		        // Paths are rewritten relative to the client's home area on the server, e.g.
		        // "a.ps" for client "bob" becomes "~bob/a.ps"; callers must pass names already
		        // uploaded there, not local paths.
		        string serverFilePath = "~" + prefs.ClientName + "/" + fileList[i];
		        rpcFileList.Add("File" + i, serverFilePath);
		    }
		    
			return rpcClient.prepareFax(rpcFileList);
		}

        /// <summary>
        /// Get a list of all of the countries that this server can currently reach via fax
        /// </summary>
        /// <returns>An Array of structs that contain information about supported countries</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct[] getSupportedCountryList()
		{
            return this.rpcClient.getSupportedCountryList();
		}

        /// <summary>
        /// Send a fax paid for with FaxIt credit.
        /// </summary>
        /// <param name="args">A fax argument structure of supported country, destination country code, file(s) to fax and other options</param>
        /// <returns>Various return status and error information</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct sendFaxUsingFaxItCredit(XmlRpcStruct args)
		{
            return rpcClient.sendFaxUsingFaxItCredit(args);
		}

        /// <summary>
        /// Validate a username/password combination with the FaxIt Nice servers
        /// </summary>
        /// <param name="username">The username to validate</param>
        /// <param name="password">The clear text password to validate</param>
        /// <returns>An XmlRpcStruct as a hashtable to return information about the authentication</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct validateUser(string username, string password)
        {
            XmlRpcStruct loginArgs = new XmlRpcStruct();
            loginArgs.Add("Username", username);
            loginArgs.Add("Password", password);

            return rpcClient.validateUser(loginArgs);
        }

        /// <summary>
        /// Get the FaxIt Credit balances for a specified user
        /// </summary>
        /// <param name="username"> Username </param>
        /// <param name="password"> Password </param>
        /// <returns> an XmlRpcStruct with 'FaxItCreditBalance' set to a double </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct getFaxItCreditBalance(string username, string password)
        {
            XmlRpcStruct str = new XmlRpcStruct();
            str.Add("Username", username);
            str.Add("Password", password);

            return rpcClient.getFaxItCreditBalance(str);
        }

        /// <summary>
        /// Get the EvbeBex Terms and conditions page
        /// </summary>
        /// <returns> A single XmlRpcStruct with a 'TandC' Field representing the HTML source for Terms and Conditions. Can be used by form applications.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct getTermsAndConditions()
        {
            // Unlike the other calls, a failure here is turned into a normal reply with Status 0
            // and an Error text, so the caller can show the message instead of handling an
            // exception.
            XmlRpcStruct tandcs;
            try
            {
                tandcs = rpcClient.getTermsAndConditions();
            }
            catch (Exception ex)
            {
                Logger.log(LogType.ERROR, ex.ToString());
                String errorStr = "An error occurred while attempting to load FaxIt Nice's terms and conditions - account creation is not possible at this time. Please visit the FaxIt Nice website at http://www.evbebex.example for support.";
                tandcs = new XmlRpcStruct();
                // Status 0 is what TermsAndConditions reads as failure, so it then takes the Error
                // field and leaves TandC null.
                tandcs.Add("Status", 0);
                tandcs.Add("Error", ex.Message + " - " + errorStr);

            }
            return tandcs;
        }

        /// <summary>
        /// Register a user with the FaxIt Nice servers
        /// </summary>
        /// <param name="fullname">Full Name</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="email">Email</param>
        /// <param name="company">Company</param>
        /// <param name="phone">Phone</param>
        /// <param name="fax">Fax</param>
        /// <returns>A single XmlRpcStruct indicating the registration status and any information</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public XmlRpcStruct registerUser(string fullname, string username, string password,
            string email, string company, string phone, string fax, string referralMedium)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Name", fullname);
            args.Add("Username", username);
            args.Add("Password", password);
            args.Add("Email", email);
            args.Add("ReferralMedium", referralMedium);
            // Every registration from this client carries the same fixed promo code.
            args.Add("PromoCode", "welvenosignup");
            args.Add("BusinessName", company);
            args.Add("PrimaryPhone", phone);
            args.Add("PrimaryFax", fax);

            return rpcClient.registerUser(args);
        }

        /// <summary>
        /// Query the server for a list of the credit amounts that can be purchased
        /// 
        /// Credit such as, Buy 10 USD, get 5 USD bonus
        /// </summary>
        /// <returns>An array of XmlRpcStructs</returns>
        public XmlRpcStruct[] getFaxItCreditPurchases()
        {
            return rpcClient.getFaxItCreditPurchases();
        }

        /// <summary>
        /// Ask the server to check a credit card number before a purchase is attempted
        /// </summary>
        /// <param name="cardNumber">The credit card number to check</param>
        /// <returns>An XmlRpcStruct with the validation status and any error information</returns>
        public XmlRpcStruct preValidateCreditCardNumber(string cardNumber)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("CCNumber", cardNumber);

            return rpcClient.preValidateCreditCardNumber(args);
        }

        /// <summary>
        /// Purchases a specified amount of fax credit
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="pId"></param>
        /// <param name="ccFName"></param>
        /// <param name="ccLName"></param>
        /// <param name="ccNumber"></param>
        /// <param name="ccExpDate"></param>
        /// <param name="address"></param>
        /// <param name="city"></param>
        /// <param name="state"></param>
        /// <param name="zipCode"></param>
        /// <returns></returns>
        public XmlRpcStruct purchaseFaxItCredit(string user, string pass, int pId, string ccFName, string ccLName,
            string ccNumber, string ccExpDate, string address, string city, string state, string zipCode)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);
            // The purchase id must be one of the FaxItCreditPurchaseId values returned by
            // getFaxItCreditPurchases.
            args.Add("FaxItCreditPurchaseId", pId);
            args.Add("CCFName", ccFName);
            args.Add("CCLName", ccLName);
            args.Add("CCNumber", ccNumber);
            args.Add("CCExpirationDate", ccExpDate);
            args.Add("StreetAddress", address);
            args.Add("City", city);
            args.Add("State", state);
            args.Add("ZipCode", zipCode);

            return rpcClient.purchaseFaxItCredit(args);
        }

        /// <summary>
        /// Calculate the cost of sending a fax
        /// </summary>
        /// <param name="user">user to credit</param>
        /// <param name="pass">auth</param>
        /// <param name="countryCode">destination country</param>
        /// <param name="faxNumber">number to dial</param>
        /// <param name="preparedFile">the prepared fax file</param>
        /// <returns>the cost of the fax</returns>
        public XmlRpcStruct calculateFaxCost(string user, string pass, int countryCode, string faxNumber, string preparedFile)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("CountryId", countryCode);
            args.Add("FaxNumber", faxNumber);
            args.Add("PreparedFile", preparedFile);

            return rpcClient.calculateFaxCost(args);
        }

        /// <summary>
        /// Get information about a fax job - status code id, description of the job's current status...
        /// </summary>
        /// <param name="user">The username to authenticate with</param>
        /// <param name="pass">The password for authentication</param>
        /// <param name="faxJobId">the evbebex job id to check status for</param>
        /// <returns>An XMLRPC struct containing fields for the job status, description, etc.</returns>
        public XmlRpcStruct getEvbeBexJob(string user, string pass, int faxJobId)
        {
            XmlRpcStruct info = new XmlRpcStruct();
            info.Add("EvbeBexJobId", faxJobId);
            info.Add("Username", user);
            info.Add("Password", pass);

            return rpcClient.getEvbeBexJob(info);
        }

        /// <summary>
        /// Get the list of all possible status codes and descriptions for the evbebex FaxJobStatusCode table
        /// </summary>
        /// <returns>array of structs, each with integer 'FaxtStatusId' and string 'Description'</returns>
        public XmlRpcStruct[] getFaxStatusCodes()
        {
            return rpcClient.getFaxStatusCodes();
        }

        /// <summary>
        /// Get the list of all possible status codes for the evbebex FileUploadStatusCode table
        /// </summary>
        /// <returns>array of structs, each with integer 'UploadStatusCode' and string 'Description'</returns>
        public XmlRpcStruct[] getStatusCodes()
        {
            return rpcClient.getStatusCodes();
        }

        /// <summary>
        /// Update a user's password to a new password.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="pass">Password</param>
        /// <param name="newPass">New password</param>
        /// <param name="confirmNewPass">Confirmation of new password</param>
        /// <returns></returns>
        public XmlRpcStruct changeUserPassword(string username, string pass, string newPass, string confirmNewPass)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", username);
            args.Add("Password", pass);
            args.Add("NewPassword", newPass);
            args.Add("ConfirmPassword", confirmNewPass);

            return rpcClient.changeUserPassword(args);
        }

        /// <summary>
        /// Update a user's account credentials and contact information
        /// </summary>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <param name="name">Name</param>
        /// <param name="company">Company</param>
        /// <param name="email">Email</param>
        /// <param name="phone">Phone</param>
        /// <param name="fax">Fax</param>
        /// <param name="disableAutoCoverPage">Suppress the automatically generated cover page</param>
        /// <returns>XmlRpcStruct with Status and any error message</returns>
        public XmlRpcStruct updateUserInfo(string user, string pass, string name, string company, string email, string phone, string fax, bool disableAutoCoverPage)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("Name", name);
            args.Add("BusinessName", company);
            args.Add("UserEmail", email);
            args.Add("PrimaryPhone", phone);
            args.Add("PrimaryFax", fax);
            // The flag is sent as 1 or 0 rather than as an XML-RPC boolean.
            args.Add("DisableAutoCoverPage", (disableAutoCoverPage ? 1 : 0));

            return rpcClient.updateUserInfo(args);
        }

        /// <summary>
        /// Get a list of ids for all of the faxes this user has sent.
        /// </summary>
        /// <param name="user">A valid FaxIt Nice username</param>
        /// <param name="pass">A valid corresponding password</param>
        /// <returns>A list of all of the id's the user has sent thus far, or null if the request failed or there are none</returns>
        public int[] getMySentFaxesIds(string user, string pass)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);

            // Any Status other than 1, and an empty id list, both give null, so callers cannot
            // tell failure from "no faxes sent".
            XmlRpcStruct resp = this.rpcClient.getMySentFaxesIds(args);
            int[] ret = null;
            if (Convert.ToInt32(resp["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
            {
                Array ids = (Array)resp["EvbeBexJobId"];
                if (ids.Length > 0)
                {
                    // This cast needs the library to have deserialized the array as int[]; an
                    // array of other element type throws InvalidCastException.
                    ret = (int[])ids;                    
                }
            }
            return ret;
        }


        /// <summary>
        /// Retrieve information for a batch of sent faxes by id
        /// </summary>
        /// <param name="ids">The set of ids to fetch info for</param>
        /// <returns>A list of XmlRpcStructs representing the faxes that the user has sent</returns>
        public XmlRpcStruct[] getMySentFaxesBatch(string user, string pass, System.Collections.IList ids)
        {
            // Each element of ids must be a boxed int, otherwise the unboxing cast throws; the
            // list is copied to int[] because the proxy maps a typed array to an XML-RPC array.
            int[] array = new int[ids.Count]; 
            System.Collections.IEnumerator myEnum = ids.GetEnumerator();
            int i = 0;
            while (myEnum.MoveNext())
                array[ i++ ] = (int) myEnum.Current;


            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("EvbeBexJobId", array);

            return this.rpcClient.getMySentFaxesBatch(args);
        }

        /// <summary>
        /// Get information about the faxes you have sent
        /// </summary>
        /// <param name="user">Username to access - Must be logged in</param>
        /// <param name="pass">Password to access</param>
        public XmlRpcStruct[] getMySentFaxes(string user, string pass)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("Username", user);
            args.Add("Password", pass);

            return rpcClient.getMySentFaxes(args);
        }

        /// <summary>
        /// See if the user can requeue the fax, yet
        /// </summary>
        /// <param name="jobId">Job to check against</param>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <returns>An XmlRpcStruct representing success (or not) and error information</returns>
        public XmlRpcStruct requeueFaxAllowed(int jobId, string user, string pass, string senderEmail)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("EvbeBexJobId", jobId);
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("SenderEmail", senderEmail);
            return rpcClient.requeueFaxAllowed(args);
        }

        /// <summary>
        /// Requeue a fax
        /// </summary>
        /// <param name="jobId">Fax to requeue</param>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <param name="senderEmail">Sender Email address</param>
        /// <returns>An XmlRpcStruct representing success (or not) and error information</returns>
        public XmlRpcStruct requeueFax(int jobId, string user, string pass, string senderEmail)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("EvbeBexJobId", jobId);
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("SenderEmail", senderEmail);
            return rpcClient.requeueFax(args);
        }

        /// <summary>
        /// Requeue a fax to a given fax number
        /// </summary>
        /// <param name="jobId">Fax to requeue</param>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <param name="senderEmail">Sender Email address</param>
        /// <param name="faxNumber">Fax number to send to</param>
        /// <returns>An XmlRpcStruct representing success (or not) and error information</returns>
        public XmlRpcStruct requeueFax(int jobId, string user, string pass, string senderEmail, string faxNumber)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("EvbeBexJobId", jobId);
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("SenderEmail", senderEmail);
            args.Add("FaxNumber", faxNumber);
            // Same server method as the four-argument overload; the extra FaxNumber key is what
            // sends the job to a new number.
            return rpcClient.requeueFax(args);
        }


        /// <summary>
        /// See if the user can get a refund for the fax
        /// </summary>
        /// <param name="jobId">Job to check against</param>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <returns>An XmlRpcStruct representing success (or not) and error information</returns>
        public XmlRpcStruct refundFaxAllowed(int jobId, string user, string pass, string senderEmail)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("EvbeBexJobId", jobId);
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("SenderEmail", senderEmail);
            return rpcClient.refundFaxAllowed(args);
        }

        /// <summary>
        /// Refund a fax
        /// </summary>
        /// <param name="jobId">Fax to refund</param>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <param name="senderEmail">Sender Email address</param>
        /// <returns>An XmlRpcStruct representing success (or not) and error information</returns>
        public XmlRpcStruct refundFax(int jobId, string user, string pass, string senderEmail)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("EvbeBexJobId", jobId);
            args.Add("Username", user);
            args.Add("Password", pass);
            args.Add("SenderEmail", senderEmail);
            return rpcClient.refundFax(args);
        }


        /// <summary>
        /// Returns a XmlRPCStruct of supported file extensions
        /// </summary>
        /// <returns> A single XmlRPCStruct hashtable with fields like Status, SupportedFileExtension ('.jpg, .gif, .txt...') and Error </returns>
        public XmlRpcStruct getSupportedFileExtensions()
        {
            return rpcClient.getSupportedFileExtensions();
        }

        /// <summary>
        /// Simply return the server's current version information as a struct
        /// </summary>
        /// <returns>An rpc struct with current versions as specified by application versioning scheme</returns>
        public XmlRpcStruct getVersionInfo()
        {
            XmlRpcStruct req = new XmlRpcStruct();
            // The request asks for the newest release of this application name.
            req.Add("ApplicationName", "Welveno");
            req.Add("RequestedVersion", "LATEST");
            
            return rpcClient.getVersionInfo(req);
        }

        /// <summary>
        /// Grab the pricing information for a destination country
        /// </summary>
        /// <param name="countryId">Country of call destination</param>
        /// <returns>Pricing information for the country</returns>
        public XmlRpcStruct getPricingInfo(int countryId)
        {
            XmlRpcStruct args = new XmlRpcStruct();
            args.Add("CountryId", countryId);

            return this.rpcClient.getPricingInfo(args);
        }
	}
}

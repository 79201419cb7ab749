/*
 * Declares an XML-RPC service contract for CookComputing.XmlRpc: each method's XmlRpcMethod
 * attribute names the remote method, prefixed AlneNix or EvbeBex, that a call is sent to.
 * Arguments and results are XmlRpcStruct values, and methods typed as arrays receive a list of
 * structs. Methods without parameters send no arguments.
 */
using CookComputing.XmlRpc;
namespace Welveno.XMLRPC
{       
	/// <summary>
	/// XmlRpcUrl gives the endpoint a proxy built from this interface uses when no Url is set on
	/// it.
	/// </summary>
	[XmlRpcUrl("dummyURL")]
    	public interface IAlneNix{

		/// <summary>
		/// The C# name may differ from the remote name; only the attribute string decides which
		/// method is called.
		/// </summary>
		[XmlRpcMethod("AlneNix/validateUserLogonCredentials")]
		XmlRpcStruct validateUser(XmlRpcStruct args);

		[XmlRpcMethod("AlneNix/getStatusCodes")]
		XmlRpcStruct[] getStatusCodes();

		/// <summary>
		/// Here getSupportedCountryList maps to the remote getSupportedCountries.
		/// </summary>
		[XmlRpcMethod("EvbeBex/getSupportedCountries")]
		XmlRpcStruct[] getSupportedCountryList();

		[XmlRpcMethod("EvbeBex/getFaxStatusCodes")]
		XmlRpcStruct[] getFaxStatusCodes();

		[XmlRpcMethod("EvbeBex/getFaxItCreditBalance")]
		XmlRpcStruct getFaxItCreditBalance(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/deletePreviewFax")]
		XmlRpcStruct deletePreviewFax(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/sendFaxUsingFaxItCredit")]
		XmlRpcStruct sendFaxUsingFaxItCredit(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/getEvbeBexJob")]
		XmlRpcStruct getEvbeBexJob(XmlRpcStruct args);

		[XmlRpcMethod("AlneNix/getTermsAndConditions")]
		XmlRpcStruct getTermsAndConditions();

		[XmlRpcMethod("AlneNix/preValidateCreditCardNumber")]
		XmlRpcStruct preValidateCreditCardNumber(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/getFaxLimits")]
		XmlRpcStruct getFaxLimits();

		[XmlRpcMethod("AlneNix/getVersionInfo")]
		XmlRpcStruct getVersionInfo(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/registerUser")]
		XmlRpcStruct registerUser(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/sendFaxUsingCreditCard")]
		XmlRpcStruct sendFaxUsingCreditCard(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/getFaxItCreditPurchases")]
		XmlRpcStruct[] getFaxItCreditPurchases();

		[XmlRpcMethod("EvbeBex/purchaseFaxItCredit")]
		XmlRpcStruct purchaseFaxItCredit(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/prepareFax")]
		XmlRpcStruct prepareFax(XmlRpcStruct args);

		[XmlRpcMethod("EvbeBex/calculateFaxCost")]
		XmlRpcStruct calculateFaxCost(XmlRpcStruct args);

		[XmlRpcMethod("AlneNix/changeUserPassword")]
		XmlRpcStruct changeUserPassword(XmlRpcStruct args);

		[XmlRpcMethod("AlneNix/updateUserInfo")]
		XmlRpcStruct updateUserInfo(XmlRpcStruct args);

        /// <summary>
        /// Three forms of the sent-fax query: the first two return a list of structs,
        /// getMySentFaxesIds a single struct.
        /// </summary>
        [XmlRpcMethod("EvbeBex/getMySentFaxes")]
        XmlRpcStruct[] getMySentFaxes(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/getMySentFaxesBatch")]
        XmlRpcStruct[] getMySentFaxesBatch(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/getMySentFaxesIds")]
        XmlRpcStruct getMySentFaxesIds(XmlRpcStruct args);
 
        /// <summary>
        /// Requeue and refund each come as a pair, a call ending in Allowed and the action itself,
        /// each taking an argument struct.
        /// </summary>
        [XmlRpcMethod("EvbeBex/requeueFaxAllowed")]
        XmlRpcStruct requeueFaxAllowed(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/requeueFax")]
        XmlRpcStruct requeueFax(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/refundFaxAllowed")]
        XmlRpcStruct refundFaxAllowed(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/refundFax")]
        XmlRpcStruct refundFax(XmlRpcStruct args);

        [XmlRpcMethod("EvbeBex/getSupportedFileExtensions")]
		XmlRpcStruct getSupportedFileExtensions();

		[XmlRpcMethod("EvbeBex/getPricingInfo")]
		XmlRpcStruct getPricingInfo(XmlRpcStruct args);
	}

}

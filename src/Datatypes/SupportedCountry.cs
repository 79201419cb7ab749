/*
 * Reads one supported country from an XML-RPC struct, filling id, name, ISO code and country code
 * on success, or the error text otherwise.
 */
using System;
using CookComputing.XmlRpc;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class SupportedCountry
    {
        public bool Status;
        public string Error;

        public int CountryId;
        public string Country;
        public string ISOCode;
        public int CountryCode;

        public SupportedCountry(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
            if (Status)
            {
                // This direct cast needs a boxed int in the struct, while CountryCode goes through
                // Convert and accepts other numeric forms.
                CountryId = (int)data["CountryId"];
                Country = (string)data["Country"];
                ISOCode = (string)data["ISOCode"];
                CountryCode = Convert.ToInt32(data["CountryCode"]);
            }
            else
            {
                Error = (string)data["Error"];
            }
        }
    }
}

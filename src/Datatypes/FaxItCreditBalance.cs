/*
 * Holds a fax credit balance read from an XML-RPC struct, or a default success state with zero
 * balance.
 */
using System;
using CookComputing.XmlRpc;
using System.Globalization;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class FaxItCreditBalance
    {
        public bool Status;
        public string Error;

        public float USDBalance;

        public FaxItCreditBalance()
        {
            Status = true;
            Error = null;

            USDBalance = 0f;
        }

        public FaxItCreditBalance(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
            if (Status)
            {
                // The en-US culture fixes the dot as decimal separator whatever the machine
                // culture. On failure USDBalance stays 0.
                USDBalance = (float)Convert.ToDouble(data["USDBalance"], CultureInfo.GetCultureInfo("en-US"));
            }
            else
            {
                Error = (string)data["Error"];
            }
        }
    }
}

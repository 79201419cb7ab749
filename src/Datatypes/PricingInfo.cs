/*
 * Reads a pricing reply struct. Status is true only when the reply's status code equals
 * SUCCESSFUL. In that case the four one-page and N-page prices are converted to float. Otherwise
 * only Error is filled and the prices stay 0.
 */
using System;

using CookComputing.XmlRpc;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class PricingInfo
    {
        public bool Status;
        public string Error;
        public float OnePageCostUsingFaxItCredit;
        public float OnePageCostUsingCC;
        public float CostUsingFaxItCreditForMaxPages;
        public float CostUsingCCForMaxPages;

        public PricingInfo(XmlRpcStruct data)
        {
            this.Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
            if (this.Status)
            {
                OnePageCostUsingFaxItCredit = Convert.ToSingle(data["1Page_FaxItCredit"]);
                OnePageCostUsingCC = Convert.ToSingle(data["1Page_OnceOff"]);
                CostUsingFaxItCreditForMaxPages = Convert.ToSingle(data["NPage_FaxItCredit"]);
                CostUsingCCForMaxPages = Convert.ToSingle(data["NPage_OnceOff"]);
            }
            else
            {
                // On failure the cost fields keep their default of 0, so check Status before using
                // them.
                this.Error = (string)data["Error"];
            }
        }
    }
}

/*
 * Reads an XML-RPC struct of fax limits: Status is true only when the Status entry equals
 * SUCCESSFUL, and then the six limits are read, otherwise only Error is.
 */
using System;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class FaxLimits
    {
        public bool Status;
        public string Error;
        private int MaxPages;
        private Int64 MaxFileSizeBytes;
        private int MaxFaxItCreditRetry;
        private int DialsPerQueue;
        private float NR_ChangeFaxNumber;
        private float NR_EachRetry;

        public FaxLimits(CookComputing.XmlRpc.XmlRpcStruct data)
        {
            this.Status = (Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL);
            if (this.Status)
            {
                // Each entry is unboxed as int, so a value of another type throws
                // InvalidCastException; it is widened to Int64 or float afterwards.
                this.MaxPages = (int)data["MaxPages"];
                this.MaxFileSizeBytes = (int)data["MaxFileSizeBytes"];
                this.MaxFaxItCreditRetry = (int)data["MaxFaxItCreditRetry"];
                this.DialsPerQueue = (int)data["DialsPerQueue"];
                this.NR_ChangeFaxNumber = (int)data["NR_ChangeFaxNumber"];
                this.NR_EachRetry = (int)data["NR_EachRetry"];
            }
            else
            {
                this.Error = (string)data["Error"];
            }
        }
    }

}

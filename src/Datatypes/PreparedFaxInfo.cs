/*
 * Wraps an XML-RPC reply about a prepared fax: on success it keeps both prepared file references,
 * otherwise only the error text.
 */
using System;
using CookComputing.XmlRpc;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class PreparedFaxInfo
    {
        public bool Status;
        public string Error;

        public string HTTPPreparedFile;
        public string PreparedFile;

        public PreparedFaxInfo(XmlRpcStruct data)
        {
            // Status is true only when Status equals SUCCESSFUL; Error then stays null.
            Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;
            if (Status)
            {
                HTTPPreparedFile = (string)data["HTTPPreparedFile"];
                PreparedFile = (string)data["PreparedFile"];
            }
            else
            {
                Error = (string)data["Error"];
            }
        }
    }
}

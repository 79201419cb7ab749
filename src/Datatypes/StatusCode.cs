/*
 * Turns an XML-RPC response struct into a status result: a success flag, plus either a status id
 * and description or an error text.
 */
using System;
using CookComputing.XmlRpc;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class StatusCode
    {
        public bool Status;
        public String Error; //set if Status = false
        public int StatusId;
        public String Description;

        public StatusCode(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL;

            // On success Error stays null; on failure StatusId stays 0 and Description stays null.
            if (Status)
            {
                StatusId = (int)data["StatusId"];
                Description = (string)data["Description"];
            }
            else
            {
                Error = (string)data["Error"];
            }
        }
    }
}

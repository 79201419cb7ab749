using Welveno.Enums;

namespace Welveno.Datatypes
{
    /// <summary>
    /// Status and error text shared by the types built from a service reply.
    /// </summary>
    public abstract class XmlRpcDataTypeBase
    {
        protected const string STATUS_KEY = "Status";
        protected const string ERROR_KEY = "Error";

        protected XmlRpcStatusEnum status;
        protected string error;

        public XmlRpcStatusEnum Status
        {
            get { return status; }
        }

        public string Error
        {
            get { return error; }
        }
    }
}

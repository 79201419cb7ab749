using System;
using System.Collections;

namespace Welveno.Dialogs
{
    /// <summary>
    /// Arguments of a launch: Action=, FaxNumber=, RecipientName= and ISOCode= set those values,
    /// every other token is a file to fax.
    /// </summary>
    public class CommandLineArgs
    {
        private string action = "";
        private string faxNumber;
        private string recipientName;
        private string isoCode;
        private string[] files;

        /// <summary>
        /// The command line a later launch forwards: its arguments joined by spaces.
        /// </summary>
        public CommandLineArgs(string commandLine)
            : this(commandLine.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries))
        {
        }

        public CommandLineArgs(string[] args)
        {
            ArrayList fileList = new ArrayList();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                string value = arg.Substring(eq + 1);
                switch (eq > 0 ? arg.Substring(0, eq) : "")
                {
                    case "Action": action = value; break;
                    case "FaxNumber": faxNumber = value; break;
                    case "RecipientName": recipientName = value; break;
                    case "ISOCode": isoCode = value; break;
                    default: fileList.Add(arg); break;
                }
            }
            files = (string[]) fileList.ToArray(typeof(string));
        }

        public string Action
        {
            get { return action; }
        }

        public string FaxNumber
        {
            get { return faxNumber; }
        }

        public string RecipientName
        {
            get { return recipientName; }
        }

        public string ISOCode
        {
            get { return isoCode; }
        }

        public string[] Files
        {
            get { return files; }
        }
    }
}

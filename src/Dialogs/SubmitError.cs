using System;
using Welveno.Logging;

namespace Welveno.Dialogs
{
    /// <summary>
    /// Error reporting. LogBug is the report to support: no place to send it is named, so it is
    /// written to the error log marked as a bug report.
    /// </summary>
    public class SubmitError
    {
        public static void LogError(Exception e)
        {
            Logger.log(LogType.ERROR, e.ToString());
        }

        public static void LogBug(Exception e)
        {
            Logger.log(LogType.ERROR, "Bug report: " + e.ToString());
        }
    }
}

/*
 * Severity levels for log entries, informational or error, numbered 0 and 1.
 */
namespace Welveno.Logging 
{
	public enum LogType
	{
		INFO=0,
		ERROR=1
	}
}

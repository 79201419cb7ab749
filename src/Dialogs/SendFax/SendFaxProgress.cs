/*
 * Declares send-fax stages and callback signatures reporting progress as message and percent, and
 * upload, conversion and delivery outcomes.
 */
using System;

namespace Welveno.Dialogs.SendFax
{
	public enum FaxProgressEnum {READY_TO_UPLOAD, READY_TO_CONVERT, READY_TO_SEND};

	public delegate void UpdateProgress(string message, int percent);
	public delegate void FileUploaded(bool success, string message);
	public delegate void FileConverted(bool success, string message);
	public delegate void FaxDelivered(bool success, Exception e);
}

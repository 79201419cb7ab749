using System.IO;
using System.Windows.Forms;
using System;

namespace Welveno.Logging
{
    /// <summary>
    /// Utility class to write to an error or info log in the application's startup directory
    /// </summary>
	public class Logger
	{
		/// <summary>
		/// Both writers are null between calls; each log line opens the file, appends, flushes and
		/// closes it, so a file deleted or cleared while running is recreated on the next line.
		/// </summary>
		private static StreamWriter errStream = null;
		private static StreamWriter infStream = null;
		
		public const string ERROR_FILE_NAME = "error.log";
		public const string INFO_FILE_NAME = "application.log";
		
		/// <summary>
		/// Failures while logging are only written to the console and never reach the caller;
		/// LogType values other than ERROR and INFO are ignored. One call at a time, since the
		/// threads share the two writers.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public static void log(LogType level, string message)
		{
			try
			{
				switch(level)
				{
					case LogType.ERROR:
						logError(message);
						break;
					case LogType.INFO:
						logInfo(message);
						break;
				}
			}
			catch(Exception ex)
			{
				System.Console.Out.Write(ex);
			}
		}
		
		private static void logError(string message)
		{
			try
			{
				if(errStream == null)
					createStream(LogType.ERROR);
					
				string line = "[" + System.DateTime.Now + "]\t" + message;
				System.Console.WriteLine(line);
				
				errStream.WriteLine(line);
				errStream.Flush();
				// Closing after every line costs an open per message but keeps no handle on the
				// file between messages.
				errStream.Close();
				
				// Set this to null to force creation of a new stream next time if
				// the log file is externally cleared or deleted
				errStream = null;
			}
			catch(Exception ex)
			{
				System.Console.Out.WriteLine(ex.ToString());				
				// Resetting to null after a failure makes the next call try to open the file
				// again. The failed stream is closed too, so no handle stays on the file.
				StreamWriter failed = errStream;
				errStream = null;
				if(failed != null)
					failed.Close();
			}
		}
		
		private static void logInfo(string message)
		{
			try
			{
				if(infStream == null)
					createStream(LogType.INFO);
					
				string line = "[" + System.DateTime.Now + "]\t" + message;
				System.Console.WriteLine(line);
				
				infStream.WriteLine(line);
				infStream.Flush();
				infStream.Close();
				
				infStream = null;
			}
			catch(Exception ex)
			{
				System.Console.Out.WriteLine(ex.ToString());
				StreamWriter failed = infStream;
				infStream = null;
				if(failed != null)
					failed.Close();
			}
		}
		
		private static void createStream(LogType fileType)
		{
			string path = Application.StartupPath + Path.DirectorySeparatorChar;
			switch(fileType)
			{
				case LogType.ERROR:
					path += ERROR_FILE_NAME;
					if(File.Exists(path))
					{
						FileInfo f = new FileInfo(path);
						// restrict the size of the file, blow away if too big
						if(f.Length > 5248000)
							File.Delete(path);
					}
					// Append mode creates the file when it is missing, including straight after
					// the delete above.
					errStream = new StreamWriter(new FileStream(path, FileMode.Append));
					break;
				case LogType.INFO:
					path += INFO_FILE_NAME;
					if(File.Exists(path))
					{
						FileInfo f = new FileInfo(path);
						// restrict the size of the file, blow away if too big
						if(f.Length > 5248000)
							File.Delete(path);
					}
					infStream = new StreamWriter(new FileStream(path, FileMode.Append));
					break;
			}
		}
	}
}

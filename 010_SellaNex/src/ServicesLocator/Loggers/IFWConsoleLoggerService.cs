/*
 * Prints log entries to the console, one line each, in the form "[local time][Level][Priority]
 * message". Four flags, all true by default, let callers mute each level, and the two error
 * overloads share HasToLogErrors. The exception overload prints a second line with the exception
 * message and stack trace.
 */
using System;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Loggers
{
	public class IFWConsoleLoggerService : IIFWLoggerService
	{
		#region Public properties
		/// <summary>
		/// Indicate if the logger service will log Warning event.
		/// </summary>
		public bool HasToLogWarnings
		{
			get { return m_bHasToLogWarnings; }
			set { m_bHasToLogWarnings = value; }
		}

		/// <summary>
		/// Indicate if the logger service will log Error event.
		/// </summary>
		public bool HasToLogErrors
		{
			get { return m_bHasToLogErrors; }
			set { m_bHasToLogErrors = value; }
		}

		/// <summary>
		/// Indicate if the logger service will log Debug event.
		/// </summary>
		public bool HasToLogDebugInfos
		{
			get { return m_bHasToLogDebugInfos; }
			set { m_bHasToLogDebugInfos = value; }
		}

		/// <summary>
		/// Indicate if the logger service will log general event.
		/// </summary>
		public bool HasToLogGeneralInfos
		{
			get { return m_bHasToLogGeneralInfos; }
			set { m_bHasToLogGeneralInfos = value; }
		}
		#endregion

		#region IIFWLogger Members
		public void WriteGeneralEntry(string message, IFWLogPriority priority)
		{
			// Example: WriteGeneralEntry("Started", IFWLogPriority.Medium) prints
			// "[<time>][General][Medium] Started", with the priority taken from the enum name.
			if (!HasToLogGeneralInfos) return;

			// DateTime.Now is already local, so ToLocalTime leaves it unchanged; the timestamp
			// format follows the current culture.
			Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[General][" + priority.ToString() + "] " + message);
		}

		public void WriteDebugEntry(string message, IFWLogPriority priority)
		{
			if (!HasToLogDebugInfos) return;

			Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[Debug][" + priority.ToString() + "] " + message);
		}

		public void WriteWarningEntry(string message, IFWLogPriority priority)
		{
			if (!HasToLogWarnings) return;

            Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[Warning][" + priority.ToString() + "] " + message);
		}

		public void WriteErrorEntry(string message, IFWLogPriority priority)
		{
			if (!HasToLogErrors) return;

            Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[Error][" + priority.ToString() + "] " + message);
		}

		public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
		{
			if (!HasToLogErrors) return;

            Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[Error][" + priority.ToString() + "] " + message);
			// The cause line appears only for a non-null exception. "caused by" runs into the
			// message with no space, and the stack trace follows after a CRLF.
			if (ex != null) Console.WriteLine("[" + DateTime.Now.ToLocalTime() + "]" + "[Error][" + priority.ToString() + "] " + "caused by" + ex.Message + "\r\n" + ex.StackTrace);
		}
		#endregion

		#region Member variables
		/// <summary>
		/// Because each flag starts true, every level prints until a caller clears its flag.
		/// </summary>
		private bool m_bHasToLogWarnings = true;
		private bool m_bHasToLogErrors = true;
		private bool m_bHasToLogDebugInfos = true;
		private bool m_bHasToLogGeneralInfos = true;

		private const string c_strGENERAL_LOGS = "General";
		private const string c_strWARNING_LOGS = "Warning";
		private const string c_strDEBUG_LOGS = "Debug";
		private const string c_strERROR_LOGS = "Error";
		#endregion
	}
}

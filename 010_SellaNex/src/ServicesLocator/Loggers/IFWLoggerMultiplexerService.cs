/*
 * Fans each log call out to every registered logger in registration order. A single lock on the
 * logger list guards adding, removing and every write. Writes from different threads are therefore
 * serialized, and the list cannot change during a loop run from another thread. When a logger
 * throws, its exception message goes to the console and the loop continues, so one failing logger
 * does not stop the rest.
 */
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Loggers
{
	public class IFWLoggerMultiplexerService : IIFWLoggerService
	{
		#region Public methods
		/// <summary>
		/// Duplicates are accepted, so a logger added twice gets each entry twice, and RemoveLogger
		/// drops only its first occurrence.
		/// </summary>
		public void AddLogger(IIFWLoggerService refLogger)
		{
			lock (m_refLoggers)
			{
				m_refLoggers.Add(refLogger);
			}
		}

		public void RemoveLogger(IIFWLoggerService refLogger)
		{
			lock (m_refLoggers)
			{
				m_refLoggers.Remove(refLogger);
			}
		}

		public void WriteGeneralEntry(string message, IFWLogPriority priority)
		{
			lock (m_refLoggers)
			{
				foreach (IIFWLoggerService refLogger in m_refLoggers)
				{
					try
					{
						refLogger.WriteGeneralEntry(message, priority);
					}
					catch (Exception ex)
					{
						// Only the exception message is printed; its stack trace is dropped.
						Console.WriteLine("IFWLoggerMultiplexerService: " + ex.Message);
					}
				}
			}
		}

		public void WriteDebugEntry(string message, IFWLogPriority priority)
		{
			lock (m_refLoggers)
			{
				foreach (IIFWLoggerService refLogger in m_refLoggers)
				{
					try
					{
						refLogger.WriteDebugEntry(message, priority);
					}
					catch (Exception ex)
					{
						Console.WriteLine("IFWLoggerMultiplexerService: " + ex.Message);
					}
				}
			}
		}

		public void WriteWarningEntry(string message, IFWLogPriority priority)
		{
			lock (m_refLoggers)
			{
				foreach (IIFWLoggerService refLogger in m_refLoggers)
				{
					try
					{
						refLogger.WriteWarningEntry(message, priority);
					}
					catch (Exception ex)
					{
						Console.WriteLine("IFWLoggerMultiplexerService: " + ex.Message);
					}
				}
			}
		}

		public void WriteErrorEntry(string message, IFWLogPriority priority)
		{
			lock (m_refLoggers)
			{
				foreach (IIFWLoggerService refLogger in m_refLoggers)
				{
					try
					{
						refLogger.WriteErrorEntry(message, priority);
					}
					catch (Exception ex)
					{
						Console.WriteLine("IFWLoggerMultiplexerService: " + ex.Message);
					}
				}
			}
		}

		public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
		{
			lock (m_refLoggers)
			{
				foreach (IIFWLoggerService refLogger in m_refLoggers)
				{
					try
					{
						refLogger.WriteErrorEntry(message, priority, ex);
					}
					catch (Exception exc)
					{
						Console.WriteLine("IFWLoggerMultiplexerService: " + exc.Message);
					}
				}
			}
		}
		#endregion

		#region Private members
		/// <summary>
		/// The list is also the lock object, so subclasses that touch it must lock on it too.
		/// </summary>
		protected List<IIFWLoggerService> m_refLoggers = new List<IIFWLoggerService>();
		#endregion
	}
}

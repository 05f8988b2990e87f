using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Helpers
{
	// Static helper class which provides a default implementation to call the Logger Service
	public static class IFWLoggerHelper
	{
		/// <summary>
		/// Write a general log entry.
		/// </summary>
		/// <param name="refServicesLocator">The Services Locator to use, or null if the default one has to be used.</param>
		/// <param name="message">The message to log</param>
		/// <param name="priority">The log entry priority. Default is IFWLogPriority.Medium</param>
		public static void WriteGeneralEntry(this IIFWServicesLocator refServicesLocator, string message, IFWLogPriority priority = IFWLogPriority.Medium)
		{
			// When a locator with a logger service is given, the resolved logger replaces the
			// cached one for this call and every later call. Passing null reuses the last logger
			// resolved by any caller.
			if (refServicesLocator != null && refServicesLocator.HasService<IIFWLoggerService>()) s_refLoggerService = refServicesLocator.Resolve<IIFWLoggerService>();

			// No logger has been resolved yet, so the entry is dropped without error.
			if (s_refLoggerService != null)
			{
				s_refLoggerService.WriteGeneralEntry(message, priority);
			}
		}

		/// <summary>
		/// Write a debug log entry (which do not contains sensible information about the Sellanex FrameWork behaviors or logic).
		/// </summary>
		/// <param name="refServicesLocator">The Services Locator to use, or null if the default one has to be used.</param>
		/// <param name="message">The message to log</param>
		/// <param name="priority">The log entry priority. Default is IFWLogPriority.Medium</param>
		public static void WriteDebugEntry(this IIFWServicesLocator refServicesLocator, string message, IFWLogPriority priority = IFWLogPriority.Medium)
		{
			// Same caching rule as WriteGeneralEntry: a non-null locator with a logger updates the
			// shared static logger.
			if (refServicesLocator != null && refServicesLocator.HasService<IIFWLoggerService>()) s_refLoggerService = refServicesLocator.Resolve<IIFWLoggerService>();

			if (s_refLoggerService != null)
			{
				s_refLoggerService.WriteDebugEntry(message, priority);
			}
		}

		/// <summary>
		/// Write a warning log entry.
		/// </summary>
		/// <param name="refServicesLocator">The Services Locator to use, or null if the default one has to be used.</param>
		/// <param name="message">The message to log</param>
		/// <param name="priority">The log entry priority. Default is IFWLogPriority.Medium</param>
		public static void WriteWarningEntry(this IIFWServicesLocator refServicesLocator, string message, IFWLogPriority priority = IFWLogPriority.Medium)
		{
			// Same caching rule as WriteGeneralEntry, so a null locator falls back to the last
			// resolved logger.
			if (refServicesLocator != null && refServicesLocator.HasService<IIFWLoggerService>()) s_refLoggerService = refServicesLocator.Resolve<IIFWLoggerService>();

			if (s_refLoggerService != null)
			{
				s_refLoggerService.WriteWarningEntry(message, priority);
			}
		}

		/// <summary>
		/// Write a error log entry.
		/// </summary>
		/// <param name="refServicesLocator">The Services Locator to use, or null if the default one has to be used.</param>
		/// <param name="message">The message to log</param>
		/// <param name="priority">The log entry priority. Default is IFWLogPriority.Medium</param>
		public static void WriteErrorEntry(this IIFWServicesLocator refServicesLocator, string message, IFWLogPriority priority = IFWLogPriority.Medium)
		{
			// Same caching rule as WriteGeneralEntry.
			if (refServicesLocator != null && refServicesLocator.HasService<IIFWLoggerService>()) s_refLoggerService = refServicesLocator.Resolve<IIFWLoggerService>();

			if (s_refLoggerService != null)
			{
				s_refLoggerService.WriteErrorEntry(message, priority);
			}
		}

		/// <summary>
		/// Write a error log entry.
		/// </summary>
		/// <param name="refServicesLocator">The Services Locator to use, or null if the default one has to be used.</param>
		/// <param name="message">The message to log</param>
		/// <param name="ex">The exception which caused the error</param>
		/// <param name="priority">The log entry priority. Default is IFWLogPriority.Medium</param>
		public static void WriteErrorEntry(this IIFWServicesLocator refServicesLocator, string message, Exception ex, IFWLogPriority priority = IFWLogPriority.Medium)
		{
			// Same caching rule as WriteGeneralEntry. The exception is passed through as is,
			// possibly null.
			if (refServicesLocator != null && refServicesLocator.HasService<IIFWLoggerService>()) s_refLoggerService = refServicesLocator.Resolve<IIFWLoggerService>();

			if (s_refLoggerService != null)
			{
				s_refLoggerService.WriteErrorEntry(message, priority, ex);
			}
		}

		/// <summary>
		/// Logger shared by all callers of this helper. It stays null until some caller passes a
		/// locator that has a logger service.
		/// </summary>
		private static IIFWLoggerService s_refLoggerService;
	}
}

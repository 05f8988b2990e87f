/*
 * Adapts a Log.ILogger to IStorageProviderLogger by passing each call on unchanged. The Logger
 * getter puts in a DefaultLogger whenever the field is null, so a null from the constructor or
 * setter drops all output instead of throwing.
 */
using System;
using TeldaRio.Interface.Log;

namespace LandeRa
{
	public class StorageProviderLogger: IStorageProviderLogger
	{
        private Log.ILogger _logger = null;
        public Log.ILogger Logger { get { if (_logger == null) _logger = new Log.DefaultLogger(); return _logger; } set { _logger = value; } }

		public StorageProviderLogger(Log.ILogger logger)
		{
            _logger = logger;
		}

		public void Debug(string message)
		{
			Logger.Debug(message);
		}

		public void Info(string message)
		{
			Logger.Info(message);
		}

        public void Warning(string message, Exception ex = null)
		{
            Logger.Warning(message, ex);
		}

        public void Error(string message, Exception ex = null)
		{
            Logger.Error(message, ex);
		}
	}
}

using System;

namespace TeldaRio.Interface.Log
{
    /// <summary>
    /// Interface for providing logging capabilities to the Experience Manager
    /// </summary>
    public interface IStorageProviderLogger
    {
        /// <summary>
        /// Warning and Error take an optional exception; callers may pass only a message.
        /// </summary>
        void Debug(string message);
        void Info(string message);
        void Warning(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
    }
}

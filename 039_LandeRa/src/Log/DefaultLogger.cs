/*
 * Logger that throws away every message and exception. Each method body is empty, so this serves
 * as the do-nothing ILogger.
 */
using System;

namespace LandeRa.Log
{
    public class DefaultLogger : ILogger
    {
        public void Debug(string message)
        {
        }

        public void Info(string message)
        {
        }

        public void Warning(string message, Exception ex = null)
        {
        }

        public void Error(string message, Exception ex = null)
        {
        }
    }
}

/*
 * Logger that discards every message and exception, since each method body is empty. It suits
 * callers that need a logger but want no output.
 */
namespace TeldaRio.Interface.Log
{
    public class DefaultLogger : IStorageProviderLogger
    {
        public void Debug(string message)
        {

        }

        public void Info(string message)
        {
        }

        public void Warning(string message, System.Exception ex = null)
        {
        }

        public void Error(string message, System.Exception ex = null)
        {
        }
    }
}

namespace SellaNex.ServicesLocator.Interfaces.Analytics
{
    /// <summary>
    /// Defines a service to log data in a SimpleAnalyticsServices context
    /// </summary>
    public interface IIFWSimpleAnalyticsServices : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Start an analytics session
        /// </summary>
        void StartSession();

        /// <summary>
        /// Stop the analytics session
        /// </summary>
        void StopSession();

        /// <summary>
        /// GelLogString a triple component analytics log
        /// </summary>
        /// <param name="strSpace">space</param>
        /// <param name="strTarget">target</param>
        /// <param name="strTrigger">trigger</param>
        /// <param name="value">value</param>
        void Log(string strSpace, string strTarget, string strTrigger, string value);

        /// <summary>
        /// GelLogString a simple analytics log
        /// </summary>
        /// <param name="value">value</param>
        void SimpleLog(string value);
    }
}

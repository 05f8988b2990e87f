using System.Collections.Generic;
using Noesis.Javascript;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// The "mail" service of the scripts: mail sent through the vendor's hosted mail service.
    /// That service is not reachable from here, so every send reports an error to the "error"
    /// callback (scripts can send through "smtpMail" instead).
    /// </summary>
    public class IFWMailAsAService
    {
        public static string NAME = "mail";

        private readonly IFWJavaScriptContext m_refContext;

        public IFWMailAsAService(IFWJavaScriptContext context)
        {
            m_refContext = context;
        }

        public void sendMessage(string recipient, string subject, string body, string[] attachments, Dictionary<string, object> callbacks)
        {
            IFWLoggerHelper.WriteWarningEntry(null, "Mail service not available, mail to " + recipient + " not sent", IFWLogPriority.Medium);
            if (callbacks == null || !callbacks.ContainsKey("error"))
                return;
            JavascriptFunction callback = callbacks["error"] as JavascriptFunction;
            if (callback != null && !m_refContext.HasBeenDisposed)
            {
                lock (m_refContext)
                {
                    callback.Call("Mail service not available");
                }
            }
        }
    }
}

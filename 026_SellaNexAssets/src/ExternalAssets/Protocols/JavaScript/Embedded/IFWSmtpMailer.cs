/*
 * Lets scripts send HTML mail over SMTP and hear the outcome through JavaScript callbacks. init
 * must run first to build the SmtpClient, and script sets the sender properties before calling
 * sendMessage. sendMessage checks the total attachment size on the caller's thread, then starts a
 * new thread running DoSendEmail. That thread builds the MailMessage, sends it under a lock, and
 * reports "success" or "error" through CallWithMessage, which skips callbacks once the script
 * context is disposed.
 */
using Noesis.Javascript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Web;
using System.Net;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    public class IFWSmtpMailer
    {
        /// <summary>
        /// Key under which the JavaScript factory registers and looks up this service.
        /// </summary>
        public static string NAME = "smtpMail";

        private SmtpClient m_MailClient;

        /// <summary>
        /// A single SmtpClient is shared by every send thread, so Send calls are serialized through
        /// this lock.
        /// </summary>
        private readonly object m_SendLock = new object();

        private IFWJavaScriptContext m_refContext;

        /// <summary>
        /// Default limit on the combined attachment size, 10485760 bytes (10 MiB), until init
        /// replaces it.
        /// </summary>
        private long m_nMaxAttachmentSize = 10485760L;

        public string UserName { get; set; }

        /// <summary>
        /// Sender address; when null or whitespace, DoSendEmail falls back to UserName.
        /// </summary>
        public string from { get; set; }

        public string displayName { get; set; }

        public string replyTo { get; set; }

        public string displayReplyTo { get; set; }

        public IFWSmtpMailer(IFWJavaScriptContext context) {
            m_refContext = context;
        }

        public void init(string smtpServer, int smtpPort, string userName, string password, int maxAttachmentSize) {
            UserName = userName;
            // The int argument widens to long, so init can set a limit of at most about 2 GB.
            m_nMaxAttachmentSize = maxAttachmentSize;
            m_MailClient = new SmtpClient(smtpServer, smtpPort);
            // SmtpClient.Timeout is in milliseconds, so 180000 allows three minutes per send.
            m_MailClient.Timeout = 180000;
            // Credentials are attached only when a user name is given; otherwise the client sends
            // without authentication.
            if (!String.IsNullOrEmpty(userName)) {
                m_MailClient.Credentials = new NetworkCredential(userName, password);
            }

            // Any port other than 25 turns SSL on, e.g. 587 or 465 gives EnableSsl = true.
            if (smtpPort != 25) {
                // port 25 is not encrypted. Others (465, 587) need ssl.
                m_MailClient.EnableSsl = true;
            }
        }

        public void sendMessage(string recipient, string subject, string body, string[] attachments, Dictionary<string, object> callbacks) {
           

            if (attachments != null && attachments.Length > 0) {
                // check all attachment size
                long totalSize = 0;
                foreach (string attachment in attachments) {
                    try {
                        // An attachment whose size can't be read is logged and adds nothing, e.g.
                        // 4 MB + unreadable + 7 MB gives 11 MB, which exceeds the 10 MiB default.
                        totalSize = totalSize + IFWFileHelper.GetFileSize(new Uri(attachment));
                    } catch(Exception e) {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error computing attachement size of " + attachment, e, IFWLogPriority.Medium);
                    }
                }
                // The send is abandoned here only when an "error" callback was supplied.
                if (totalSize > m_nMaxAttachmentSize && callbacks != null && callbacks.ContainsKey("error")) {
                    JavascriptFunction callback = callbacks["error"] as JavascriptFunction;
                    // This callback runs synchronously on the script's own thread, before any send
                    // thread starts.
                    if (callback != null && !m_refContext.HasBeenDisposed) {
                        callback.Call("mail too big");
                    }
                    return;
                }
            }
            // send in a separate thread to avoid JavaScript engine to freeze
            Thread thread = new Thread(() => DoSendEmail(recipient, subject, body, attachments, callbacks));
            thread.Start();
        }

        private void DoSendEmail(string recipient, string subject, string body, string[] attachments, Dictionary<string, object> callbacks) {
            try {
                // Catches sends made before init, because no client or host exists until then.
                if (m_MailClient == null || m_MailClient.Port <= 0 || String.IsNullOrEmpty(m_MailClient.Host)) {
                    throw new Exception("Mail client has not been initialized : please set the SMTP properties!");
                }
                MailMessage msg = new MailMessage();
                msg.Subject = subject;
                string usedFrom = from;
                if (String.IsNullOrWhiteSpace(usedFrom)) {
                    usedFrom = UserName;
                }
                // Only a null displayName drops the display part; an empty string is still passed
                // to MailAddress.
                msg.From = (displayName != null) ? new MailAddress(usedFrom, displayName) : new MailAddress(usedFrom);
                msg.To.Add(recipient);
                msg.Body = body;
                msg.IsBodyHtml = true;

                if (replyTo != null) {
                    MailAddress replyToAddress = (displayReplyTo != null) ? new MailAddress(replyTo, displayReplyTo) : new MailAddress(replyTo);
                    msg.ReplyToList.Add(replyToAddress);
                }

                if (attachments != null) {
                    foreach (var attach in attachments) {
                        // Escaped, absolute URIs are reduced to their decoded path, so file URIs
                        // become file paths; anything else is used as a plain path.
                        string modifiedUrl = Uri.EscapeUriString(attach);
                        if (Uri.IsWellFormedUriString(modifiedUrl, UriKind.Absolute)) {
                            modifiedUrl = HttpUtility.UrlDecode(new Uri(modifiedUrl).AbsolutePath);
                            msg.Attachments.Add(new Attachment(modifiedUrl));
                        } else {
                            msg.Attachments.Add(new Attachment(attach));
                        }
                    }
                }

                // Sending the mail to the given email
                lock (m_SendLock) {
                    // Send blocks this worker thread, not the script engine.
                    m_MailClient.Send(msg);
                }
                msg.Dispose();

                // Everything is ok
                CallWithMessage(callbacks, "success");

            } catch (Exception e) {
                IFWLoggerHelper.WriteErrorEntry(null, "Error sending mail", e, IFWLogPriority.Medium);

                // Exceptions with an empty message still give the script a non-empty error text.
                CallWithMessage(callbacks, "error", String.IsNullOrEmpty(e.Message) ? "Unknown error" : e.Message);
            }
        }

        /// <summary>
        /// With no message, the callback is called without arguments, as for "success".
        /// </summary>
        private void CallWithMessage(Dictionary<string, object> callbacks, string key, string message = null) {
            if (callbacks == null || !callbacks.ContainsKey(key))
                return;
            JavascriptFunction callback = callbacks[key] as JavascriptFunction;
            if (callback != null && !m_refContext.HasBeenDisposed) {
                // Locking the context keeps callbacks from concurrent send threads from entering
                // the script engine together.
                lock (m_refContext) {
                    if (message != null)
                        callback.Call(message);
                    else
                        callback.Call();
                }
            }
        }


    }
}

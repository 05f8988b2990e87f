namespace CyleRex
{
	using System;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class IFSClient : System.ServiceModel.ClientBase<CyleRex.IIFSServicesClient>, CyleRex.IIFSServicesClient, CyleRex.IIFSServicesHost {
        
        public CyleRex.NetApplications GetApplications(string key, string device) {
            string safeString = string.Format("{0}{1}", key, device );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetApplications(key, device);
        }
        
        public System.IAsyncResult BeginGetApplications(string key, string device, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}", key, device );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetApplications(key, device, callback, asyncState);
        }
        
        public CyleRex.NetApplications EndGetApplications(System.IAsyncResult result) {
            return base.Channel.EndGetApplications(result);
        }
        
        public CyleRex.NetMessagingWindow GetMessageWindow(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version, bool skipMessage) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , userId , licenseId , application , version , skipMessage.ToString()  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetMessageWindow(key, device, userId, licenseId, application, version, skipMessage);
        }
        
        public System.IAsyncResult BeginGetMessageWindow(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version, bool skipMessage, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , userId , licenseId , application , version , skipMessage.ToString()  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetMessageWindow(key, device, userId, licenseId, application, version, skipMessage, callback, asyncState);
        }
        
        public CyleRex.NetMessagingWindow EndGetMessageWindow(System.IAsyncResult result) {
            return base.Channel.EndGetMessageWindow(result);
        }
        
        public CyleRex.NetPain GetPainInfo(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetPainInfo(key, device, userId, licenseId, application, version);
        }
        
        public void ApplicationReportCrash(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrash(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment);
        }
        
        public System.IAsyncResult BeginApplicationReportCrash(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrash(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, callback, asyncState);
        }
        
        public void EndApplicationReportCrash(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrash(result);
        }
        
        public void ApplicationReportCrashV2(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrashV2(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation);
        }
        
        public System.IAsyncResult BeginApplicationReportCrashV2(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrashV2(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, callback, asyncState);
        }
        
        public void EndApplicationReportCrashV2(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrashV2(result);
        }
        
        public void ApplicationReportCrashV3(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrashV3(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx);
        }
        
        public System.IAsyncResult BeginApplicationReportCrashV3(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrashV3(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx, callback, asyncState);
        }
        
        public void EndApplicationReportCrashV3(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrashV3(result);
        }
        
        public void ApplicationReportCrashV4(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrashV4(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx, history);
        }
        
        public System.IAsyncResult BeginApplicationReportCrashV4(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrashV4(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx, history, callback, asyncState);
        }
        
        public void EndApplicationReportCrashV4(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrashV4(result);
        }
        
        public void ApplicationReportCrashV5(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrashV5(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx, history, os, sessionId);
        }
        
        public System.IAsyncResult BeginApplicationReportCrashV5(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrashV5(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, extraInformation, ifx, history, os, sessionId, callback, asyncState);
        }
        
        public void EndApplicationReportCrashV5(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrashV5(result);
        }
        
        public void ApplicationReportCrashV6(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string uniqueCrashId, string crashType, bool automatic, long sessionDuration, string extraInformation, byte[] ifx, string history, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportCrashV6(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, uniqueCrashId, crashType, automatic, sessionDuration, extraInformation, ifx, history, os, sessionId);
        }
        
        public System.IAsyncResult BeginApplicationReportCrashV6(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string uniqueCrashId, string crashType, bool automatic, long sessionDuration, string extraInformation, byte[] ifx, string history, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportCrashV6(key, device, userId, licenseId, application, version, systemVersion, systemArchitecture, exception, email, comment, uniqueCrashId, crashType, automatic, sessionDuration, extraInformation, ifx, history, os, sessionId, callback, asyncState);
        }
        
        public void EndApplicationReportCrashV6(System.IAsyncResult result) {
            base.Channel.EndApplicationReportCrashV6(result);
        }
        
        public void ApplicationReport(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string action, int iValue, string sValue) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReport(key, device, userId, licenseId, application, version, action, iValue, sValue);
        }
        
        public System.IAsyncResult BeginApplicationReport(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string action, int iValue, string sValue, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReport(key, device, userId, licenseId, application, version, action, iValue, sValue, callback, asyncState);
        }
        
        public void EndApplicationReport(System.IAsyncResult result) {
            base.Channel.EndApplicationReport(result);
        }
        
        public void ApplicationReportV2(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string action, int iValue, string sValue, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportV2(key, device, userId, licenseId, application, version, action, iValue, sValue, os, sessionId);
        }
        
        public System.IAsyncResult BeginApplicationReportV2(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, string version, string action, int iValue, string sValue, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginApplicationReportV2(key, device, userId, licenseId, application, version, action, iValue, sValue, os, sessionId, callback, asyncState);
        }
        
        public void EndApplicationReportV2(System.IAsyncResult result) {
            base.Channel.EndApplicationReportV2(result);
        }
        
        public void ApplicationReportWithKeyV2(string key, string device, string apikey, string application, string version, string action, int iValue, string sValue, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}", key , device , apikey , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportWithKeyV2(key, device, apikey, application, version, action, iValue, sValue, os, sessionId);
        }
        
        public void ApplicationReportWebPlayer(string key, string device, System.Nullable<System.Guid> userId, System.Nullable<System.Guid> licenseId, string application, float screen, string model, string brand, string version, string action, int iValue, string sValue, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , !userId.HasValue ? System.Guid.Empty : userId.Value , !licenseId.HasValue ? System.Guid.Empty : licenseId.Value , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.ApplicationReportWebPlayer(key, device, userId, licenseId, application, screen, model, brand, version, action, iValue, sValue, os, sessionId);
        }
        
        public System.Collections.Generic.List<CyleRex.NetCountry> GetCountries(string privateKey) {
            string safeString = string.Format("{0}", privateKey );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetCountries(key);
        }
        
        public bool SetDevice(string key, CyleRex.NetDevice device) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SetDevice(key, device);
        }
        
        public System.IAsyncResult BeginSetDevice(string key, CyleRex.NetDevice device, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginSetDevice(key, device, callback, asyncState);
        }
        
        public bool EndSetDevice(System.IAsyncResult result) {
            return base.Channel.EndSetDevice(result);
        }
        
        public CyleRex.NetUpdateApplications GetUpdateApplications(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, bool isManual) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , userId , LicenseId , application , version , isManual        );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetUpdateApplications(key, device, userId, LicenseId, application, version, isManual);
        }
        
        public System.IAsyncResult BeginGetUpdateApplications(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, bool isManual, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , userId , LicenseId , application , version , isManual        );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetUpdateApplications(key, device, userId, LicenseId, application, version, isManual, callback, asyncState);
        }
        
        public CyleRex.NetUpdateApplications EndGetUpdateApplications(System.IAsyncResult result) {
            return base.Channel.EndGetUpdateApplications(result);
        }
        
        public bool SendEmail(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, System.Collections.Generic.List<System.Tuple<byte[],string,string>> attachments) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}", privateKey , deviceId , deviceName , application , version , licenseId , userId , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SendEmail(key, deviceId, deviceName, application, version, licenseId, userId, from, replyTo, to, cc, bcc, subject, body, isHtml, attachments);
        }
        
        public CyleRex.NetResult SendEmailWithErrors(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, System.Collections.Generic.List<System.Tuple<byte[],string,string>> attachments) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}", privateKey , deviceId , deviceName , application , version , licenseId , userId , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SendEmailWithErrors(key, deviceId, deviceName, application, version, licenseId, userId, from, replyTo, to, cc, bcc, subject, body, isHtml, attachments);
        }
        
        public string EmailDraftCreate(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}", privateKey , deviceId , deviceName , application , version , licenseId , userId , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.EmailDraftCreate(key, deviceId, deviceName, application, version, licenseId, userId, from, replyTo, to, cc, bcc, subject, body, isHtml);
        }
        
        public bool EmailDraftSend(string privateKey, string draftId) {
            string safeString = string.Format("{0}{1}", privateKey , draftId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.EmailDraftSend(key, draftId);
        }
        
        public bool EmailDraftAddAttachment(string privateKey, string draftId, string filename, string contentType, byte[] content) {
            string safeString = string.Format("{0}{1}{2}{3}", privateKey , draftId , filename , contentType  );
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
			string url = string.Format("{0}://{1}/email/add?", Endpoint.Address.Uri.Scheme, Endpoint.Address.Uri.Host );
			url += "key=" + System.Uri.EscapeDataString(key);
			url += "&";
			url += "draftId=" + System.Uri.EscapeDataString(draftId);
			url += "&";
			url += "filename=" + System.Uri.EscapeDataString(filename);
			url += "&";
			url += "contentType=" + System.Uri.EscapeDataString(contentType);
			
			try
			{
				using (System.Net.WebClient wc = new System.Net.WebClient())
				{
					wc.UploadData(url, content);
				}
				return true;
			}
			catch
			{
				return false;
			}
        }
        
        public bool SendEmailV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, System.Collections.Generic.List<System.Tuple<byte[],string,string>> attachments) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}", privateKey , deviceId , deviceName , application , version , licenseId , userId , apiKey , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SendEmailV2(key, deviceId, deviceName, application, version, licenseId, userId, apiKey, from, replyTo, to, cc, bcc, subject, body, isHtml, attachments);
        }
        
        public CyleRex.NetResult SendEmailWithErrorsV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, System.Collections.Generic.List<System.Tuple<byte[],string,string>> attachments) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}", privateKey , deviceId , deviceName , application , version , licenseId , userId , apiKey , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SendEmailWithErrorsV2(key, deviceId, deviceName, application, version, licenseId, userId, apiKey, from, replyTo, to, cc, bcc, subject, body, isHtml, attachments);
        }
        
        public string EmailDraftCreateV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}", privateKey , deviceId , deviceName , application , version , licenseId , userId , apiKey , from, to , replyTo , subject , body  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.EmailDraftCreateV2(key, deviceId, deviceName, application, version, licenseId, userId, apiKey, from, replyTo, to, cc, bcc, subject, body, isHtml);
        }
        
        public bool EmailDraftSendV2(string privateKey, string draftId) {
            string safeString = string.Format("{0}{1}", privateKey , draftId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.EmailDraftSendV2(key, draftId);
        }
        
        public bool EmailDraftAddAttachmentV2(string privateKey, string draftId, string filename, string contentType, byte[] content) {
            string safeString = string.Format("{0}{1}{2}{3}", privateKey , draftId , filename , contentType  );
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
			string url = string.Format("{0}://{1}/email/add?", Endpoint.Address.Uri.Scheme, Endpoint.Address.Uri.Host );
			url += "key=" + System.Uri.EscapeDataString(key);
			url += "&";
			url += "draftId=" + System.Uri.EscapeDataString(draftId);
			url += "&";
			url += "filename=" + System.Uri.EscapeDataString(filename);
			url += "&";
			url += "contentType=" + System.Uri.EscapeDataString(contentType);
			
			try
			{
				using (System.Net.WebClient wc = new System.Net.WebClient())
				{
					wc.UploadData(url, content);
				}
				return true;
			}
			catch
			{
				return false;
			}
        }
        
        public bool LicensePush(string key, byte[] data) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicensePush(key, data);
        }

        [Obsolete]
        public byte[] LicenseActivation(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivation(key, device, deviceName, userId, licenseId, application, version);
        }

        [Obsolete]
        public System.IAsyncResult BeginLicenseActivation(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivation(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        [Obsolete]
        public byte[] EndLicenseActivation(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivation(result);
        }
        
        [Obsolete]
        public byte[] LicenseCheck(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseCheck(key, device, userId, licenseId, application, version);
        }
        
        [Obsolete]
        public System.IAsyncResult BeginLicenseCheck(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseCheck(key, device, userId, licenseId, application, version, callback, asyncState);
        }
        
        [Obsolete]
        public byte[] EndLicenseCheck(System.IAsyncResult result) {
            return base.Channel.EndLicenseCheck(result);
        }
        
        public CyleRex.NetLicense LicenseActivationV2(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivationV2(key, device, deviceName, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseActivationV2(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivationV2(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseActivationV2(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivationV2(result);
        }
        
        public CyleRex.NetLicense LicenseCheckV2(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseCheckV2(key, device, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseCheckV2(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseCheckV2(key, device, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseCheckV2(System.IAsyncResult result) {
            return base.Channel.EndLicenseCheckV2(result);
        }
        
        public CyleRex.NetLicense LicenseRelease(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseRelease(key, device, deviceName, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseRelease(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseRelease(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseRelease(System.IAsyncResult result) {
            return base.Channel.EndLicenseRelease(result);
        }
        
        public CyleRex.NetLicense GetNewFreeLicense(string key, string deviceId, string deviceName, string username, string password) {
            string safeString = string.Format("{0}{1}{2}{3}{4}", key , deviceId , deviceName , username , password  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetNewFreeLicense(key, deviceId, deviceName, username, password);
        }
        
        public System.IAsyncResult BeginGetNewFreeLicense(string key, string deviceId, string deviceName, string username, string password, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}", key , deviceId , deviceName , username , password  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetNewFreeLicense(key, deviceId, deviceName, username, password, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndGetNewFreeLicense(System.IAsyncResult result) {
            return base.Channel.EndGetNewFreeLicense(result);
        }
        
        public CyleRex.NetLicense LicenseActivationV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivationV3(key, device, deviceName, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseActivationV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivationV3(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseActivationV3(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivationV3(result);
        }
        
        public CyleRex.NetLicense LicenseActivationFloatingV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivationFloatingV3(key, device, deviceName, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseActivationFloatingV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivationFloatingV3(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseActivationFloatingV3(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivationFloatingV3(result);
        }
        
        public CyleRex.NetLicense LicenseCheckV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseCheckV3(key, device, deviceName, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginLicenseCheckV3(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseCheckV3(key, device, deviceName, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseCheckV3(System.IAsyncResult result) {
            return base.Channel.EndLicenseCheckV3(result);
        }
        
        public CyleRex.NetLicense LicenseChangeStatus(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, short status) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", key , device , deviceName , userId , licenseId , application , version  , status.ToString()     );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseChangeStatus(key, device, deviceName, userId, licenseId, application, version, status);
        }
        
        public System.IAsyncResult BeginLicenseChangeStatus(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, short status, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", key , device , deviceName , userId , licenseId , application , version  , status.ToString()     );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseChangeStatus(key, device, deviceName, userId, licenseId, application, version, status, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseChangeStatus(System.IAsyncResult result) {
            return base.Channel.EndLicenseChangeStatus(result);
        }
        
        public CyleRex.NetLicense LogIn(string key, string deviceId, string deviceName, string application, string version, string username, string password) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , deviceId , deviceName , application , version , username , password       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogIn(key, deviceId, deviceName, application, version, username, password);
        }
        
        public System.IAsyncResult BeginLogIn(string key, string deviceId, string deviceName, string application, string version, string username, string password, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , deviceId , deviceName , application , version , username , password       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLogIn(key, deviceId, deviceName, application, version, username, password, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLogIn(System.IAsyncResult result) {
            return base.Channel.EndLogIn(result);
        }
        
        public CyleRex.NetLicense LogInV2(string key, string deviceId, string deviceName, string application, string version, string username, string password, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , deviceId , deviceName , application , version , username , password       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogInV2(key, deviceId, deviceName, application, version, username, password, os, sessionId);
        }
        
        public System.IAsyncResult BeginLogInV2(string key, string deviceId, string deviceName, string application, string version, string username, string password, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , deviceId , deviceName , application , version , username , password       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLogInV2(key, deviceId, deviceName, application, version, username, password, os, sessionId, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLogInV2(System.IAsyncResult result) {
            return base.Channel.EndLogInV2(result);
        }
        
        public void LogOutV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.LogOutV2(key, deviceId, deviceName, application, version, licenseId, userId, os, sessionId);
        }
        
        public CyleRex.NetLicense LicenseActivationV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivationV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId);
        }
        
        public System.IAsyncResult BeginLicenseActivationV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivationV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseActivationV4(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivationV4(result);
        }
        
        public CyleRex.NetLicense LicenseActivationFloatingV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseActivationFloatingV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId);
        }
        
        public System.IAsyncResult BeginLicenseActivationFloatingV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseActivationFloatingV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseActivationFloatingV4(System.IAsyncResult result) {
            return base.Channel.EndLicenseActivationFloatingV4(result);
        }
        
        public CyleRex.NetLicense LicenseCheckV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LicenseCheckV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId);
        }
        
        public System.IAsyncResult BeginLicenseCheckV4(string key, string device, string deviceName, System.Guid userId, System.Guid licenseId, string application, string version, string os, System.Nullable<System.Guid> sessionId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", key , device , deviceName , userId , licenseId , application , version      );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLicenseCheckV4(key, device, deviceName, userId, licenseId, application, version, os, sessionId, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLicenseCheckV4(System.IAsyncResult result) {
            return base.Channel.EndLicenseCheckV4(result);
        }
        
        public CyleRex.NetLicense LogInWithAPIKey(string key, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , deviceId , deviceName , application , version , apiKey       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogInWithAPIKey(key, deviceId, deviceName, application, version, os, sessionId, apiKey);
        }

        public CyleRex.NetLicense LogInWithAPIKeyAndShareId(string key, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey, string shareId)
        {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key, deviceId, deviceName, application, version, apiKey);
            key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogInWithAPIKeyAndShareId(key, deviceId, deviceName, application, version, os, sessionId, apiKey, shareId);
        }

        public System.IAsyncResult BeginLogInWithAPIKey(string key, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , deviceId , deviceName , application , version , apiKey       );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginLogInWithAPIKey(key, deviceId, deviceName, application, version, os, sessionId, apiKey, callback, asyncState);
        }
        
        public CyleRex.NetLicense EndLogInWithAPIKey(System.IAsyncResult result) {
            return base.Channel.EndLogInWithAPIKey(result);
        }
        
        public CyleRex.NetDataSets GetDataSets(string key, string device) {
            string safeString = string.Format("{0}{1}", key , device );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDataSets(key, device);
        }
        
        public System.IAsyncResult BeginGetDataSets(string key, string device, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}", key , device );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetDataSets(key, device, callback, asyncState);
        }
        
        public CyleRex.NetDataSets EndGetDataSets(System.IAsyncResult result) {
            return base.Channel.EndGetDataSets(result);
        }
        
        public void DataSetLoaded(string key, string device, string datasetVersionId) {
            string safeString = string.Format("{0}{1}{2}", key , device , datasetVersionId );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.DataSetLoaded(key, device, datasetVersionId);
        }
        
        public void StartDataSetLoad(string key, string device, string datasetVersionId) {
            string safeString = string.Format("{0}{1}{2}", key , device , datasetVersionId );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.StartDataSetLoad(key, device, datasetVersionId);
        }
        
        public string GetInformations(string key) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetInformations(key);
        }

        public System.IAsyncResult BeginGetInformations(string key, System.AsyncCallback callback, object asyncState)
        {
            string safeString = string.Format("{0}", key);
            key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetInformations(key, callback, asyncState);
        }
        
        public string EndGetInformations(System.IAsyncResult result) {
            return base.Channel.EndGetInformations(result);
        }
        
        public CyleRex.NetUpdatePlugins GetUpdatePlugins(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, CyleRex.NetUpdatePlugins plugins) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetUpdatePlugins(key, device, userId, LicenseId, application, version, plugins);
        }
        
        public System.IAsyncResult BeginGetUpdatePlugins(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, CyleRex.NetUpdatePlugins plugins, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetUpdatePlugins(key, device, userId, LicenseId, application, version, plugins, callback, asyncState);
        }
        
        public CyleRex.NetUpdatePlugins EndGetUpdatePlugins(System.IAsyncResult result) {
            return base.Channel.EndGetUpdatePlugins(result);
        }

        public IFSClient()
        {
        }
        
        public IFSClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IFSClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IFSClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IFSClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public CyleRex.NetUpdates GetUpdates(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetUpdates(key, device, userId, LicenseId, application, version);
        }
        
        public System.IAsyncResult BeginGetUpdates(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetUpdates(key, device, userId, LicenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetUpdates EndGetUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetUpdates(result);
        }
        
        public CyleRex.NetUpdates GetManualUpdates(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetManualUpdates(key, device, userId, LicenseId, application, version);
        }
        
        public System.IAsyncResult BeginGetManualUpdates(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetManualUpdates(key, device, userId, LicenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetUpdates EndGetManualUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetManualUpdates(result);
        }
        
        public CyleRex.NetUpdates GetDownloads(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDownloads(key, device, userId, LicenseId, application, version);
        }
        
        public System.IAsyncResult BeginGetDownloads(string key, string device, System.Guid userId, System.Guid LicenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , LicenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetDownloads(key, device, userId, LicenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetUpdates EndGetDownloads(System.IAsyncResult result) {
            return base.Channel.EndGetDownloads(result);
        }
        
        public CyleRex.NetDevice GetDevice(string privateKey, string deviceName) {
            string safeString = string.Format("{0}{1}", privateKey , deviceName  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDevice(key, deviceName);
        }
        
        public System.Collections.Generic.Dictionary<string,string> GetDeviceProperties(string privateKey, string deviceKey) {
            string safeString = string.Format("{0}{1}", privateKey , deviceKey  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDeviceProperties(key, deviceKey);
        }
        
        public bool SetDeviceProperties(string privateKey, string deviceKey, System.Collections.Generic.Dictionary<string,string> dictionary) {
            string safeString = string.Format("{0}{1}", privateKey , deviceKey  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.SetDeviceProperties(key, deviceKey, dictionary);
        }
        
        public bool AddDeviceProperty(string privateKey, string deviceKey, string propertyKey, string propertyValue) {
            string safeString = string.Format("{0}{1}", privateKey , deviceKey  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.AddDeviceProperty(key, deviceKey, propertyKey, propertyValue);
        }
        
        public bool ChangeDevice(string key, System.Guid userId, System.Guid licenseId, string application, string version, string oldDeviceId, string newDeviceId, string deviceName) {
            string safeString = string.Format("{0}{1}{2}{3}{4}", key , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.ChangeDevice(key, userId, licenseId, application, version, oldDeviceId, newDeviceId, deviceName);
        }
        
        public System.Collections.Generic.List<CyleRex.NetMessageBox> GetMessageBoxes(string privateKey, string userId) {
            string safeString = string.Format("{0}{1}", privateKey , userId.ToString()  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetMessageBoxes(key, userId);
        }
        
        public void DeleteMessage(string privateKey, string messageId) {
            string safeString = string.Format("{0}{1}", privateKey , messageId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.DeleteMessage(key, messageId);
        }
        
        public string CreateDraft(string privateKey, CyleRex.NetMessage message) {
            string safeString = string.Format("{0}{1}", privateKey , message.UserId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.CreateDraft(key, message);
        }

        public string CreateDraft2(string privateKey, System.Guid UserId, long CreationDate, System.Nullable<long> ReplyTo, string Kind, System.Collections.Generic.List<CyleRex.NetMessageAddress> To, System.Collections.Generic.List<CyleRex.NetMessageAddress> CC, System.Collections.Generic.List<CyleRex.NetMessageAddress> BCC, string Subject, string Body, bool IsHtml, System.Xml.XmlElement Metadata) {
            CyleRex.NetMessage message = new CyleRex.NetMessage();
            message.UserId = UserId;
            message.CreationDate = CreationDate;
            message.ReplyTo = ReplyTo;
            message.Kind = Kind;
            message.To = To;
            message.CC = CC;
            message.BCC = BCC;
            message.Subject = Subject;
            message.Body = Body;
            message.IsHtml = IsHtml;
            message.Metadata = Metadata;
            string safeString = string.Format("{0}{1}", privateKey , message.UserId );
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.CreateDraft(key, message);
        }
        
        public void SendDraft(string privateKey, string messageId) {
            string safeString = string.Format("{0}{1}", privateKey , messageId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.SendDraft(key, messageId);
        }
        
        public void FlagMessage(string privateKey, string messageId, string flag, bool value) {
            string safeString = string.Format("{0}{1}{2}", privateKey , messageId , flag );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.FlagMessage(key, messageId, flag, value);
        }
        
        public System.Collections.Generic.List<CyleRex.NetMessage> GetMessages(string privateKey, System.Guid userId, string messageBoxName, string newerThan) {
            string safeString = string.Format("{0}{1}", privateKey , userId  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetMessages(key, userId, messageBoxName, newerThan);
        }
        
        public long AddAttachment(System.IO.Stream content) {
            throw new System.Exception("Please call other AddAttachment");
        }
        
        public long AddAttachment(string privateKey, string messageId, string filename, string contentType, System.IO.Stream content) {
            string safeString = string.Format("{0}{1}", privateKey , messageId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
			
			string url = this.Endpoint.Address.Uri.ToString() + "/AddAttachment?";
			url += "key=" + System.Uri.EscapeDataString(key);
			url += "&";
			url += "messageId=" + System.Uri.EscapeDataString(messageId);
			url += "&";
			url += "filename=" + System.Uri.EscapeDataString(filename);
			
			var webRequest = System.Net.WebRequest.Create(url);
			webRequest.Method = "POST";
			webRequest.ContentType = contentType;
			using (var requestStream = webRequest.GetRequestStream())
			{
				content.CopyTo(requestStream);
			}
			using (var response = webRequest.GetResponse())
			{
				var xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(response.GetResponseStream());
				var node = xmlDoc.SelectSingleNode("/*/*");
				return long.Parse(node.InnerText);
			}
        }
        
        public System.IO.Stream GetAttachmentContent(string privateKey, string messageAttachmentId) {
            string safeString = string.Format("{0}{1}", privateKey , messageAttachmentId );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetAttachmentContent(key, messageAttachmentId);
        }
        
        public void SaveExperience(string privateKey, string composerId, System.Guid licenseId, string ifxFile) {
            string safeString = string.Format("{0}{1}", privateKey , licenseId.ToString() );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.SaveExperience(key, composerId, licenseId, ifxFile);
        }
        
        public CyleRex.NetGroups GetGroups(string key) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetGroups(key);
        }
        
        public System.IAsyncResult BeginGetGroups(string key, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}", key );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetGroups(key, callback, asyncState);
        }
        
        public CyleRex.NetGroups EndGetGroups(System.IAsyncResult result) {
            return base.Channel.EndGetGroups(result);
        }
        
        public CyleRex.NetGroup GetGroup(string key, string groupId) {
            string safeString = string.Format("{0}{1}", key , groupId  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetGroup(key, groupId);
        }
        
        public CyleRex.NetStatus GetStatus(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetStatus(key, device, userId, licenseId, application, version);
        }
        
        public System.IAsyncResult BeginGetStatus(string key, string device, System.Guid userId, System.Guid licenseId, string application, string version, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", key , device , userId , licenseId , application , version  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetStatus(key, device, userId, licenseId, application, version, callback, asyncState);
        }
        
        public CyleRex.NetStatus EndGetStatus(System.IAsyncResult result) {
            return base.Channel.EndGetStatus(result);
        }
        
        public CyleRex.NetDeployments GetDeployments(string key, string deviceKey) {
            string safeString = string.Format("{0}{1}", key , deviceKey  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDeployments(key, deviceKey);
        }
        
        public System.IAsyncResult BeginGetDeployments(string key, string deviceKey, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}", key , deviceKey  );
			key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetDeployments(key, deviceKey, callback, asyncState);
        }
        
        public CyleRex.NetDeployments EndGetDeployments(System.IAsyncResult result) {
            return base.Channel.EndGetDeployments(result);
        }
        
        public CyleRex.NetLogOn LogOn(string privateKey, string deviceId, string deviceName, string application, string version, string userName, string pwd) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , userName , pwd       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOn(key, deviceId, deviceName, application, version, userName, pwd);
        }
        
        public CyleRex.NetLogOn LogOnV2(string privateKey, string deviceId, string deviceName, string application, string version, string userName, string pwd, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , userName , pwd       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnV2(key, deviceId, deviceName, application, version, userName, pwd, os, sessionId);
        }
        
        public void LogOut(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            base.Channel.LogOut(key, deviceId, deviceName, application, version, licenseId, userId);
        }
        
        public CyleRex.NetLogOnWithAPIKey LogOnWithAPIKey(string privateKey, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , apiKey       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnWithAPIKey(key, deviceId, deviceName, application, version, os, sessionId, apiKey);
        }
        
        public CyleRex.NetLogOnFull LogOnFull(string privateKey, string deviceId, string deviceName, string application, string version, string userName, string pwd, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , userName , pwd       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFull(key, deviceId, deviceName, application, version, userName, pwd, os, sessionId);
        }
        
        public CyleRex.NetLogOnFull LogOnFullWithAPIKey(string privateKey, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , apiKey       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFullWithAPIKey(key, deviceId, deviceName, application, version, os, sessionId, apiKey);
        }

        public CyleRex.NetLogOnFull LogOnFullWithAPIKeyAndShareId(string privateKey, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey, string shareId)
        {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey, deviceId, deviceName, application, version, apiKey);
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFullWithAPIKeyAndShareId(key, deviceId, deviceName, application, version, os, sessionId, apiKey, shareId);
        }

        public CyleRex.NetLogOnFull CheckLicenseFull(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , licenseId       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.CheckLicenseFull(key, deviceId, deviceName, application, version, licenseId, os, sessionId);
        }
        
        public CyleRex.NetShare GetShare(string privateKey, string deviceId, string deviceName, string application, string version, string os, System.Nullable<System.Guid> sessionId, string shareId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , shareId  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetShare(key, deviceId, deviceName, application, version, os, sessionId, shareId);
        }
        
        public CyleRex.NetDetails GetDetails(string privateKey, System.Guid userId, System.Guid licenseId, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}", privateKey , userId , licenseId  );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetDetails(key, userId, licenseId, sessionId);
        }
        
        public CyleRex.NetLogOnFull LogOnFullV2(string privateKey, string deviceId, string deviceName, string application, float screen, string model, string brand, string version, string userName, string pwd, string os, System.Nullable<System.Guid> sessionId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , userName , pwd       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFullV2(key, deviceId, deviceName, application, screen, model, brand, version, userName, pwd, os, sessionId);
        }
        
        public CyleRex.NetLogOnFull LogOnFullWithAPIKeyV2(string privateKey, string deviceId, string deviceName, string application, float screen, string model, string brand, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , apiKey       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFullWithAPIKeyV2(key, deviceId, deviceName, application, screen, model, brand, version, os, sessionId, apiKey);
        }
        
        public CyleRex.NetLogOnFull LogOnFullWithAPIKeyAndShareIdV2(string privateKey, string deviceId, string deviceName, string application, float screen, string model, string brand, string version, string os, System.Nullable<System.Guid> sessionId, string apiKey, string shareId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}", privateKey , deviceId , deviceName , application , version , apiKey       );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.LogOnFullWithAPIKeyAndShareIdV2(key, deviceId, deviceName, application, screen, model, brand, version, os, sessionId, apiKey, shareId);
        }
        
        public string Welcome() {
            return base.Channel.Welcome();
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperience> GetExperiences(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiences(key, deviceId, deviceName, application, version, licenseId, userId);
        }
        
        public System.IAsyncResult BeginGetExperiences(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiences(key, deviceId, deviceName, application, version, licenseId, userId, callback, asyncState);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperience> EndGetExperiences(System.IAsyncResult result) {
            return base.Channel.EndGetExperiences(result);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperience> GetExperiencesFrom(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", privateKey , deviceId , deviceName , application , version , licenseId , userId , email            );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiencesFrom(key, deviceId, deviceName, application, version, licenseId, userId, email);
        }
        
        public System.IAsyncResult BeginGetExperiencesFrom(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", privateKey , deviceId , deviceName , application , version , licenseId , userId , email            );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiencesFrom(key, deviceId, deviceName, application, version, licenseId, userId, email, callback, asyncState);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperience> EndGetExperiencesFrom(System.IAsyncResult result) {
            return base.Channel.EndGetExperiencesFrom(result);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV2> GetExperiencesV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiencesV2(key, deviceId, deviceName, application, version, licenseId, userId);
        }
        
        public System.IAsyncResult BeginGetExperiencesV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiencesV2(key, deviceId, deviceName, application, version, licenseId, userId, callback, asyncState);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV2> EndGetExperiencesV2(System.IAsyncResult result) {
            return base.Channel.EndGetExperiencesV2(result);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV2> GetExperiencesFromV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", privateKey , deviceId , deviceName , application , version , licenseId , userId , email            );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiencesFromV2(key, deviceId, deviceName, application, version, licenseId, userId, email);
        }
        
        public System.IAsyncResult BeginGetExperiencesFromV2(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", privateKey , deviceId , deviceName , application , version , licenseId , userId , email            );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiencesFromV2(key, deviceId, deviceName, application, version, licenseId, userId, email, callback, asyncState);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV2> EndGetExperiencesFromV2(System.IAsyncResult result) {
            return base.Channel.EndGetExperiencesFromV2(result);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV3> GetExperiencesV3(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiencesV3(key, deviceId, deviceName, application, version, licenseId, userId, kinds);
        }
        
        public System.IAsyncResult BeginGetExperiencesV3(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, System.AsyncCallback callback, object asyncState) {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey , deviceId , deviceName , application , version , licenseId , userId          );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiencesV3(key, deviceId, deviceName, application, version, licenseId, userId, kinds, callback, asyncState);
        }
        
        public System.Collections.Generic.List<CyleRex.NetExperienceV3> EndGetExperiencesV3(System.IAsyncResult result) {
            return base.Channel.EndGetExperiencesV3(result);
        }

        public System.Collections.Generic.List<CyleRex.NetExperienceV4> GetExperiencesV4(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds)
        {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey, deviceId, deviceName, application, version, licenseId, userId);
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetExperiencesV4(key, deviceId, deviceName, application, version, licenseId, userId, kinds);
        }

        public System.IAsyncResult BeginGetExperiencesV4(string privateKey, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, System.AsyncCallback callback, object asyncState)
        {
            string safeString = string.Format("{0}{1}{2}{3}{4}{5}{6}", privateKey, deviceId, deviceName, application, version, licenseId, userId);
            string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.BeginGetExperiencesV4(key, deviceId, deviceName, application, version, licenseId, userId, kinds, callback, asyncState);
        }

        public System.Collections.Generic.List<CyleRex.NetExperienceV4> EndGetExperiencesV4(System.IAsyncResult result)
        {
            return base.Channel.EndGetExperiencesV4(result);
        }
        
        public CyleRex.NetStartUp GetStartUp(string privateKey, string deviceId, string deviceName, string application, string version) {
            string safeString = string.Format("{0}{1}{2}{3}{4}", privateKey , deviceId , deviceName , application , version    );
			string key = CyleRex.KeyHelper.MakePublicKey(safeString);
            return base.Channel.GetStartUp(key, deviceId, deviceName, application, version);
        }
    }
}

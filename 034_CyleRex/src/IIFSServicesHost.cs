/*
 * Declares the WCF service contract that client applications call for application and update
 * listings, messaging and email drafts, usage and crash reports, logon and licensing, device
 * records and data sets. Each operation has an explicit SOAP Action and ReplyAction for
 * message-based endpoints and a WebInvoke route for HTTP endpoints, so the same method can be
 * reached both ways. Most routes read the caller key from the query string and every other
 * argument from a wrapped request body whose element names are the parameter names. Extended forms
 * of an operation are declared as separate numbered operations with their own Action and route,
 * and the older forms stay in the contract beside them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace CyleRex
{
	/// <summary>
	/// No Name or Namespace is given, so the contract name is the interface name and the WCF
	/// default namespace applies to SOAP messages and to the wrapped body elements; renaming the
	/// interface changes what generated clients see.
	/// </summary>
	[ServiceContract]
	public interface IIFSServicesHost
	{
		/// <summary>
		/// Only parameters named in the UriTemplate come from the URL: key is read from the query
		/// string, while device is read from a wrapper element in the POST body named after the
		/// parameter. The NetApplications result is wrapped the same way, so renaming a parameter
		/// or the method changes the wire format.
		/// </summary>
		[OperationContract (Action = "GetApplications", ReplyAction = "GetApplicationsReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/getapplications?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetApplications GetApplications (string key, string device);

		/// <summary>
		/// userId and licenseId are non-nullable Guids, unlike the Guid? arguments of the reporting
		/// operations, so this operation cannot take a null for them; skipMessage is a plain bool
		/// carried in the body.
		/// </summary>
		[OperationContract (Action = "GetMessageWindow", ReplyAction = "GetMessageWindowReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetMessageWindow?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetMessagingWindow GetMessageWindow (string key, string device, Guid userId, Guid licenseId, string application, string version,bool skipMessage);

		/// <summary>
		/// This is the only GET route and one of two operations without a key (AddAttachment is the
		/// other). Bare style sends the returned string as the whole response with no wrapper
		/// element. The template has no leading slash or query, and it resolves relative to the
		/// endpoint address like the slashed templates.
		/// </summary>
		[WebInvoke(UriTemplate = "welcome", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare)]
		[OperationContract(Action = "GetWelcome", ReplyAction = "GetWelcomeReply")]
		string Welcome ();

		/// <summary>
		/// The device is sent as two values here, deviceId and deviceName, where several older
		/// operations take a single device string; the body element names must match these
		/// parameter names exactly.
		/// </summary>
		[OperationContract(Action="GetStartUp", ReplyAction="GetStartUpReply")]
		[WebInvoke(Method="POST", UriTemplate="/getstartup?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetStartUp GetStartUp(string key,string deviceId,string deviceName,string application,string version);


		[OperationContract(Action="GetPainInfo", ReplyAction="GetPainInfoReply")]
		[WebInvoke(Method="POST", UriTemplate="/GetPainInfo?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetPain GetPainInfo(string key,string device,Guid userId,Guid licenseId,string application,string version);


		/// <summary>
		/// The device argument is named deviceKey, so the request body element is deviceKey rather
		/// than device.
		/// </summary>
		[OperationContract (Action = "GetDeployments", ReplyAction = "GetDeploymentsReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetDeployments?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetDeployments GetDeployments(string key,string deviceKey);


		[OperationContract (Action = "GetGroups", ReplyAction = "GetGroupsReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/getgroups?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetGroups GetGroups(string key);

		/// <summary>
		/// groupId is a string rather than a Guid, so deserialization does not check its format;
		/// any parsing happens in the implementation.
		/// </summary>
		[OperationContract (Action = "GetGroup", ReplyAction = "GetGroupReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetGroup?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetGroup GetGroup(string key,string groupId);

		/// <summary>
		/// The ReplyAction ends in Result rather than Reply, as in the other messaging, logon and
		/// email operations; SOAP clients must use exactly these strings, and two operations
		/// sharing an Action would stop the contract from loading.
		/// </summary>
		[OperationContract(Action = "GetMessageBoxes", ReplyAction = "GetMessageBoxesResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetMessageBoxes?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<NetMessageBox> GetMessageBoxes(string key,string userId);


		/// <summary>
		/// The method returns void, but the operation is not marked one-way, so the caller still
		/// waits for an empty reply or a fault after the implementation finishes.
		/// </summary>
		[OperationContract(Action = "DeleteMessage", ReplyAction = "DeleteMessageResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/DeleteMessage?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void DeleteMessage(string key,string messageId);

		/// <summary>
		/// The whole NetMessage travels as one wrapped body element. The template lacks a leading
		/// slash but resolves against the endpoint address like the others, so the route is still
		/// CreateDraft under the base address.
		/// </summary>
		[OperationContract(Action = "CreateDraft", ReplyAction = "CreateDraftResult")]
		[WebInvoke(Method = "POST", UriTemplate = "CreateDraft?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		string CreateDraft(string key,NetMessage message);

		/// <summary>
		/// This is a flattened form of CreateDraft in which the message fields are separate body
		/// arguments whose capitalised names are the wire element names. ReplyTo is long? so it may
		/// be null, CreationDate is a long rather than a DateTime, and Metadata is an XmlElement
		/// carried as raw XML inside the body.
		/// </summary>
		[OperationContract(Action = "CreateDraft2", ReplyAction = "CreateDraftResult2")]
		[WebInvoke(Method = "POST", UriTemplate = "CreateDraft2?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		string CreateDraft2(string key,Guid UserId,long CreationDate,long? ReplyTo,string Kind,
			List<NetMessageAddress> To,List<NetMessageAddress> CC,List<NetMessageAddress> BCC,
			string Subject,string Body, bool IsHtml,System.Xml.XmlElement Metadata);

		[OperationContract(Action = "SendDraft", ReplyAction = "SendDraftResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/SendDraft?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SendDraft(string key,string messageId);
		
		/// <summary>
		/// flag is a free-form string with a bool value, so the contract itself does not restrict
		/// which flag names can be set or cleared.
		/// </summary>
		[OperationContract(Action = "FlagMessage", ReplyAction = "FlagMessageResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/FlagMessage?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void FlagMessage(string key,string messageId,string flag,bool value);

		/// <summary>
		/// newerThan is a string rather than a date type, so its format is agreed between caller
		/// and implementation and is not checked during deserialization.
		/// </summary>
		[OperationContract(Action = "GetMessages", ReplyAction = "GetMessagesResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetMessages?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<NetMessage> GetMessages(string key,Guid userId,string messageBoxName,string newerThan);

		/// <summary>
		/// A Stream parameter must be the entire request body, which is why there is no key in the
		/// template and no other argument. WrappedResponse leaves the request unwrapped so the raw
		/// bytes arrive as the stream, while the long result is still wrapped; adding a second body
		/// parameter would break this mapping.
		/// </summary>
		[OperationContract(Action = "AddAttachment", ReplyAction = "AddAttachmentResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/AddAttachment", BodyStyle = WebMessageBodyStyle.WrappedResponse)]
		long AddAttachment(Stream content);

		/// <summary>
		/// This mirrors AddAttachment: the request is wrapped so key and messageAttachmentId bind
		/// normally, and the response is bare because a returned Stream is written as the raw
		/// response body and cannot be wrapped.
		/// </summary>
		[OperationContract(Action = "GetAttachmentContent", ReplyAction = "GetAttachmentContentResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetAttachmentContent?key={key}", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
		Stream GetAttachmentContent(string key,string messageAttachmentId);

		[OperationContract(Action = "GetInformations", ReplyAction = "GetInformationsReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getinformations?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		string GetInformations(string key);

		/// <summary>
		/// The parameter is spelled LicenseId with a capital L, so the body element is LicenseId;
		/// XML element names are case-sensitive, so callers must match this spelling.
		/// </summary>
		[OperationContract(Action = "GetStatus", ReplyAction = "GetStatusReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getstatus?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetStatus GetStatus(string key, string device, Guid userId, Guid LicenseId, string application, string version);

		/// <summary>
		/// NetUpdatePlugins is both an argument and the result type, so the caller sends a plugin
		/// set in the body and gets back a set of the same shape.
		/// </summary>
		[OperationContract(Action = "GetUpdatePlugins", ReplyAction = "GetUpdatePluginsReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getupdateplugins?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetUpdatePlugins GetUpdatePlugins(string key,string device,Guid userId,Guid LicenseId,string application,string version,NetUpdatePlugins plugins);



		/// <summary>
		/// In the experience operations, licenseId and userId are strings rather than Guids, so
		/// they bind without any Guid parsing.
		/// </summary>
		[OperationContract(Action = "GetExperiences", ReplyAction = "GetExperiencesResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiences?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperience> GetExperiences(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId);
		

		/// <summary>
		/// Takes the same arguments as GetExperiences plus email appended last.
		/// </summary>
		[OperationContract(Action = "GetExperiencesFrom", ReplyAction = "GetExperiencesFromResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiencesFrom?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperience> GetExperiencesFrom(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId,string email);
		
		/// <summary>
		/// Takes the same arguments as GetExperiences, and only the element type of the returned
		/// list changes, so this version differs in output rather than input.
		/// </summary>
		[OperationContract(Action = "GetExperiencesV2", ReplyAction = "GetExperiencesV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiencesV2?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperienceV2> GetExperiencesV2(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId);
		
		
		[OperationContract(Action = "GetExperiencesFromV2", ReplyAction = "GetExperiencesFromV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiencesFromV2?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperienceV2> GetExperiencesFromV2(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId,string email);

		
		/// <summary>
		/// Adds a kinds string to the GetExperiencesV2 arguments. GetExperiencesV4 takes identical
		/// arguments, so V3 and V4 differ only in the list element type they return.
		/// </summary>
		[OperationContract(Action = "GetExperiencesV3", ReplyAction = "GetExperiencesV3Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiencesV3?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperienceV3> GetExperiencesV3(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId,string kinds);
		
		[OperationContract(Action = "GetExperiencesV4", ReplyAction = "GetExperiencesV4Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetExperiencesV4?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		List<NetExperienceV4> GetExperiencesV4(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId,string kinds);

		
		/// <summary>
		/// userId and licenseId are Guid? so a report can be sent without a known user or license.
		/// V2 to V5 each repeat all the earlier arguments in the same order and add new ones at the
		/// end.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrash", ReplyAction = "ApplicationReportCrashReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrash?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrash (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment);
		
		/// <summary>
		/// Adds extraInformation after comment.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrashV2", ReplyAction = "ApplicationReportCrashV2Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrashv2?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrashV2 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment,string extraInformation);
		
		/// <summary>
		/// Adds ifx as a byte array after extraInformation.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrashV3", ReplyAction = "ApplicationReportCrashV3Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrashv3?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrashV3 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment,string extraInformation,byte[] ifx);
		
		/// <summary>
		/// Adds history after ifx.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrashV4", ReplyAction = "ApplicationReportCrashV4Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrashv4?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrashV4 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment,string extraInformation,byte[] ifx,string history);
		
		/// <summary>
		/// A generic event report: action names the event and carries one integer and one string
		/// value. Its route is /report, which differs from the method name.
		/// </summary>
		[OperationContract(Action = "ApplicationReport", ReplyAction = "ApplicationReportReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/report?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReport (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string action,int iValue,string sValue);




		/// <summary>
		/// Adds os and sessionId at the end, the same pair that the V2 logon and V4 license
		/// operations append.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrashV5", ReplyAction = "ApplicationReportCrashV5Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrashv5?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrashV5 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment,string extraInformation,byte[] ifx,string history,string os,Guid? sessionId);

		/// <summary>
		/// uniqueCrashId, crashType, automatic and sessionDuration are inserted after comment
		/// rather than at the end, so this argument list is not V5 with extra items appended. The
		/// contract gives no unit for the long sessionDuration.
		/// </summary>
		[OperationContract(Action = "ApplicationReportCrashV6", ReplyAction = "ApplicationReportCrashV6Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportcrashv6?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportCrashV6 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception,
			string email, string comment, string uniqueCrashId, string crashType, bool automatic,long sessionDuration, string extraInformation, byte[] ifx, string history,string os,Guid? sessionId);

		

		/// <summary>
		/// This is ApplicationReport with os and sessionId appended.
		/// </summary>
		[OperationContract(Action = "ApplicationReportV2", ReplyAction = "ApplicationReportV2Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportv2?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportV2 (string key,string device, Guid? userId, Guid? licenseId, string application, string version, string action,int iValue,string sValue,string os,Guid? sessionId);

		/// <summary>
		/// A single apikey string replaces userId and licenseId. The lower-case spelling makes the
		/// body element apikey, unlike the apiKey element used by the logon and email operations.
		/// </summary>
		[OperationContract(Action = "ApplicationReportWithKeyV2", ReplyAction = "ApplicationReportWithKeyV2Reply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportwithkeyv2?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportWithKeyV2 (string key, string device, string apikey, string application, string version, string action, int iValue, string sValue, string os, Guid? sessionId);

		/// <summary>
		/// Adds screen as a float, plus model and brand, between application and version, the same
		/// placement LogOnFullV2 uses.
		/// </summary>
		[OperationContract(Action = "ApplicationReportWebPlayer", ReplyAction = "ApplicationReportWebPlayerReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/reportwebplayer?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ApplicationReportWebPlayer (string key, string device, Guid? userId, Guid? licenseId, string application, float screen, string model, string brand, string version, string action, int iValue, string sValue, string os, Guid? sessionId);

		/// <summary>
		/// userName and pwd are not in the UriTemplate, so they travel in the request body and not
		/// in the URL query string.
		/// </summary>
		[OperationContract(Action = "LogOn", ReplyAction = "LogOnResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOn?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLogOn LogOn (string key,string deviceId,string deviceName,string application,string version,string userName,string pwd);

		[OperationContract(Action = "LogOnV2", ReplyAction = "LogOnV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnV2?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLogOn LogOnV2 (string key,string deviceId,string deviceName,string application,string version,string userName,string pwd,string os,Guid? sessionId);
		
		/// <summary>
		/// licenseId and userId are strings here, not Guids, so no Guid format check happens during
		/// binding.
		/// </summary>
		[OperationContract(Action = "LogOut", ReplyAction = "LogOutResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOut?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void LogOut(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId);

		/// <summary>
		/// apiKey comes last, after sessionId, and no user name or password is taken.
		/// </summary>
		[OperationContract(Action = "LogOnWithAPIKey", ReplyAction = "LogOnWithAPIKeyResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnWithAPIKey?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnWithAPIKey LogOnWithAPIKey(string key,string deviceId, string deviceName,string application,string version,string os,Guid? sessionId,string apiKey);




		/// <summary>
		/// Takes the same arguments as LogOnV2 but returns NetLogOnFull instead of NetLogOn.
		/// </summary>
		[OperationContract(Action = "LogOnFull", ReplyAction = "LogOnFullResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnFull?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFull(string key,string deviceId, string deviceName,string application,string version,string userName,string pwd,string os,Guid? sessionId);

		[OperationContract(Action = "LogOnFullWithAPIKey", ReplyAction = "LogOnFullWithAPIKeyResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnFullWithAPIKey?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFullWithAPIKey(string key,string deviceId, string deviceName,string application,string version,string os,Guid? sessionId,string apiKey);

		/// <summary>
		/// This is LogOnFullWithAPIKey with shareId appended.
		/// </summary>
		[OperationContract(Action = "LogOnFullWithAPIKeyAndShareId", ReplyAction = "LogOnFullWithAPIKeyAndShareIdResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnFullWithAPIKeyAndShareId?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFullWithAPIKeyAndShareId(string key,string deviceId, string deviceName,string application,string version,string os,Guid? sessionId,string apiKey,string shareId);

		/// <summary>
		/// A licenseId string takes the place of the credentials, and the result is the same
		/// NetLogOnFull type the logon operations return.
		/// </summary>
		[OperationContract(Action = "CheckLicenseFull", ReplyAction = "CheckLicenseFullResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/CheckLicenseFull?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull CheckLicenseFull(string key,string deviceId, string deviceName,string application,string version,string licenseId,string os,Guid? sessionId);

		[OperationContract(Action = "GetShare", ReplyAction = "GetShareResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetShare?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetShare GetShare (string key, string deviceId, string deviceName, string application, string version, string os, Guid? sessionId, string shareId);

		/// <summary>
		/// userId and licenseId must be non-null Guids here, while sessionId may be null.
		/// </summary>
		[OperationContract(Action = "GetDetails", ReplyAction = "GetDetailsResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetDetails?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetDetails GetDetails (string key, Guid userId, Guid licenseId, Guid? sessionId);
	
	
		/// <summary>
		/// Inserts screen, model and brand between application and version, in the same positions
		/// as ApplicationReportWebPlayer.
		/// </summary>
		[OperationContract(Action = "LogOnFullV2", ReplyAction = "LogOnFullV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnFullV2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFullV2(string key,string deviceId, string deviceName,string application,float screen,string model,string brand,string version,string userName,string pwd,string os,Guid? sessionId);


		/// <summary>
		/// The Action, ReplyAction and route use a token that differs from the method name, so
		/// clients reach this operation through that token. Renaming the C# method leaves the wire
		/// name unchanged, while editing the token would cut off existing callers.
		/// </summary>
		[OperationContract(Action = "LodVaXbneBnmqCZHPriD9", ReplyAction = "LodVaXbneBnmqCZHPriD9Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/LodVaXbneBnmqCZHPriD9?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFullWithAPIKeyV2(string key,string deviceId, string deviceName,string application,float screen,string model,string brand,string version,string os,Guid? sessionId,string apiKey);

		/// <summary>
		/// This is LogOnFullWithAPIKeyV2 with shareId appended.
		/// </summary>
		[OperationContract(Action = "LogOnFullWithAPIKeyAndShareIdV2", ReplyAction = "LogOnFullWithAPIKeyAndShareIdV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogOnFullWithAPIKeyAndShareIdV2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLogOnFull LogOnFullWithAPIKeyAndShareIdV2(string key, string deviceId, string deviceName, string application, float screen, string model, string brand, string version, string os, Guid? sessionId, string apiKey,string shareId);




		/// <summary>
		/// GetUpdates, GetManualUpdates and GetDownloads take identical arguments and return
		/// NetUpdates, so only their Action and route tell them apart.
		/// </summary>
		[OperationContract(Action = "GetUpdates", ReplyAction = "GetUpdatesReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getupdates?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetUpdates GetUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version);
		
		[OperationContract(Action = "GetManualUpdates", ReplyAction = "GetManualUpdatesReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getmanualupdates?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetUpdates GetManualUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version);
		
		
		

		[OperationContract(Action = "GetDownloads", ReplyAction = "GetDownloadsReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/getdownloads?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetUpdates GetDownloads(string key, string device, Guid userId, Guid LicenseId, string application, string version);

		/// <summary>
		/// to, cc and bcc are each a single string, so the contract does not enforce how several
		/// recipients are separated. Each attachment is a three-item tuple carried in the body.
		/// </summary>
		[OperationContract(Action = "SendEmail", ReplyAction = "SendEmailResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/SendEmail?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		bool SendEmail (string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, List<Tuple<byte[],string,string>> attachments);

		/// <summary>
		/// Takes the same arguments as SendEmail but returns a NetResult instead of a bool.
		/// </summary>
		[OperationContract(Action = "SendEmailWithErrors", ReplyAction = "SendEmailWithErrorsResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/SendEmailWithErrors?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetResult SendEmailWithErrors (string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, List<Tuple<byte[],string,string>> attachments);

		/// <summary>
		/// Takes the SendEmail arguments without attachments and returns a string; EmailDraftSend
		/// takes only the key and a draftId string.
		/// </summary>
		[OperationContract(Action = "EmailDraftCreate", ReplyAction = "EmailDraftCreateResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/EmailDraftCreate?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		string EmailDraftCreate (string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml);

		[OperationContract(Action = "EmailDraftSend", ReplyAction = "EmailDraftSendResult")]
		[WebInvoke(Method = "POST", UriTemplate = "/EmailDraftSend?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		bool EmailDraftSend(string key, string draftId);

		//Same as Before, but Added Api Key Support
		[OperationContract(Action = "SendEmailV2", ReplyAction = "SendEmailV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/SendEmailV2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		bool SendEmailV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, List<Tuple<byte[], string, string>> attachments);

		/// <summary>
		/// apiKey is inserted after userId, in the same position as in SendEmailV2.
		/// </summary>
		[OperationContract(Action = "SendEmailWithErrorsV2", ReplyAction = "SendEmailWithErrorsV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/SendEmailWithErrorsV2?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetResult SendEmailWithErrorsV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey, string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml, List<Tuple<byte[], string, string>> attachments);

		[OperationContract(Action = "EmailDraftCreateV2", ReplyAction = "EmailDraftCreateV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/EmailDraftCreateV2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		string EmailDraftCreateV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string apiKey,string from, string replyTo, string to, string cc, string bcc, string subject, string body, bool isHtml);

		/// <summary>
		/// Takes the same arguments as EmailDraftSend and differs only in its Action and route.
		/// </summary>
		[OperationContract(Action = "EmailDraftSendV2", ReplyAction = "EmailDraftSendV2Result")]
		[WebInvoke(Method = "POST", UriTemplate = "/EmailDraftSendV2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		bool EmailDraftSendV2(string key, string draftId);

		/// <summary>
		/// Three values come from the query string and only ifxContent from the body. The query
		/// variable named userId fills the licenseId argument, which is a Guid, so that query value
		/// must parse as a Guid before the call is dispatched.
		/// </summary>
		[OperationContract(Action = "SaveExperience",  ReplyAction = "SaveExperienceReply")]
		[WebInvoke(Method = "POST", UriTemplate = "saveexperience?key={key}&composerId={composerId}&userId={licenseId}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SaveExperience(string key, string composerId, Guid licenseId,string ifxContent);

		/// <summary>
		/// A single route with an isManual flag, where GetUpdates and GetManualUpdates use two
		/// separate routes.
		/// </summary>
		[OperationContract(Action = "GetUpdateApplications", ReplyAction = "GetUpdateApplicationsReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/GetUpdateApplications?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetUpdateApplications GetUpdateApplications(string key, string device, Guid userId, Guid LicenseId, string application, string version,bool isManual);

		/// <summary>
		/// The whole NetDevice is sent as one wrapped body element, and the bool result reports the
		/// outcome.
		/// </summary>
		[OperationContract(Action = "SetDevice", ReplyAction = "SetDeviceReply")]
		[WebInvoke(Method="POST",UriTemplate="/setdevice?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		bool SetDevice(string key, NetDevice device);

		[OperationContract(Action = "GetDevice", ReplyAction = "GetDeviceResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetDevice?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetDevice GetDevice(string key,string deviceName);

		/// <summary>
		/// The data contract serializers send a dictionary as a list of key/value entries rather
		/// than as a plain object, so clients must read and write that shape.
		/// </summary>
		[OperationContract(Action = "GetDeviceProperties", ReplyAction = "GetDevicePropertiesResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetDeviceProperties?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		Dictionary<string,string> GetDeviceProperties(string key, string deviceKey);

		/// <summary>
		/// Sends an entire dictionary in one call, while AddDeviceProperty sends a single key and
		/// value pair for the same deviceKey.
		/// </summary>
		[OperationContract(Action = "SetDeviceProperties", ReplyAction = "SetDevicePropertiesResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/SetDeviceProperties?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		bool SetDeviceProperties(string key, string deviceKey, Dictionary<string,string> dictionary);

		[OperationContract(Action = "AddDeviceProperty", ReplyAction = "AddDevicePropertyResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/AddDeviceProperty?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		bool AddDeviceProperty(string key, string deviceKey, string propertyKey, string propertyValue);

		/// <summary>
		/// Carries both oldDeviceId and newDeviceId along with a deviceName; UserId and LicenseId
		/// are capitalised, and those spellings are the body element names.
		/// </summary>
		[OperationContract(Action = "ChangeDevice", ReplyAction = "ChangeDeviceResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/ChangeDevice?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		bool ChangeDevice(string key, Guid UserId, Guid LicenseId, string application, string version, string oldDeviceId,string newDeviceId, string deviceName);

		[OperationContract(Action = "GetCountries", ReplyAction = "GetCountriesResult")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetCountries?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<NetCountry> GetCountries(string key);

		/// <summary>
		/// The license payload is an opaque byte array in the body, and the contract does not
		/// describe its layout.
		/// </summary>
		[OperationContract(Action = "LicensePush", ReplyAction = "LicensePushReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/licensepush?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		bool LicensePush(string key, byte[] data);

		/// <summary>
		/// Returns raw bytes on the /activation route; the V2 and later activation and check
		/// operations return a NetLicense object instead.
		/// </summary>
		[OperationContract(Action = "LicenseActivation", ReplyAction = "LicenseActivationReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/activation?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		byte[] LicenseActivation(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);

		/// <summary>
		/// The route is /check, which differs from the method name; the V2 to V4 checks use
		/// /checkv2, /checkV3 and /checkV4.
		/// </summary>
		[OperationContract(Action="LicenseCheck",ReplyAction="LicenseCheckReply")]
		[WebInvoke(Method="POST",UriTemplate="/check?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		byte[] LicenseCheck(string key,string device,Guid UserId,Guid LicenseId,string application,string version);

		[OperationContract(Action="LicenseActivationV2",ReplyAction="LicenseActivationV2Reply")]
		[WebInvoke(Method="POST",UriTemplate="/activationv2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseActivationV2(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);

		/// <summary>
		/// Takes the same arguments as LicenseCheck but returns NetLicense instead of bytes.
		/// </summary>
		[OperationContract(Action="LicenseCheckV2",ReplyAction="LicenseCheckV2Reply")]
		[WebInvoke(Method="POST",UriTemplate="/checkv2?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseCheckV2(string key,string device,Guid UserId,Guid LicenseId,string application,string version);

		[OperationContract(Action = "LicenseRelease", ReplyAction = "LicenseReleaseReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/release?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseRelease(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);

		/// <summary>
		/// username and password travel in the body, and no user or license ids are needed.
		/// </summary>
		[OperationContract(Action = "GetNewFreeLicense", ReplyAction = "GetNewFreeLicenseReply")]
		[WebInvoke (Method = "POST", UriTemplate = "/GetNewFreeLicense?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense GetNewFreeLicense(string key,string deviceId,string deviceName,string username, string password);



		/// <summary>
		/// LicenseActivationV3 and LicenseActivationFloatingV3 take identical arguments, so only
		/// their Action and route select between them.
		/// </summary>
		[OperationContract(Action = "LicenseActivationV3", ReplyAction = "LicenseActivationV3Reply")]
		[WebInvoke (Method = "POST", UriTemplate = "/activationV3?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseActivationV3(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);

		[OperationContract(Action = "LicenseActivationFloatingV3", ReplyAction = "LicenseActivationFloatingV3Reply")]
		[WebInvoke (Method = "POST", UriTemplate = "/activationFloatingV3?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseActivationFloatingV3(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);




		/// <summary>
		/// Adds deviceName to the LicenseCheckV2 arguments.
		/// </summary>
		[OperationContract(Action="LicenseCheckV3",ReplyAction="LicenseCheckV3Reply")]
		[WebInvoke(Method="POST",UriTemplate="/checkV3?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseCheckV3(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version);

		/// <summary>
		/// The route is /statusV3, which differs from the method name, and status is a short whose
		/// allowed values the contract does not restrict.
		/// </summary>
		[OperationContract(Action="LicenseChangeStatus",ReplyAction="LicenseChangeStatusReply")]
		[WebInvoke(Method="POST",UriTemplate="/statusV3?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseChangeStatus(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version,short status);
	

		/// <summary>
		/// Unlike LogOn, this returns a NetLicense rather than a NetLogOn.
		/// </summary>
		[OperationContract(Action="LogIn",ReplyAction="LogInReply")]
		[WebInvoke(Method="POST",UriTemplate="/LogIn?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LogIn(string key,string deviceId,string deviceName,string application,string version,string username,string password);

		[OperationContract(Action="LogInV2",ReplyAction="LogInV2Reply")]
		[WebInvoke(Method="POST",UriTemplate="/LogInV2?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LogInV2(string key,string deviceId,string deviceName,string application,string version,string username,string password,string os,Guid? sessionId);




		/// <summary>
		/// This is LicenseActivationV3 with os and sessionId appended; the floating and check V4
		/// operations extend their V3 forms the same way.
		/// </summary>
		[OperationContract(Action="LicenseActivationV4",ReplyAction="LicenseActivationV4Reply")]
		[WebInvoke(Method="POST",UriTemplate="/activationV4?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseActivationV4(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version,string os,Guid? sessionId);

		[OperationContract(Action = "LicenseActivationFloatingV4", ReplyAction = "LicenseActivationFloatingV4Reply")]
		[WebInvoke (Method = "POST", UriTemplate = "/activationFloatingV4?key={key}",
			BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseActivationFloatingV4(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version,string os,Guid? sessionId);




		[OperationContract(Action="LicenseCheckV4",ReplyAction="LicenseCheckV4Reply")]
		[WebInvoke(Method="POST",UriTemplate="/checkV4?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LicenseCheckV4(string key,string device,string deviceName,Guid UserId,Guid LicenseId,string application,string version,string os,Guid? sessionId);

		/// <summary>
		/// This is LogOut with os and sessionId appended.
		/// </summary>
		[OperationContract(Action="LogOutV2",ReplyAction="LogOutV2Result")]
		[WebInvoke(Method="POST",UriTemplate="/LogOutV2?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		void LogOutV2(string key,string deviceId,string deviceName,string application,string version,string licenseId,string userId,string os,Guid? sessionId);



		[OperationContract(Action="LogInWithAPIKey",ReplyAction="LogInWithAPIKeyReply")]
		[WebInvoke(Method="POST",UriTemplate="/LogInWithAPIKey?key={key}",
			BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetLicense LogInWithAPIKey(string key,string deviceId,string deviceName,string application,string version,string os,Guid? sessionId,string apiKey);

		/// <summary>
		/// This is LogInWithAPIKey with shareId appended after apiKey.
		/// </summary>
		[OperationContract(Action = "LogInWithAPIKeyAndShareId",ReplyAction="LogInWithAPIKeyAndShareIdReply")]
		[WebInvoke(Method = "POST", UriTemplate = "/LogInWithAPIKeyAndShareId?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		NetLicense LogInWithAPIKeyAndShareId(string key, string deviceId, string deviceName, string application, string version, string os, Guid? sessionId, string apiKey, string shareId);

		[OperationContract(Action="GetDataSets",ReplyAction="GetDataSetsReply")]
		[WebInvoke(Method="POST",UriTemplate="/getdatasets?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		NetDataSets GetDataSets(string key, string device);

		/// <summary>
		/// DataSetLoaded and StartDataSetLoad take the same device and datasetVersionId strings and
		/// return void, but neither is one-way, so each caller waits for a reply.
		/// </summary>
		[OperationContract(Action="DataSetLoaded",ReplyAction="DataSetLoadedReply")]
		[WebInvoke(Method="POST",UriTemplate="/datasetLoaded?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		void DataSetLoaded(string key, string device,string datasetVersionId);

		[OperationContract(Action="StartDataSetLoad",ReplyAction="StartDataSetLoadReply")]
		[WebInvoke(Method="POST",UriTemplate="/startdatasetload?key={key}",BodyStyle=WebMessageBodyStyle.Wrapped)]
		void StartDataSetLoad(string key, string device,string datasetVersionId);
	}
}

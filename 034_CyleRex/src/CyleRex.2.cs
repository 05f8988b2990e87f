using System;
using System.CodeDom.Compiler;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CyleRex
{    
	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=false, ElementName="Updates")]
	[XmlTypeAttribute(TypeName="Updates")]
	public class NetUpdates
	{
	    [XmlElementAttribute("Update")]
	    public System.Collections.ObjectModel.ObservableCollection<NetUpdate> Updates
	    {
	        get
	        {
	            return this.updates;
	        }
	        set
	        {
	            this.updates = value;
	        }
	    }
	    private System.Collections.ObjectModel.ObservableCollection<NetUpdate> updates;
	}

	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetApplicationType")]
	[XmlTypeAttribute(TypeName="NetApplicationType")]
	public class NetApplicationType
	{
	    public const string PLAYER = "TelveFenPresentationPlayer";
	    public const string COMPOSER = "TelveFenPresentationComposer";
    }

	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetMessagingWindow")]
	[XmlTypeAttribute(TypeName="NetMessagingWindow")]
	public class NetMessagingWindow
	{
	    [XmlElementAttribute(ElementName="ShowMessagingWindow")]
	    private bool showMessagingWindow;
	    [XmlElementAttribute(ElementName="MinDisplayDuration")]
	    private int minDisplayDuration;
	    [XmlElementAttribute(ElementName="MessageUrl")]
	    private string messageUrl;
	    
	    public bool ShowMessagingWindow
	    {
	        get{
	            return showMessagingWindow;
	        }
	        set{
	            showMessagingWindow=value;
	        }
	    }
	    public int MinDisplayDuration
	    {
	        get{
	            return minDisplayDuration;
	        }
	        set{
	            minDisplayDuration=value;
	        }
	    }
	    public string MessageUrl
	    {
	        get{
	            return messageUrl;
	        }
	        set{
	            messageUrl=value;
	        }
	    }
    }
    
	[XmlRootAttribute(Namespace = "", IsNullable = true, ElementName = "Details")]
	[XmlTypeAttribute(TypeName = "Details")]
	public class NetDetails
	{
        /// <summary>
        /// Gets or sets the flag indicating if the operation was successful.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Gets or sets the API key.
        /// </summary>
        public string ApiKey { get; set; }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Gets or sets the error title.
        /// </summary>
        public string ErrorTitle { get; set; }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

	public enum FileStatus
	{
		NotAvailable,
		Downloaded,
		Downloading,
		DownloadFailed,
		BadFormedUri
	}
	public enum FileType
	{
		Application,
		Data
	}
	[ServiceContract]
	public interface IIFSServicesClient : IIFSServicesHost
	{

		[OperationContract(AsyncPattern = true, Action = "GetExperiences", ReplyAction = "GetExperiencesResult")]
		IAsyncResult BeginGetExperiences(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, AsyncCallback callback, object asyncState);

		List<NetExperience> EndGetExperiences(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesFrom", ReplyAction = "GetExperiencesFromResult")]
		IAsyncResult BeginGetExperiencesFrom(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, AsyncCallback callback, object asyncState);

		List<NetExperience> EndGetExperiencesFrom(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV2", ReplyAction = "GetExperiencesV2Result")]
		IAsyncResult BeginGetExperiencesV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, AsyncCallback callback, object asyncState);

		List<NetExperienceV2> EndGetExperiencesV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesFromV2", ReplyAction = "GetExperiencesFromV2Result")]
		IAsyncResult BeginGetExperiencesFromV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, AsyncCallback callback, object asyncState);

		List<NetExperienceV2> EndGetExperiencesFromV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV3", ReplyAction = "GetExperiencesV3Result")]
		IAsyncResult BeginGetExperiencesV3(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, AsyncCallback callback, object asyncState);

		List<NetExperienceV3> EndGetExperiencesV3(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV4", ReplyAction = "GetExperiencesV4Result")]
		IAsyncResult BeginGetExperiencesV4(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, AsyncCallback callback, object asyncState);

		List<NetExperienceV4> EndGetExperiencesV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivation", ReplyAction = "LicenseActivationReply")]
		IAsyncResult BeginLicenseActivation(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		byte[] EndLicenseActivation(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheck", ReplyAction = "LicenseCheckReply")]
		IAsyncResult BeginLicenseCheck(string key, string device, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		byte[] EndLicenseCheck(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivationV2", ReplyAction = "LicenseActivationV2Reply")]
		IAsyncResult BeginLicenseActivationV2(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheckV2", ReplyAction = "LicenseCheckV2Reply")]
		IAsyncResult BeginLicenseCheckV2(string key, string device, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseCheckV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseRelease", ReplyAction = "LicenseReleaseReply")]
		IAsyncResult BeginLicenseRelease(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseRelease(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetNewFreeLicense", ReplyAction = "GetNewFreeLicenseReply")]
        IAsyncResult BeginGetNewFreeLicense(string key, string deviceId, string deviceName, string username, string password, AsyncCallback callback, object asyncState);

        NetLicense EndGetNewFreeLicense(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseActivationV3", ReplyAction = "LicenseActivationV3Reply")]
        IAsyncResult BeginLicenseActivationV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseActivationV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseActivationFloatingV3", ReplyAction = "LicenseActivationFloatingV3Reply")]
        IAsyncResult BeginLicenseActivationFloatingV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseActivationFloatingV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseCheckV3", ReplyAction = "LicenseCheckV3Reply")]
        IAsyncResult BeginLicenseCheckV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseCheckV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseChangeStatus", ReplyAction = "LicenseChangeStatusReply")]
        IAsyncResult BeginLicenseChangeStatus(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, short status, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseChangeStatus(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="LogIn", ReplyAction="LogInReply")]
		IAsyncResult BeginLogIn(string key, string deviceId, string deviceName, string application, string version, string username, string password, AsyncCallback callback, object asyncState);
		
		NetLicense EndLogIn(IAsyncResult result);


        #region ServiceWithStrongTypes
		[OperationContract(AsyncPattern = true, Action = "LicenseActivationV4", ReplyAction = "LicenseActivationV4Reply")]
		IAsyncResult BeginLicenseActivationV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivationFloatingV4", ReplyAction = "LicenseActivationFloatingV4Reply")]
		IAsyncResult BeginLicenseActivationFloatingV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationFloatingV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheckV4", ReplyAction = "LicenseCheckV4Reply")]
		IAsyncResult BeginLicenseCheckV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseCheckV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LogInV2", ReplyAction = "LogInV2Reply")]
		IAsyncResult BeginLogInV2(string key, string deviceId, string deviceName, string application, string version, string username, string password, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);
		
		NetLicense EndLogInV2(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LogInWithAPIKey", ReplyAction = "LogInWithAPIKeyReply")]
        IAsyncResult BeginLogInWithAPIKey(string key, string deviceId, string deviceName, string application, string version, string os, Nullable<Guid> sessionId, string aipKey, AsyncCallback callback, object asyncState);

        NetLicense EndLogInWithAPIKey(IAsyncResult result);
        #endregion


        [OperationContract(AsyncPattern=true, Action="GetGroups", ReplyAction="GetGroupsReply")]
        IAsyncResult BeginGetGroups(string key, AsyncCallback callback, object asyncState);
		
		NetGroups EndGetGroups(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetStatus", ReplyAction="GetStatusReply")]
		IAsyncResult BeginGetStatus(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetStatus EndGetStatus(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="GetUpdateApplications", ReplyAction="GetUpdateApplicationsReply")]
        IAsyncResult BeginGetUpdateApplications(string key, string device, Guid userId, Guid LicenseId, string application, string version, bool isManual, AsyncCallback callback, object asyncState);
		
		NetUpdateApplications EndGetUpdateApplications(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="GetUpdates", ReplyAction="GetUpdatesReply")]
		IAsyncResult BeginGetUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetUpdates EndGetUpdates(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetManualUpdates", ReplyAction = "GetManualUpdatesReply")]
        IAsyncResult BeginGetManualUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetUpdates EndGetManualUpdates(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetDownloads", ReplyAction="GetDownloadsReply")]
		IAsyncResult BeginGetDownloads(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetUpdates EndGetDownloads(IAsyncResult result);
				
        [OperationContract(AsyncPattern = true, Action = "GetUpdatePlugins", ReplyAction = "GetUpdatePluginsReply")]
         IAsyncResult BeginGetUpdatePlugins(string key, string device, Guid userId, Guid LicenseId, string application, string version, NetUpdatePlugins plugins, AsyncCallback callback, object asyncState);
		
		NetUpdatePlugins EndGetUpdatePlugins(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="ApplicationReportCrash", ReplyAction="ApplicationReportCrashReply")]
        IAsyncResult BeginApplicationReportCrash(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrash(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV2", ReplyAction = "ApplicationReportCrashV2Reply")]
		IAsyncResult BeginApplicationReportCrashV2(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV2(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV3", ReplyAction = "ApplicationReportCrashV3Reply")]
				IAsyncResult BeginApplicationReportCrashV3(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV4", ReplyAction = "ApplicationReportCrashV4Reply")]
				IAsyncResult BeginApplicationReportCrashV4(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV4(IAsyncResult result);
		
        [OperationContract(AsyncPattern = true, Action = "ApplicationReport", ReplyAction = "ApplicationReportReply")]
        IAsyncResult BeginApplicationReport(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string action, int iValue, string sValue, AsyncCallback callback, object asyncState);

		void EndApplicationReport(IAsyncResult result);

		#region ServiceWithStrongTypes
		[OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV5", ReplyAction = "ApplicationReportCrashV5Reply")]
		IAsyncResult BeginApplicationReportCrashV5(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV5(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV6", ReplyAction = "ApplicationReportCrashV6Reply")]
		IAsyncResult BeginApplicationReportCrashV6(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string uniqueCrashId, string crashType, bool automatic, long sessionDuration, string extraInformation, byte[] ifx, string history, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV6(IAsyncResult result);
		
		[OperationContract(AsyncPattern = true, Action = "ApplicationReportV2", ReplyAction = "ApplicationReportV2Reply")]
		IAsyncResult BeginApplicationReportV2(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string action, int iValue, string sValue, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportV2(IAsyncResult result);
		#endregion

        [OperationContract(AsyncPattern = true, Action = "GetApplications", ReplyAction = "GetApplicationsReply")]
        IAsyncResult BeginGetApplications(string key, string device, AsyncCallback callback, object asyncState);
		
		NetApplications EndGetApplications(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetDataSets", ReplyAction = "GetDataSetsReply")]
        IAsyncResult BeginGetDataSets(string key, string device, AsyncCallback callback, object asyncState);
		
		NetDataSets EndGetDataSets(IAsyncResult result);

        [OperationContract(AsyncPattern=true, Action="SetDevice", ReplyAction="SetDeviceReply")]
        IAsyncResult BeginSetDevice(string key, NetDevice device, AsyncCallback callback, object asyncState);
		
		bool EndSetDevice(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetMessageWindow", ReplyAction = "GetMessageWindowReply")]
        IAsyncResult BeginGetMessageWindow(string key, string device, Guid userId, Guid licenseId, string application, string version, bool skipMessage, AsyncCallback callback, object asyncState);
		
		NetMessagingWindow EndGetMessageWindow(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetInformations", ReplyAction="GetInformationsReply")]
        IAsyncResult BeginGetInformations(string key, AsyncCallback callback, object asyncState);
		
		string EndGetInformations(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetDeployments", ReplyAction = "GetDeploymentsReply")]
        IAsyncResult BeginGetDeployments(string key, string deviceKey, AsyncCallback callback, object asyncState);

		NetDeployments EndGetDeployments(IAsyncResult result);
    }

    #region Commerce
    [ServiceContract]
    public interface IIFSServicesCommerceHost
    {
		[OperationContract(Action="ActivityStartSession", ReplyAction="ActivityStartSessionReply")]
		[WebInvokeAttribute(UriTemplate="/activitystart?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        Guid ActivityStartSession(string key, string deviceId, DateTime dateUTC, string username, string password, Nullable<Guid> licenceId);

		[OperationContract(Action="ActivityLog", ReplyAction="ActivityLogReply")]
		[WebInvokeAttribute(UriTemplate="/activity?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ActivityLog(string key, Guid sessionId, NetActivity activity);

		[OperationContract(Action="ActivityLogs", ReplyAction="ActivityLogsReply")]
		[WebInvokeAttribute(UriTemplate="/activities?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ActivityLogs(string key, Guid sessionId, List<NetActivity> activities);
    }
    #endregion
}

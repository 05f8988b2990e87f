/*
 * Defines the messages and the WCF service contract for a remote player that polls a host: the
 * player calls Get to fetch a command and calls Set to send back a response. IFSRemotePlayerClient
 * forwards both calls over its channel, but first replaces the caller's key with a Base64 MD5 hash
 * of that key joined with other call arguments. NetRequest carries a device key, a command and an
 * argument. NetResponse extends it with completion, status, error and body fields, and can be
 * built from a request so that it echoes that request's fields. PlayerCommand supplies the command
 * strings, and the status and experience classes describe player state.
 */
using System;
using System.ServiceModel;
using System.Text;
using System.ServiceModel.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace DradeVo
{
    #region Network interface

    // Data exchange types
    [XmlTypeAttribute(TypeName = "Rq")]
    [XmlRootAttribute("Rq", Namespace = "", IsNullable = true)]
    public class NetRequest
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when it
        /// deserializes.
        /// </summary>
        public NetRequest() { }

        /// <summary>
        /// One-letter element names keep the serialized request short; the same pattern is used for
        /// every field here and in NetResponse.
        /// </summary>
        [XmlElement(ElementName = "k")]
        private string deviceKey;

        public string DeviceKey
        {
            get { return deviceKey; }
            set { deviceKey = value; }
        }

        [XmlElement(ElementName = "c")]
        private string command;

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        [XmlElement(ElementName = "a")]
        private string argument;

        public string Argument
        {
            get { return argument; }
            set { argument = value; }
        }
    }

    public class NetPlayerStatus
    {
        public Boolean IsRunning { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StopDate { get; set; }
        public string Version { get; set; }
        public string Experience { get; set; }
        public string Arguments { get; set; }
        public Guid? UserId { get; set; }
        public Guid? LicenseId { get; set; }
        public Boolean IsPollingFast { get; set; }
        public int FastPolling { get; set; }
        public int SlowPolling { get; set; }
        public String Application { get; set; }
        public String OS { get; set; }
    }

    /// <summary>
    /// Adds ExperienceId and keeps every base field, so a V2 status can be passed wherever
    /// NetPlayerStatus is expected.
    /// </summary>
    public class NetPlayerStatusV2 : NetPlayerStatus
    {
        public String ExperienceId { get; set; }
    }

    /// <summary>
    /// A ClientBase proxy: each operation forwards to Channel, which is built from the endpoint
    /// configuration or binding given to the constructor.
    /// </summary>
    public class IFSRemotePlayerClient : ClientBase<IRemotePlayerClient>, IRemotePlayerClient, IRemotePlayerHost
    {

        /// <summary>
        /// Takes the endpoint for IRemotePlayerClient from the application configuration.
        /// </summary>
        public IFSRemotePlayerClient()
        {
        }

        public IFSRemotePlayerClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public IFSRemotePlayerClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public IFSRemotePlayerClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public IFSRemotePlayerClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        
        /// <summary>
        /// The hash input is the six arguments joined with no separator, and null values format as
        /// empty strings. For example, key "abc", deviceKey "d1", null ids, application "app" and
        /// version "1.0" give "abcd1app1.0". Changing any argument changes the key that is sent.
        /// </summary>
        public NetRequest Get(string key, string deviceKey, Guid? userId, Guid? licenseId, String application, String version)
        {
            string templateHashKey = "{0}{1}{2}{3}{4}{5}";
            string hashKey = string.Format(templateHashKey, key, deviceKey, userId, licenseId, application, version);

            // Only the hash replaces the key; deviceKey and the other arguments are still passed
            // unchanged.
            key = KeyHelper.MakePublicKey(hashKey);
            return Channel.Get(key, deviceKey, userId, licenseId, application, version);
        }

        public void Set(string key, string deviceKey, NetResponse response)
        {
            // Set hashes only the key and deviceKey; the response does not affect the sent key.
            string hashKey = string.Format("{0}{1}", key, deviceKey);
            key = KeyHelper.MakePublicKey(hashKey);
            Channel.Set(key, deviceKey, response);
        }

        public string HelloWorld()
        {
            return Channel.HelloWorld();
        }
    }

    public class KeyHelper
    {
        /// <summary>
        /// ASCII encoding turns each non-ASCII character into '?' before hashing. The 16-byte MD5
        /// digest always becomes a 24-character Base64 string ending in "==".
        /// </summary>
        internal static string MakePublicKey(String privateKey)
        {
            var  md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var hashBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(privateKey));
            md5.Dispose();
            return Convert.ToBase64String(hashBytes);
        }
    }

    /// <summary>
    /// String values that are placed in the Command field of a request or response.
    /// </summary>
    public class PlayerCommand
    {
        // Key words
        public const string None = "NONE";
        public const string Waiting = "WAITING";
        public const string Snapshot = "SNAPSHOT";
        public const string Status = "STATUS";
        public const string StatusJson = "STATUS_JSON";
        public const string PollingFast = "POLLING_FAST";
        public const string PollingSlow = "POLLING_SLOW";
        public const string Start = "START";
        public const string Stop = "STOP";
        public const string Restart = "RESTART";
        public const string UpdatePlayer = "UPDATE_PLAYER";
        public const string UpdatePlayerCancel = "UPDATE_PLAYER_CANCEL";
        public const string UpdateExperience = "UPDATE_EXP";
        public const string UpdateExperienceCancel = "UPDATE_EXP_CANCEL";
        public const string CallUrl = "CALLURL";
        public const string Play = "PLAY";
        public const string Scenario = "SCENARIO";
        public const string Experiences = "EXPERIENCES";
        public const string Logs = "LOGS";
        public const string DeleteExperience = "DELETE_EXPERIENCE";
        public const string AgentStatus = "AGENT_STATUS";
        public const string RegisterAgent = "REGISTER_AGENT";
        public const string UnRegisterAgent = "UN_REGISTER_AGENT";
        public const string Dump = "DUMP";
        public const string Hibernate = "HIBERNATE";
        public const string Reboot = "REBOOT";
        public const string Config = "CONFIG";
    }

    public class NetExperience
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsLocal { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastChangeDate { get; set; }
        public string UniqueId { get; set; }
    }

    [XmlTypeAttribute(TypeName = "Rp")]
    [XmlRootAttribute("Rp", Namespace = "", IsNullable = true)]
    public class NetResponse : NetRequest
    {
        public NetResponse()
        { }

        /// <summary>
        /// Copies the device key, command and argument, so the response identifies the request it
        /// answers, and starts it as not completed.
        /// </summary>
        public NetResponse(NetRequest req)
        {
            Argument = req.Argument;
            Command = req.Command;
            DeviceKey = req.DeviceKey;
            IsCompleted = false;
        }

        /// <summary>
        /// IsCompleted is stored under element "i", Status under "s", ErrorCode under "x",
        /// ErrorMessage under "e" and Body under "b"; XmlSerializer writes the byte array as Base64
        /// text.
        /// </summary>
        [XmlElement(ElementName = "i")]
        private bool isCompleted;
        [XmlElement(ElementName = "s")]
        private bool status;
        [XmlElement(ElementName = "x")]
        private int errorCode;
        [XmlElement(ElementName = "e")]
        private string errorMessage;
        [XmlElement(ElementName = "b")]
        private byte[] body;

        public bool IsCompleted
        {
            get { return isCompleted; }
            set { isCompleted = value; }
        }
        public bool Status
        {
            get { return status; }
            set { status = value; }
        }
        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
        public byte[] Body
        {
            get { return body; }
            set { body = value; }
        }
    }

    [ServiceContract]
    public interface IRemotePlayerHost
    {
        /// <summary>
        /// A simple GET endpoint at /helloworld that needs no arguments.
        /// </summary>
        [OperationContract(Action = "HelloWorld", ReplyAction = "HelloWorldResult")]
        [WebGet(UriTemplate = "/helloworld", BodyStyle = WebMessageBodyStyle.Wrapped)]
        string HelloWorld();

        /// <summary>
        /// WebInvoke defaults to POST. The key travels in the query string, and the other
        /// parameters travel in the wrapped body.
        /// </summary>
        [WebInvoke(UriTemplate = "/get?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract(Action = "Get", ReplyAction = "GetResult")]
        NetRequest Get(string key, string device, Guid? userId, Guid? licenseId, String application, String version);

        /// <summary>
        /// Uses the same pattern as Get: the hashed key goes in the query string and the device key
        /// and response go in the body.
        /// </summary>
        [WebInvoke(UriTemplate = "/set?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract(Action = "Set", ReplyAction = "SetResult")]
        void Set(string key, string deviceKey, NetResponse response);
    }

    /// <summary>
    /// Client-side channel contract of IFSRemotePlayerClient: the host's operations.
    /// </summary>
    [ServiceContract]
    public interface IRemotePlayerClient : IRemotePlayerHost
    {
    }

    #endregion
}

// Stands in for Google.Apis.Discovery and Google.Apis.Discovery.Schema of the early Google APIs
// .NET client: a service read from a discovery document (resources, methods, parameters, schemas,
// scopes), built through a replaceable factory so that callers can add their own fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Discovery.Schema;
using Google.Apis.Json;
using Google.Apis.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

namespace Google.Apis.Discovery
{
    public enum DiscoveryVersion
    {
        Version_0_3,
        Version_1_0
    }

    public enum Features
    {
        LegacyDataResponse
    }

    public class Scope
    {
        public string ID { get; set; }
        public string Description { get; set; }
    }

    public interface IResourceContainer
    {
        string Name { get; }
        IDictionary<string, IResource> Resources { get; }
    }

    public interface IResource : IResourceContainer
    {
        Dictionary<string, IMethod> Methods { get; }
        IResource Parent { get; set; }
        /// <summary>Names from the top resource down, joined by dots.</summary>
        string Path { get; }
        bool IsServiceResource { get; }
    }

    public interface IService : IResource
    {
        string Version { get; }
        Uri BaseUri { get; }
        [Obsolete]
        Uri RpcUri { get; }
        string Id { get; }
        string Title { get; }
        IList<string> Labels { get; }
        IList<string> Features { get; }
        IDictionary<string, Scope> Scopes { get; }
        string DocumentationLink { get; }
        string Protocol { get; }
        string Description { get; }
        bool GZipEnabled { get; set; }
        DiscoveryVersion DiscoveryVersion { get; }
        IDictionary<string, ISchema> Schemas { get; }
        IDictionary<string, IParameter> Parameters { get; }
        ISerializer Serializer { get; set; }
        IRequest CreateRequest(string resource, string methodName);
        string SerializeRequest(object obj);
        T DeserializeResponse<T>(IResponse input);
        RequestError DeserializeError(IResponse input);
        bool HasFeature(Features feature);
    }

    public interface IMethod
    {
        string Name { get; }
        string Description { get; }
        string RestPath { get; }
        string HttpMethod { get; }
        string RequestType { get; }
        string ResponseType { get; }
        bool HasBody { get; }
        Dictionary<string, IParameter> Parameters { get; }
        IList<string> ParameterOrder { get; }
    }

    public interface IParameter
    {
        string Name { get; }
        string ValueType { get; }
        /// <summary>Where the value goes: "path" or "query".</summary>
        string ParameterType { get; }
        string Description { get; }
        bool IsRequired { get; }
        object DefaultValue { get; }
        string Minimum { get; }
        string Maximum { get; }
        string Pattern { get; }
        bool IsRepeatable { get; }
        IEnumerable<string> EnumValues { get; }
        IEnumerable<string> EnumValueDescriptions { get; }
    }

    public interface IServiceFactory
    {
        IService CreateService(JsonDictionary discovery, FactoryParameters parameters);
        IResource CreateResource(string name, JsonDictionary dictionary);
        IMethod CreateMethod(string name, JsonDictionary dictionary);
        IParameter CreateParameter(string name, JsonDictionary dictionary);
    }

    /// <summary>Where the service is served: the server address and the base path on it.</summary>
    public class FactoryParameters
    {
        public FactoryParameters(string serverUrl, string basePath = null)
        {
            ServerUrl = serverUrl;
            BasePath = basePath;
        }

        public string ServerUrl { get; set; }
        public string BasePath { get; set; }
    }

    /// <summary>Builds the standard objects; derive from it to build richer ones.</summary>
    public class ServiceFactory : IServiceFactory
    {
        private static readonly ServiceFactory s_Default = new ServiceFactory();

        public static ServiceFactory Default { get { return s_Default; } }

        public virtual IService CreateService(JsonDictionary discovery, FactoryParameters parameters)
        {
            return new ServiceV1_0(this, discovery, parameters);
        }

        public virtual IResource CreateResource(string name, JsonDictionary dictionary)
        {
            return new Resource(this, name, dictionary);
        }

        public virtual IMethod CreateMethod(string name, JsonDictionary dictionary)
        {
            return new Method(this, name, dictionary);
        }

        public virtual IParameter CreateParameter(string name, JsonDictionary dictionary)
        {
            return new Parameter(name, dictionary);
        }
    }

    /// <summary>An object made by a service factory.</summary>
    public abstract class ServiceObject
    {
        protected ServiceObject(IServiceFactory factory)
        {
            Factory = factory;
        }

        public IServiceFactory Factory { get; private set; }

        internal static string GetString(JsonDictionary dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        internal static bool GetBool(JsonDictionary dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) && value is bool && (bool)value;
        }

        internal static JsonDictionary GetDictionary(JsonDictionary dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) ? value as JsonDictionary : null;
        }

        internal static IList<string> GetStrings(JsonDictionary dictionary, string key)
        {
            object value;
            if (dictionary == null || !dictionary.TryGetValue(key, out value) || !(value is IEnumerable<object>))
            {
                return null;
            }
            return ((IEnumerable<object>)value).Select(v => v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToList();
        }

        internal static Dictionary<string, IParameter> CreateParameters(IServiceFactory factory, JsonDictionary dictionary)
        {
            var result = new Dictionary<string, IParameter>();
            JsonDictionary parameters = GetDictionary(dictionary, "parameters");
            if (parameters != null)
            {
                foreach (var pair in parameters)
                {
                    result[pair.Key] = factory.CreateParameter(pair.Key, pair.Value as JsonDictionary ?? new JsonDictionary());
                }
            }
            return result;
        }

        internal static Dictionary<string, IMethod> CreateMethods(IServiceFactory factory, JsonDictionary dictionary)
        {
            var result = new Dictionary<string, IMethod>();
            JsonDictionary methods = GetDictionary(dictionary, "methods");
            if (methods != null)
            {
                foreach (var pair in methods)
                {
                    result[pair.Key] = factory.CreateMethod(pair.Key, pair.Value as JsonDictionary ?? new JsonDictionary());
                }
            }
            return result;
        }

        internal static Dictionary<string, IResource> CreateResources(IServiceFactory factory, JsonDictionary dictionary, IResource parent)
        {
            var result = new Dictionary<string, IResource>();
            JsonDictionary resources = GetDictionary(dictionary, "resources");
            if (resources != null)
            {
                foreach (var pair in resources)
                {
                    IResource resource = factory.CreateResource(pair.Key, pair.Value as JsonDictionary ?? new JsonDictionary());
                    resource.Parent = parent;
                    result[pair.Key] = resource;
                }
            }
            return result;
        }
    }

    /// <summary>A resource of a discovery document: its methods and sub-resources.</summary>
    public class Resource : ServiceObject, IResource
    {
        public Resource(IServiceFactory factory, string name, JsonDictionary dictionary)
            : base(factory)
        {
            Name = name;
            Information = dictionary ?? new JsonDictionary();
            Methods = CreateMethods(factory, Information);
            Resources = CreateResources(factory, Information, this);
        }

        /// <summary>The resource's entries as read.</summary>
        public JsonDictionary Information { get; private set; }

        public string Name { get; protected set; }
        public Dictionary<string, IMethod> Methods { get; protected set; }
        public IDictionary<string, IResource> Resources { get; protected set; }
        public IResource Parent { get; set; }
        public bool IsServiceResource { get { return false; } }

        public string Path
        {
            get
            {
                if (Parent == null || Parent.IsServiceResource || string.IsNullOrEmpty(Parent.Path))
                {
                    return Name;
                }
                return Parent.Path + "." + Name;
            }
        }
    }

    /// <summary>A method of a resource: its HTTP verb, path, parameters, request and response.</summary>
    public class Method : ServiceObject, IMethod
    {
        public Method(IServiceFactory factory, string name, JsonDictionary dictionary)
            : base(factory)
        {
            Name = name;
            Information = dictionary ?? new JsonDictionary();
            Parameters = CreateParameters(factory, Information);
        }

        public JsonDictionary Information { get; private set; }

        public string Name { get; protected set; }
        public string Description { get { return GetString(Information, "description"); } }
        public string RestPath { get { return GetString(Information, "path"); } }
        public string HttpMethod { get { return GetString(Information, "httpMethod"); } }
        public string RequestType { get { return GetTypeName(GetDictionary(Information, "request")); } }
        public string ResponseType { get { return GetTypeName(GetDictionary(Information, "response")); } }
        public bool HasBody { get { return RequestType != null; } }
        public Dictionary<string, IParameter> Parameters { get; protected set; }

        public IList<string> ParameterOrder
        {
            get { return GetStrings(Information, "parameterOrder") ?? GetStrings(Information, "parametersOrder"); }
        }

        private static string GetTypeName(JsonDictionary typeReference)
        {
            return GetString(typeReference, "$ref") ?? GetString(typeReference, "type");
        }
    }

    /// <summary>A parameter of a service or of a method.</summary>
    public class Parameter : IParameter
    {
        public Parameter(string name, JsonDictionary dictionary)
        {
            Name = name;
            Information = dictionary ?? new JsonDictionary();
        }

        public JsonDictionary Information { get; private set; }

        public string Name { get; protected set; }
        public string ValueType { get { return ServiceObject.GetString(Information, "type"); } }
        public string ParameterType { get { return ServiceObject.GetString(Information, "location"); } }
        public string Description { get { return ServiceObject.GetString(Information, "description"); } }
        public bool IsRequired { get { return ServiceObject.GetBool(Information, "required"); } }
        public bool IsRepeatable { get { return ServiceObject.GetBool(Information, "repeatable"); } }
        public string Minimum { get { return ServiceObject.GetString(Information, "minimum"); } }
        public string Maximum { get { return ServiceObject.GetString(Information, "maximum"); } }
        public string Pattern { get { return ServiceObject.GetString(Information, "pattern"); } }
        public IEnumerable<string> EnumValues { get { return ServiceObject.GetStrings(Information, "enum"); } }
        public IEnumerable<string> EnumValueDescriptions { get { return ServiceObject.GetStrings(Information, "enumDescriptions"); } }

        public object DefaultValue
        {
            get
            {
                object value;
                return Information.TryGetValue("default", out value) ? value : null;
            }
        }
    }

    /// <summary>A service read from a discovery document of version 1.0.</summary>
    public class ServiceV1_0 : ServiceObject, IService
    {
        private readonly JsonDictionary m_Information;
        private readonly string m_BasePath;

        public ServiceV1_0(IServiceFactory factory, JsonDictionary discovery, FactoryParameters parameters)
            : base(factory)
        {
            m_Information = discovery ?? new JsonDictionary();
            if (parameters != null)
            {
                ServerUrl = parameters.ServerUrl;
                m_BasePath = parameters.BasePath;
            }
            else
            {
                ServerUrl = GetString(m_Information, "rootUrl") ?? GetString(m_Information, "baseUrl");
                m_BasePath = GetString(m_Information, "servicePath") ?? GetString(m_Information, "basePath");
            }

            Parameters = CreateParameters(factory, m_Information);
            Methods = CreateMethods(factory, m_Information);
            Resources = CreateResources(factory, m_Information, this);
            Schemas = ReadSchemas(GetDictionary(m_Information, "schemas"));
            GZipEnabled = true;
            Serializer = new NewtonsoftJsonSerializer();
        }

        /// <summary>The server address; the service's address is this plus the base path.</summary>
        protected string ServerUrl { get; set; }

        public string Name { get { return GetString(m_Information, "name"); } }
        public string Version { get { return GetString(m_Information, "version"); } }
        public string Id { get { return GetString(m_Information, "id"); } }
        public string Title { get { return GetString(m_Information, "title"); } }
        public string Description { get { return GetString(m_Information, "description"); } }
        public string DocumentationLink { get { return GetString(m_Information, "documentationLink"); } }
        public string Protocol { get { return GetString(m_Information, "protocol"); } }
        public IList<string> Labels { get { return GetStrings(m_Information, "labels"); } }
        public IList<string> Features { get { return GetStrings(m_Information, "features"); } }
        public DiscoveryVersion DiscoveryVersion { get { return DiscoveryVersion.Version_1_0; } }
        public bool GZipEnabled { get; set; }
        public ISerializer Serializer { get; set; }

        public IDictionary<string, IResource> Resources { get; private set; }
        public Dictionary<string, IMethod> Methods { get; private set; }
        public IDictionary<string, IParameter> Parameters { get; private set; }
        public IDictionary<string, ISchema> Schemas { get; private set; }
        public IResource Parent { get; set; }
        public string Path { get { return string.Empty; } }
        public bool IsServiceResource { get { return true; } }

        public Uri BaseUri
        {
            get
            {
                string server = ServerUrl ?? string.Empty;
                string basePath = m_BasePath ?? string.Empty;
                if (server.Length > 0 && basePath.Length > 0)
                {
                    return new Uri(server.TrimEnd('/') + "/" + basePath.TrimStart('/'));
                }
                return new Uri(server.Length > 0 ? server : "http://localhost/" + basePath.TrimStart('/'));
            }
        }

        [Obsolete]
        public Uri RpcUri { get { return new Uri(BaseUri, "rpc"); } }

        public IDictionary<string, Scope> Scopes
        {
            get
            {
                var result = new Dictionary<string, Scope>();
                JsonDictionary scopes = GetDictionary(GetDictionary(GetDictionary(m_Information, "auth"), "oauth2"), "scopes");
                if (scopes != null)
                {
                    foreach (var pair in scopes)
                    {
                        result[pair.Key] = new Scope { ID = pair.Key, Description = GetString(pair.Value as JsonDictionary, "description") };
                    }
                }
                return result;
            }
        }

        public IRequest CreateRequest(string resource, string methodName)
        {
            IResourceContainer container = this;
            if (!string.IsNullOrEmpty(resource))
            {
                foreach (string name in resource.Split('.'))
                {
                    IResource child;
                    if (container.Resources == null || !container.Resources.TryGetValue(name, out child))
                    {
                        throw new ArgumentException("Unknown resource '" + resource + "'.", "resource");
                    }
                    container = child;
                }
            }
            IMethod method;
            if (!((IResource)container).Methods.TryGetValue(methodName, out method))
            {
                throw new ArgumentException("Unknown method '" + methodName + "' in resource '" + resource + "'.", "methodName");
            }
            return new Request(this, method);
        }

        public string SerializeRequest(object obj)
        {
            return Serializer.Serialize(obj);
        }

        public T DeserializeResponse<T>(IResponse input)
        {
            return Serializer.Deserialize<T>(input.ReadToEnd());
        }

        public RequestError DeserializeError(IResponse input)
        {
            var document = Google.Apis.Json.JsonReader.Parse(input.ReadToEnd()) as JsonDictionary;
            JsonDictionary error = GetDictionary(document, "error");
            if (error == null)
            {
                return null;
            }
            int code;
            int.TryParse(GetString(error, "code"), out code);
            return new RequestError { Code = code, Message = GetString(error, "message") };
        }

        public bool HasFeature(Features feature)
        {
            return Features != null && Features.Contains(feature.ToString());
        }

        /// <summary>
        /// Each schema is read with the others at hand, so "$ref" to another schema id resolves
        /// whatever the order; a reference to no known schema stays an empty schema.
        /// </summary>
        private static IDictionary<string, ISchema> ReadSchemas(JsonDictionary schemas)
        {
            var result = new Dictionary<string, ISchema>();
            if (schemas == null)
            {
                return result;
            }
            var resolver = new DocumentSchemaResolver(schemas);
            foreach (var pair in schemas)
            {
                result[pair.Key] = new SchemaImpl(pair.Key, resolver.Resolve(pair.Key));
            }
            return result;
        }

        private class DocumentSchemaResolver : JsonSchemaResolver
        {
            private readonly JsonDictionary m_Schemas;
            private readonly HashSet<string> m_Reading = new HashSet<string>();
            private readonly Dictionary<string, JsonSchema> m_Read = new Dictionary<string, JsonSchema>();

            public DocumentSchemaResolver(JsonDictionary schemas)
            {
                m_Schemas = schemas;
            }

            public JsonSchema Resolve(string name)
            {
                JsonSchema schema;
                if (m_Read.TryGetValue(name, out schema))
                {
                    return schema;
                }
                object raw;
                if (!m_Schemas.TryGetValue(name, out raw) || m_Reading.Contains(name))
                {
                    return null;
                }
                m_Reading.Add(name);
                try
                {
                    var document = raw as JsonDictionary ?? new JsonDictionary();
                    if (!document.ContainsKey("id"))
                    {
                        var named = new JsonDictionary { { "id", name } };
                        foreach (var entry in document)
                        {
                            named[entry.Key] = entry.Value;
                        }
                        document = named;
                    }
                    schema = JsonSchema.Parse(JsonConvert.SerializeObject(document), this);
                }
                finally
                {
                    m_Reading.Remove(name);
                }
                m_Read[name] = schema;
                return schema;
            }

            public override JsonSchema GetSchema(string reference)
            {
                JsonSchema schema = base.GetSchema(reference);
                if (schema != null || m_Reading.Contains(reference))
                {
                    return schema;
                }
                return Resolve(reference) ?? new JsonSchema { Id = reference };
            }
        }
    }
}

namespace Google.Apis.Discovery.Schema
{
    public interface ISchema
    {
        string Name { get; }
        string Id { get; }
        JsonSchema SchemaDetails { get; }
    }

    internal class SchemaImpl : ISchema
    {
        public SchemaImpl(string name, JsonSchema details)
        {
            Name = name;
            Id = details != null && details.Id != null ? details.Id : name;
            SchemaDetails = details;
        }

        public string Name { get; private set; }
        public string Id { get; private set; }
        public JsonSchema SchemaDetails { get; private set; }
    }
}

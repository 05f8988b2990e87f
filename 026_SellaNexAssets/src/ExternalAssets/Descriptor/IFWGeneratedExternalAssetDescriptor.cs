/*
 * Holds a descriptor built in memory rather than read from a served document: protocol code fills
 * its settable properties and adds resources, schemas, methods, parameters and dependencies to the
 * collections the constructor creates. The descriptor also acts as the root resource, so resources
 * hang below it through Parent and their dotted paths stop at it. Every member that would make or
 * decode a request throws NotSupportedException, and the asset summary list is always empty.
 */
using System;
using System.Collections.Generic;
using Google.Apis;
using Google.Apis.Discovery;
using Google.Apis.Discovery.Schema;
using Google.Apis.Requests;
using Newtonsoft.Json.Schema;
using SellaNex.Licensing;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// A descriptor that a protocol builds from a data file (for example one resource and schema
    /// per Excel sheet) so that it can be written as a descriptor document. It is not a served
    /// service: it makes no requests.
    /// </summary>
    public class IFWGeneratedExternalAssetDescriptor : IIFWExternalAssetDescriptor
    {
        /// <summary>
        /// Creates every dictionary and list that builders add to, so they need no null checks;
        /// Labels and Features are not created and stay null until assigned.
        /// </summary>
        public IFWGeneratedExternalAssetDescriptor()
        {
            PropertyValuesDictionnary = new Dictionary<string, object>();
            Resources = new Dictionary<string, IResource>();
            Methods = new Dictionary<string, IMethod>();
            Schemas = new Dictionary<string, ISchema>();
            Parameters = new Dictionary<string, IParameter>();
            Scopes = new Dictionary<string, Scope>();
            Dependencies = new List<Uri>();
            SystemDependencies = new List<IFWExternalDependency>();
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public string Version { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DocumentationLink { get; set; }
        public string Protocol { get; set; }
        public string BasePath { get; set; }
        public Uri BaseUri { get; set; }
        public string Category { get; set; }
        public Uri Source { get; set; }
        public IList<string> Labels { get; set; }
        public IList<string> Features { get; set; }
        public IDictionary<string, Scope> Scopes { get; set; }
        public IDictionary<string, IResource> Resources { get; set; }
        public Dictionary<string, IMethod> Methods { get; set; }
        public IDictionary<string, ISchema> Schemas { get; set; }
        public IDictionary<string, IParameter> Parameters { get; set; }
        public Dictionary<string, object> PropertyValuesDictionnary { get; set; }
        public List<Uri> Dependencies { get; set; }
        public List<IFWExternalDependency> SystemDependencies { get; set; }
        /// <summary>
        /// Not stored: each read returns a fresh result of GetMaximumAvailability.
        /// </summary>
        public IFWAvailabilityInfo AvailabilityInfo { get { return IFWAvailabilityInfo.GetMaximumAvailability(); } }

        public IResource Parent { get; set; }
        /// <summary>
        /// The empty path and the true IsServiceResource below make the descriptor the root
        /// resource: a child resource's Path stops here instead of prefixing it.
        /// </summary>
        public string Path { get { return string.Empty; } }
        public bool IsServiceResource { get { return true; } }
        [Obsolete]
        public Uri RpcUri { get { return null; } }
        public bool GZipEnabled { get; set; }
        /// <summary>
        /// Fixed value that does not depend on the content.
        /// </summary>
        public DiscoveryVersion DiscoveryVersion { get { return DiscoveryVersion.Version_1_0; } }
        public ISerializer Serializer { get; set; }

        public event DescriptorPathEventHandler DescriptorObsoleteNotified;
        public event EventHandler AvailabilityInfoChanged;

        public List<IFWExternalAssetSummary> GetAvailableExternalAssets()
        {
            // A new empty list on each call, so callers may change it without affecting later
            // calls.
            return new List<IFWExternalAssetSummary>();
        }

        public IRequest CreateRequest(string resource, string methodName)
        {
            // This and the next three request members all throw, so callers must not pass a
            // generated descriptor to code that sends requests.
            throw new NotSupportedException("A generated descriptor makes no requests.");
        }

        public string SerializeRequest(object obj)
        {
            throw new NotSupportedException("A generated descriptor makes no requests.");
        }

        public T DeserializeResponse<T>(IResponse input)
        {
            throw new NotSupportedException("A generated descriptor makes no requests.");
        }

        public RequestError DeserializeError(IResponse input)
        {
            throw new NotSupportedException("A generated descriptor makes no requests.");
        }

        public bool HasFeature(Google.Apis.Discovery.Features feature)
        {
            // Matches by the enum member's name against the Features strings; a null Features list
            // means no feature, not an error.
            return Features != null && Features.Contains(feature.ToString());
        }
    }

    /// <summary>
    /// A resource of a generated descriptor.
    /// </summary>
    public class IFWGeneratedExternalAssetResource : IIFWExternalAssetResource
    {
        /// <summary>
        /// Creates the child collections empty; Parent is left null until the resource is attached.
        /// </summary>
        public IFWGeneratedExternalAssetResource()
        {
            Methods = new Dictionary<string, IMethod>();
            Resources = new Dictionary<string, IResource>();
            Events = new Dictionary<string, IFWExternalAssetEvent>();
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public bool IsExternalAsset { get; set; }
        public Dictionary<string, IFWExternalAssetEvent> Events { get; set; }
        public Dictionary<string, IMethod> Methods { get; set; }
        public IDictionary<string, IResource> Resources { get; set; }
        public IResource Parent { get; set; }
        public bool IsServiceResource { get { return false; } }

        public string Path
        {
            // Example: a resource "Orders" whose parent is the descriptor has Path "Orders"; a
            // resource "Lines" whose parent is "Orders" gets "Orders.Lines". A null parent also
            // yields just the name.
            get { return Parent == null || Parent.IsServiceResource ? Name : Parent.Path + "." + Name; }
        }
    }

    /// <summary>
    /// A schema of a generated descriptor.
    /// </summary>
    public class IFWGeneratedSchema : ISchema
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public JsonSchema SchemaDetails { get; set; }
    }
}

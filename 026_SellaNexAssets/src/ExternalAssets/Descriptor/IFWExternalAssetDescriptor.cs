/*
 * Wraps a Google discovery service object and adds descriptor-level behaviour on top: the licence
 * and dependency availability of its source file, dependency lists read from the raw property
 * dictionary, and a set of dynamic type descriptors built from the JSON schemas and resources. The
 * constructor stores the property dictionary and creates the wrapped service, and every IService
 * member then forwards to it. Assigning Source computes availability, attaches a directory watcher
 * that raises DescriptorObsoleteNotified when the file changes or is deleted, and reads
 * dependencies. InitializeTypesFromSchemas must run after construction; it fills DynamicTypes and
 * the external asset summaries that the lookup methods return.
 */
using Google.Apis.Discovery;
using Google.Apis.Discovery.Schema;
using Google.Apis.Json;
using Google.Apis.Requests;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.Common;
using SellaNex.Cryptography;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.Maths;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// Implements IService purely by delegation to wrappedService, and adds descriptor state
    /// derived from PropertyValuesDictionnary: availability, dependencies, dynamic types and
    /// external asset summaries.
    /// </summary>
    public class IFWExternalAssetDescriptor : ServiceObject, IIFWExternalAssetDescriptor, IDisposable
    {
        /// <summary>
        /// Created by reflection in the constructor. Because it comes from an "as IService" cast,
        /// it is null when the created object does not implement IService.
        /// </summary>
        private readonly IService wrappedService;

        /// <summary>
        /// Created empty in the constructor and filled by InitializeTypeFromResource. Summaries are
        /// added for external-asset resources and, on REST protocols, for external-asset methods.
        /// </summary>
        protected List<IFWExternalAssetSummary> m_lstExternalAssetSummaries;
        /// <summary>
        /// Built lazily by the Dependencies getter and rebuilt by the Source setter. Each entry is
        /// an absolute Uri resolved against the source folder.
        /// </summary>
        protected List<Uri> m_lstDependencies;
        /// <summary>
        /// Rebuilt from scratch on every UpdateAvailabilityInfo call and by the lazy
        /// SystemDependencies getter.
        /// </summary>
        protected List<IFWExternalDependency> m_SystemDependencies;

        /// <summary>
        /// Backing field for Source. GetAbsoluteUriForPath reads it through Source, so relative
        /// paths can only be resolved after it is set.
        /// </summary>
        protected Uri m_refSource;
        /// <summary>
        /// Watches the source file's directory, not the file itself. The reference taken with
        /// AddReference is released in DisposeSourceWatcher.
        /// </summary>
        protected IFWFileWatcher m_refSourceWatcher;

        /// <summary>
        /// The original server url, contains parameters to be replaced like {serverIP}
        /// </summary>
        protected string m_sOriginalServerUri;

        #region Public properties

        /// <summary>
        /// Gets the services locator.
        /// </summary>
        /// <value>The services locator.</value>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Gets the dictionnary of properties defined in this descriptor
        /// </summary>
        /// <value>
        ///     The dictionnary of properties
        /// </value>
        public Dictionary<string, object> PropertyValuesDictionnary { get; protected set; }

        /// <summary>
        /// Gets the types which have to be registerd in the dynamic dialog factory.
        /// </summary>
        /// <value>
        /// The dynamic types.
        /// </value>
        public List<IFWTypeDescriptor> DynamicTypes { get; protected set; }

        /// <summary>
        /// The Uri from which this descriptor comes
        /// </summary>
        public Uri Source
        {
            get
            {
                return m_refSource;
            }
            // Does nothing when the same Uri is assigned again. Otherwise the order is: store the
            // value, recompute availability, hook the watcher, then rebuild dependencies. Both the
            // availability and dependency steps read the new source location.
            internal set
            {
                if (m_refSource != value)
                {
                    m_refSource = value;

                    // Must follow the assignment above, because UpdateAvailabilityInfo opens the
                    // signed JSON at m_refSource.LocalPath.
                    UpdateAvailabilityInfo();

                    // Change notifications exist only for file Uris, and only when a file watcher
                    // service is registered. Otherwise DescriptorObsoleteNotified is raised only
                    // through ChangeSource.
                    if (value.IsFile && ServicesLocator.HasService<IIFWFileWatchersService>())
                    {
                        // The watcher covers the whole directory, so its events also fire for
                        // sibling files. OnSourceWatcherEvents filters them by comparing full
                        // paths.
                        m_refSourceWatcher = ServicesLocator.Resolve<IIFWFileWatchersService>()
                            .GetFileWatcher(System.IO.Path.GetDirectoryName(m_refSource.LocalPath));
                        // Paired with RemoveReference in DisposeSourceWatcher, which lets a shared
                        // watcher count how many descriptors still use it.
                        m_refSourceWatcher.AddReference();
                        m_refSourceWatcher.Changed += OnSourceWatcherEvents;
                        m_refSourceWatcher.Deleted += OnSourceWatcherEvents;
                    }

                    // Dependency paths are resolved relative to the folder of the new source, so
                    // this has to run after m_refSource is updated.
                    InitializeDependencies();
                }
            }
        }

        /// <summary>
        /// Recomputes availability in three stages: reset to maximum, let system dependency checks
        /// restrict it, then apply the licence check on the signed source file.
        /// AvailabilityInfoChanged is raised at the end whatever the outcome, including after an
        /// exception.
        /// </summary>
        internal void UpdateAvailabilityInfo()
        {
            // Writes the field directly rather than going through the setter. The setter would
            // Combine with the previous result, whereas this discards any earlier restrictions
            // before re-evaluating.
            _availabilityInfo = IFWAvailabilityInfo.GetMaximumAvailability();

            // Any missing or outdated system dependency assigns AvailabilityInfo through the
            // setter, which combines with the fresh maximum just stored.
            InitializeSystemDependencies();

            // Declared outside the try block so the finally block can dispose it even when
            // construction or the licence check throws.
            IFWSignedJson jsonFile = null;
            try
            {
                jsonFile = new IFWSignedJson(m_refSource.LocalPath);
                // When the licence service reports the edition level "NA", no licence evaluation
                // happens. Availability is then whatever the dependency checks left.
                if(IFWLicenseService.Instance.EditionLevel != "NA")
                {
                    IFWSignatureData signatureData;
                    // Defaults used if no branch below changes them: not available, edition
                    // "ENTERPRISE", error code None.
                    var available = false;
                    var licenseEdition = "ENTERPRISE";
                    IFWAvailabilityErrorCode errorCode = IFWAvailabilityErrorCode.None;

                    // There are three outcomes. A valid signature with data compares editions. A
                    // valid signature without data gives Error_XX_invalidEditionLevel. An unsigned
                    // or invalid document is accepted only when the current level is exactly
                    // "ENTERPRISE". Example: unsigned file under any other level gives
                    // available=false with Error_XX_unsignedDescriptor.
                    if (IFWLicenseService.Instance.CheckSignedDocument(jsonFile, out signatureData))
                    {
                        if (signatureData != null)
                        {
                            // The edition recorded in the result comes from the signature, even
                            // when the descriptor turns out unavailable.
                            licenseEdition = signatureData.LicenseEdition;

                            //Excel bindings always available
                            if (!string.IsNullOrEmpty(Protocol) && Protocol.ToLower() == "excel")
                            {
                                // The protocol comparison is case-insensitive through ToLower, so
                                // "Excel" and "EXCEL" both take this branch, skipping the edition
                                // comparison.
                                available = true;
                            }
                            else
                            {
                                // Availability depends on LicenseEditionLevel.IsIncludedIn, given
                                // the descriptor's signed edition and the running edition level. A
                                // mismatch records Error_XX_invalidEditionLevel.
                                available = LicenseEditionLevel.IsIncludedIn(signatureData.LicenseEdition,
                                    IFWLicenseService.Instance.EditionLevel);
                                if (!available)
                                    errorCode = IFWAvailabilityErrorCode.Error_XX_invalidEditionLevel;
                            }
                        }
                        else
                        {
                            errorCode = IFWAvailabilityErrorCode.Error_XX_invalidEditionLevel;
                        }
                    }
                    else
                    {
                        // String comparison is exact and case-sensitive, so only the literal level
                        // "ENTERPRISE" accepts unsigned descriptors.
                        if (IFWLicenseService.Instance.EditionLevel == "ENTERPRISE")
                        {
                            available = true;
                        }
                        else
                        {
                            errorCode = IFWAvailabilityErrorCode.Error_XX_unsignedDescriptor;
                        }
                    }
                    // Goes through the setter, so the licence result is merged by Combine into the
                    // dependency result rather than replacing it.
                    AvailabilityInfo = new IFWAvailabilityInfo(licenseEdition, available, errorCode, null, null);
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to read IFD signature", e);
                // Any exception while reading or checking the signature marks the descriptor
                // unavailable with Error_XX_failChecking and keeps the exception in the info. The
                // value is merged through the setter like the other results.
                AvailabilityInfo = new IFWAvailabilityInfo("ENTERPRISE", false, IFWAvailabilityErrorCode.Error_XX_failChecking, null, e);
            }
            finally
            {
                // Runs on success and failure alike, releasing the signed JSON file opened above.
                if (jsonFile != null)
                {
                    jsonFile.Dispose();
                }
            }

            // Raised even when the availability did not change, so handlers must tolerate repeated
            // notifications.
            RaiseAvailabilityInfoChanged();
        }

        /// <summary>
        /// Gets the availability information for this descriptor.
        /// </summary>
        public IFWAvailabilityInfo AvailabilityInfo
        {
            get { return _availabilityInfo; }
            // The first value is stored as is. Later values are merged into the existing instance
            // with Combine, mutating it in place, so anyone holding the returned object sees the
            // merged state.
            private set
            {
                if(_availabilityInfo == null)
                    _availabilityInfo = value;
                else
                    _availabilityInfo.Combine(value);
            }
        }
        /// <summary>
        /// Starts at maximum availability, so the getter returns a value even before Source has
        /// been set.
        /// </summary>
        private IFWAvailabilityInfo _availabilityInfo = IFWAvailabilityInfo.GetMaximumAvailability();

        /// <summary>
        /// Gets the value to enabled or disabled compression in webservices requests
        /// </summary>
        public bool UseZipCompression
        {
            // A missing "if.zipCompression" key means true. A present value is converted with
            // ToString and then bool.Parse, so "False" gives false and text other than true or
            // false throws FormatException. Example: no key gives compression on.
            get
            {
                object value;
                return !PropertyValuesDictionnary.TryGetValue("if.zipCompression", out value) || bool.Parse(value.ToString());
            }
        }

        public string Category
        {
            // Returns the raw "if.category" value as text, or null when the key is absent.
            get
            {
                object value;
                if (PropertyValuesDictionnary.TryGetValue("if.category", out value))
                {
                    return value.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the depedencies as a list of URI
        /// </summary>
        /// <value>
        ///     The list of uris
        /// </value>
        public List<Uri> Dependencies
        {
            // Built on first access when the Source setter has not already done so. Resolving
            // relative entries needs Source, since GetAbsoluteUriForPath reads it.
            get
            {
                if (m_lstDependencies == null)
                {
                    InitializeDependencies();
                }
                return m_lstDependencies;
            }
        }

        /// <summary>
        /// Set to true at the start of InitializeDependencies and turned false by any listed file
        /// that does not exist. It stays false by default until that method first runs.
        /// </summary>
        public bool AreDependenciesValid { get; protected set; }

        /// <summary>
        /// Gets the dependencies with version and optionnal error messages/paths
        /// </summary>
        public List<IFWExternalDependency> SystemDependencies
        {
            // The lazy build also re-checks files and versions, which can change AvailabilityInfo
            // as a side effect of reading this property.
            get
            {
                if (m_SystemDependencies == null)
                {
                    InitializeSystemDependencies();
                }
                return m_SystemDependencies;
            }
        }

        /// <summary>
        /// Gets the value that suspends references after n rerequests.
        /// </summary>
        public int RequestDelay
        {
            // Looks up "if.requestDelay" first, then "requestDelay". The value is converted to
            // double with the invariant culture, truncated toward zero, and clamped at 0. Example:
            // "2.9" gives 2, "-5" gives 0. Absent or non-numeric values give 0.
            get
            {
                object minValue;
                if (PropertyValuesDictionnary.TryGetValue("if.requestDelay", out minValue) ||
                    PropertyValuesDictionnary.TryGetValue("requestDelay", out minValue))
                {
                    double val;
                    if (IFWMathHelper.TryConvertToDouble(minValue, out val, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        return Math.Max((int)val, 0);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Same conversion as RequestDelay, but only the "if.jsEngine" key is read, with no
        /// fallback key. Example: 2.0 gives 2, absent gives 0.
        /// </summary>
        public int JavascriptEngineVersion
        {
            get
            {
                object value;
                double val;
                if (PropertyValuesDictionnary.TryGetValue("if.jsEngine", out value))
                {
                    if (IFWMathHelper.TryConvertToDouble(value, out val, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        return Math.Max((int)val, 0);
                    }
                }
                return 0;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Backing delegate for DescriptorObsoleteNotified, updated only through the lock-free
        /// accessors below.
        /// </summary>
        private DescriptorPathEventHandler m_eventDescriptorObsoleteNotified;
        public event DescriptorPathEventHandler DescriptorObsoleteNotified
        {
            // Lock-free subscribe: combine the handler with a snapshot, then publish it only if
            // the field still holds that snapshot. If another thread changed it in between, retry
            // from the value it saw, so no concurrent subscription is lost.
            add
            {
                DescriptorPathEventHandler oldHandler;
                DescriptorPathEventHandler currentHandler = m_eventDescriptorObsoleteNotified;
                do
                {
                    oldHandler = currentHandler;
                    DescriptorPathEventHandler newHandler = (DescriptorPathEventHandler)Delegate.Combine(oldHandler, value);
                    // CompareExchange returns the value that was in the field. When that equals
                    // oldHandler, the swap succeeded and the loop ends.
                    currentHandler = Interlocked.CompareExchange(ref m_eventDescriptorObsoleteNotified, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove. Removing a handler that
            // is not subscribed leaves the list unchanged.
            remove
            {
                DescriptorPathEventHandler oldHandler;
                DescriptorPathEventHandler currentHandler = m_eventDescriptorObsoleteNotified;
                do
                {
                    oldHandler = currentHandler;
                    DescriptorPathEventHandler newHandler = (DescriptorPathEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref m_eventDescriptorObsoleteNotified, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        protected void RaiseDescriptorObsoleteNotified(string strNewDescriptorPath = null)
        {
            // The arguments carry the replacement descriptor path. It is null when the change came
            // from the source file watcher instead of ChangeSource.
            DescriptorPathEventArgs eventArgs = new DescriptorPathEventArgs(strNewDescriptorPath);
            if (m_eventDescriptorObsoleteNotified != null)
            {
                m_eventDescriptorObsoleteNotified(this, eventArgs);
            }
        }

        /// <summary>
        /// Backing delegate for AvailabilityInfoChanged, maintained with the same compare-and-swap
        /// accessors as the obsolete event.
        /// </summary>
        private EventHandler m_AvailabilityInfoChanged;
        public event EventHandler AvailabilityInfoChanged
        {
            // Lock-free subscribe, identical in structure to the DescriptorObsoleteNotified
            // accessor.
            add
            {
                EventHandler oldHandler;
                EventHandler currentHandler = m_AvailabilityInfoChanged;
                do
                {
                    oldHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref m_AvailabilityInfoChanged, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            // Lock-free unsubscribe, using the same retry loop with Delegate.Remove.
            remove
            {
                EventHandler oldHandler;
                EventHandler currentHandler = m_AvailabilityInfoChanged;
                do
                {
                    oldHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref m_AvailabilityInfoChanged, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        protected void RaiseAvailabilityInfoChanged()
        {
            if(m_AvailabilityInfoChanged!= null)
            {
                // Handlers receive null as EventArgs rather than EventArgs.Empty. They should read
                // the new state from AvailabilityInfo on the sender.
                m_AvailabilityInfoChanged(this, null);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters here. The property dictionary is stored first, because UseZipCompression
        /// reads it while the wrapped service is configured. The server template is kept only when
        /// param is an IFWFactoryParameters; otherwise UpdateServerUri returns without doing
        /// anything.
        /// </summary>
        public IFWExternalAssetDescriptor(IServiceFactory factory, JsonDictionary values, FactoryParameters param)
            : base(factory)
        {
            PropertyValuesDictionnary = values;
            // The wrapped implementation is looked up by name in the assembly that defines
            // ServiceFactory. It is then instantiated with the same factory, values and parameters
            // this constructor received.
            var type = typeof(ServiceFactory).Assembly.GetType("Google.Apis.Discovery.ServiceV1_0");

            wrappedService = Activator.CreateInstance(type, new object[] { factory, values, param }) as IService;
            
            if (wrappedService != null)
            {
                // Initial compression setting comes from the "if.zipCompression" property. It can
                // be changed later through GZipEnabled.
                wrappedService.GZipEnabled = UseZipCompression;
            }
            if(param is IFWFactoryParameters)
            {
                m_sOriginalServerUri = (param as IFWFactoryParameters).OriginalServerUri;
            }

            // Only the summary list is created here. DynamicTypes stays null until
            // InitializeTypesFromSchemas, and both dependency lists are built on demand.
            m_lstExternalAssetSummaries = new List<IFWExternalAssetSummary>();
        }


        #endregion

        #region IService implementation

        /// <summary>
        /// This and the following IService members read from or write to wrappedService on every
        /// call, without caching.
        /// </summary>
        public string Name
        {
            get { return wrappedService.Name; }
        }

        public IDictionary<string, IResource> Resources
        {
            get { return wrappedService.Resources; }
        }

        public Dictionary<string, IMethod> Methods
        {
            get { return wrappedService.Methods; }
        }

        public IResource Parent
        {
            get { return wrappedService.Parent; }
            set { wrappedService.Parent = value; }
        }

        public string Path
        {
            get { return wrappedService.Path; }
        }

        public bool IsServiceResource
        {
            get { return wrappedService.IsServiceResource; }
        }

        public string Version
        {
            get
            {
                return wrappedService.Version;
            }
        }

        public Uri BaseUri
        {
            get { return wrappedService.BaseUri; }
        }

        public string BasePath
        {
            // Drops the first character, the leading slash, of the base URI's path and query.
            // Example: a base path "/api/v1/" becomes "api/v1/".
            get { return wrappedService.BaseUri.PathAndQuery.Substring(1); }
        }

        [Obsolete]
        public Uri RpcUri
        {
            get { return wrappedService.RpcUri; }
        }

        public string Id
        {
            get { return wrappedService.Id; }
        }

        public string Title
        {
            get { return wrappedService.Title; }
        }

        public IList<string> Labels
        {
            get { return wrappedService.Labels; }
        }

        public IList<string> Features
        {
            get { return wrappedService.Features; }
        }

        public IDictionary<string, Scope> Scopes
        {
            get { return wrappedService.Scopes; }
        }

        public string DocumentationLink
        {
            get { return wrappedService.DocumentationLink; }
        }

        /// <summary>
        /// Drives two decisions in this class: "excel" bypasses the edition check, and a prefix of
        /// "rest" enables method-level external asset summaries.
        /// </summary>
        public string Protocol
        {
            get { return wrappedService.Protocol; }
        }

        public string Description
        {
            get { return wrappedService.Description; }
        }

        public bool GZipEnabled
        {
            get { return wrappedService.GZipEnabled; }
            // Writes through to the wrapped service, overriding the value set from
            // UseZipCompression in the constructor.
            set { wrappedService.GZipEnabled = value; }
        }

        public DiscoveryVersion DiscoveryVersion
        {
            get { return wrappedService.DiscoveryVersion; }
        }

        public IDictionary<string, ISchema> Schemas
        {
            get { return wrappedService.Schemas; }
        }

        public IDictionary<string, IParameter> Parameters
        {
            get { return wrappedService.Parameters; }
        }

        public Google.Apis.ISerializer Serializer
        {
            get { return wrappedService.Serializer; }
            // Writes through to the wrapped service, so request serialization and response
            // deserialization below use the new serializer.
            set { wrappedService.Serializer = value; }
        }

        public Google.Apis.Requests.IRequest CreateRequest(string resource, string methodName)
        {
            return wrappedService.CreateRequest(resource, methodName);
        }

        public string SerializeRequest(object obj)
        {
            return wrappedService.SerializeRequest(obj);
        }

        public T DeserializeResponse<T>(IResponse input)
        {
            return wrappedService.DeserializeResponse<T>(input);
        }

        public RequestError DeserializeError(IResponse input)
        {
            return wrappedService.DeserializeError(input);
        }

        public bool HasFeature(Google.Apis.Discovery.Features feature)
        {
            return wrappedService.HasFeature(feature);
        }

        #endregion

        #region IFWExternalAssetDescriptor implementation

        /// <summary>
        /// Returns the internal list itself, not a copy. It is empty until
        /// InitializeTypesFromSchemas has processed resources.
        /// </summary>
        public List<IFWExternalAssetSummary> GetAvailableExternalAssets()
        {
            return m_lstExternalAssetSummaries;
        }

        public IFWExternalAssetSummary GetExternalAssetByName(string name)
        {
            var availableSummaries = GetAvailableExternalAssets();
            // Matches names exactly and case-sensitively, returning the first match or null.
            return availableSummaries.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// Update server url of the web service request, given parameters
        /// </summary>
        /// <param name="dicParameters"></param>
        public void UpdateServerUri(Dictionary<string, object> dicParameters)
        {
            // Descriptors built without an IFWFactoryParameters have no template, so the server
            // address is left untouched.
            if (m_sOriginalServerUri == null)
            {
                return;
            }
            // Each call starts again from the original template, so substitutions from a previous
            // call never carry over. Placeholders with no matching key stay as literal braces.
            // Example: "x{serverIP}y" with serverIP = "abc" becomes "xabcy".
            string serverUri = m_sOriginalServerUri;
            if (dicParameters != null)
            {
                foreach (string key in dicParameters.Keys)
                {
                    serverUri = serverUri.Replace("{" + key + "}", dicParameters[key].ToString());
                }
            }
            //use reflection to update the readonly server URL
            Type wsType = wrappedService.GetType();
            // The lookup includes non-public members, so it finds a ServerUrl property whose
            // accessors are not public. SetValue then writes the substituted string into the
            // wrapped service.
            PropertyInfo propInfo = wsType.GetProperty("ServerUrl", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            propInfo.SetValue(wrappedService, serverUri, null);
        }

        public void ChangeSource(string strNewDescriptorPath)
        {
            // Only notifies subscribers of the new path. Source and the watcher are left unchanged
            // for the subscribers to act on.
            RaiseDescriptorObsoleteNotified(strNewDescriptorPath);
        }

        #endregion

        #region Protected and Internal methods

        /// <summary>
        /// Runs in two passes. Schemas are converted first, so named object and array types are
        /// registered in DynamicTypes. Resources then look up or create their object types and fill
        /// them, which lets method request and response types resolve against the schema types.
        /// Each call replaces DynamicTypes.
        /// </summary>
        internal void InitializeTypesFromSchemas()
        {
            // With no schemas, this returns before resources are processed, leaving DynamicTypes
            // as it was, possibly null.
            if (Schemas == null)
            {
                return;
            }
            DynamicTypes = new List<IFWTypeDescriptor>();

            foreach (ISchema schema in Schemas.Values)
            {
                // The descriptor is not used here. Registering named types in DynamicTypes happens
                // inside GetDescriptorTypeFromSchema, so only a null result matters, and it is
                // logged.
                var type = GetDescriptorTypeFromSchema(schema.Id, schema.SchemaDetails);
                if(type == null) IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "Interface asset '" + Name + "' couldn't match a schema details to a type. \nSchemaDetails: "
                                                 + schema.SchemaDetails);
            }

            if (Resources != null)
            {
                foreach (var resource in Resources.Values)
                {
                    // Goes through the string overload, so a resource whose name parses as a JSON
                    // type name maps to an explicit type. Example: a resource named "string"
                    // reaches the error branch below.
                    var type = GetDescriptorTypeByName(resource.Name);
                    if(type == null)
                    {
                        // Resources without a matching schema get a new object type named after
                        // the resource. It is registered so later lookups by that name find it.
                        type = new IFWDynamicObjectTypeDescriptor();
                        type.Name = resource.Name;
                        DynamicTypes.Add(type);
                    } 
                    else if(!(type is IFWDynamicObjectTypeDescriptor))
                    {
                        // A schema sharing the resource's id produced a collection, enum or
                        // primitive type, which cannot hold methods. The resource is skipped.
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message: "Interface asset descriptor: A schema and a resource with the same id must be an object type, not array or enumeration. Check the schema and resource '" + resource.Name + "' in external asset '" + Name + "'.");
                        continue;
                    }
                    


                    // If the resource is not an IFWExternalAssetResource, the cast yields null and
                    // InitializeTypeFromResource returns without changes.
                    InitializeTypeFromResource(type as IFWDynamicObjectTypeDescriptor, resource as IFWExternalAssetResource);
                }
            }



        }

        /// <summary>
        /// For each method, this builds a method descriptor from body properties or declared
        /// parameters, then appends the service-wide Parameters. It records export and converter
        /// methods and may add summaries. Sub-resources become nested object properties, and events
        /// get typed arguments. Finally the resource itself may be published as an external asset
        /// summary.
        /// </summary>
        protected void InitializeTypeFromResource(IFWDynamicObjectTypeDescriptor type, IFWExternalAssetResource resource)
        {
            if (type == null)
            {
                return;
            }
            if(resource == null)
            {
                return;
            }

            // When several methods are marked as export methods, the last one visited wins.
            string exportMethodName = null;
            List<IFWMethodInfo> converterMethodNames = new List<IFWMethodInfo>();

            if (resource.Methods != null)
            {
                foreach (IFWExternalAssetMethod externalAssetMethod in resource.Methods.Values)
                {
                    var name = externalAssetMethod.Name;

                    // Unresolvable response type names give a null return type. No warning is
                    // written here except for "array" or "any".
                    var returnType = GetDescriptorTypeByName(externalAssetMethod.ResponseType);

                    List<IFWParameterInfo> parameters = new List<IFWParameterInfo>();
                    // Methods with a body take their parameters from the request type's
                    // properties. Each is created with true where the query-parameter branch
                    // passes IsRequired.
                    if (externalAssetMethod.HasBody)
                    {
                        // A request type that is missing or not an object type contributes no
                        // parameters.
                        var requestType = GetDescriptorTypeByName(externalAssetMethod.RequestType) as IFWDynamicObjectTypeDescriptor;
                        if (requestType != null)
                        {
                            foreach (var p in requestType.Properties)
                            {
                                var pType = p.Type;
                                object defaultValue = p.DefaultValue;

                                // Enum defaults are always converted, even when null.
                                // Non-primitive defaults are converted only when present.
                                // Primitive defaults are kept as declared.
                                if (pType != null && ((defaultValue != null && !pType.CheckIsPrimitive()) || pType.CheckIsEnum()))
                                {
                                    defaultValue = IFWReflection.ConvertToType(pType, defaultValue);
                                }
                                IFWDynamicParameterInfo pInfo = new IFWDynamicParameterInfo(
                                  null,
                                  p.Name,
                                  string.Empty,
                                  defaultValue,
                                  pType,
                                  true
                                  );
                                // Copies the property's Composer metadata so editors show the same
                                // hints for the parameter as for the property.
                                if (p.GetMetadata("Composer") != null)
                                    pInfo.RegisterMetadata("Composer", p.GetMetadata("Composer"));
                                parameters.Add(pInfo);
                            }
                        }
                    }
                    else 
                    {
                        if (externalAssetMethod.Parameters != null)
                        {
                            foreach (var parameter in externalAssetMethod.Parameters.Values)
                            {
                                var pType = GetDescriptorTypeByName(parameter);

                                // A parameter whose type cannot be resolved is logged and skipped.
                                // The method is still created with its other parameters.
                                if (pType == null)
                                {
                                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "Interface asset '" + Name + "' couldn't find type of parameter '" + parameter.Name + "' for method '" + name + "'.");
                                    continue;
                                }

                                var animationEditable = parameter as IFWExternalAssetParameter;
                                var defaultValue = parameter.DefaultValue;
                                bool isHidden = animationEditable != null && animationEditable.Hidden;
                                // Hidden parameters show "[hidden]" as their default. The real
                                // default is stored separately in the "hidden_value" metadata
                                // below.
                                if (isHidden)
                                {
                                    defaultValue = "[hidden]";
                                }
                                else if ((defaultValue != null && !pType.CheckIsPrimitive()) || pType.CheckIsEnum())
                                {
                                    defaultValue = IFWReflection.ConvertToType(pType, defaultValue);
                                }
                                IFWDynamicParameterInfo paramItem = new IFWDynamicParameterInfo(
                                  null,
                                  parameter.Name,
                                  parameter.Description,
                                  defaultValue,
                                  pType,
                                  parameter.IsRequired);
                                if (isHidden)
                                {
                                    paramItem.RegisterMetadata("hidden_value", parameter.DefaultValue);
                                }

                                if (animationEditable != null)
                                {
                                    IFWAbstractComposerConstraintInfo constraint = null;
                                    // A missing or unparsable bound falls back to 0 for the
                                    // minimum and double.MaxValue for the maximum. Example:
                                    // Minimum "5" and no Maximum gives the range 5 to
                                    // double.MaxValue. Double.TryParse here uses the current
                                    // culture.
                                    if (animationEditable.Minimum != null || animationEditable.Maximum != null)
                                    {
                                        double min;
                                        if (!Double.TryParse(animationEditable.Minimum, out min))
                                        {
                                            min = 0;
                                        }

                                        double max;
                                        if (!Double.TryParse(animationEditable.Maximum, out max))
                                        {
                                            max = double.MaxValue;
                                        }
                                        constraint = new IFWComposerRangeConstraintInfo(min, max, 1);
                                    }
                                    // Parameters of external-asset methods are grouped under the
                                    // method title, and all others under the resource title.
                                    var composerConstInfo = new IFWComposerInfo(animationEditable.Name, animationEditable.Description, animationEditable.Title, externalAssetMethod.IsExternalAsset ? externalAssetMethod.Title : resource.Title, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, false, constraint);
                                    paramItem.RegisterMetadata("Composer", composerConstInfo);
                                }
                                parameters.Add(paramItem);

                            }
                        }
                    }

                    // Service-wide parameters are appended to every method of every resource,
                    // after the method's own parameters, using the same hidden, conversion and
                    // range rules.
                    if (Parameters != null)
                    {
                        foreach (var parameter in Parameters.Values)
                        {
                            var pType = GetDescriptorTypeByName(parameter);

                            if (pType == null)
                            {
                                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "Interface asset '" + Name + "' couldn't find type of parameter '" + parameter.Name + "' for method '" + name + "'.");
                                continue;
                            }

                            var animationEditable = parameter as IFWExternalAssetParameter;
                            var defaultValue = parameter.DefaultValue;
                            bool isHidden = animationEditable != null && animationEditable.Hidden;
                            if (isHidden)
                            {
                                defaultValue = "[hidden]";
                            }
                            else if (pType.CheckIsEnum() || (defaultValue != null && !pType.CheckIsPrimitive()))
                            {
                                defaultValue = IFWReflection.ConvertToType(pType, defaultValue);
                            }
                            IFWDynamicParameterInfo paramItem = new IFWDynamicParameterInfo(
                              null,
                              parameter.Name,
                              parameter.Description,
                              defaultValue,
                              pType,
                              parameter.IsRequired);
                            if (isHidden)
                            {
                                paramItem.RegisterMetadata("hidden_value", parameter.DefaultValue);
                            }

                            if (animationEditable != null)
                            {
                                IFWAbstractComposerConstraintInfo constraint = null;
                                // Same fallback bounds as for method parameters: 0 and
                                // double.MaxValue when a bound is missing or unparsable.
                                if (animationEditable.Minimum != null || animationEditable.Maximum != null)
                                {
                                    double min;
                                    if (!Double.TryParse(animationEditable.Minimum, out min))
                                    {
                                        min = 0;
                                    }

                                    double max;
                                    if (!Double.TryParse(animationEditable.Maximum, out max))
                                    {
                                        max = double.MaxValue;
                                    }
                                    constraint = new IFWComposerRangeConstraintInfo(min, max, 1);
                                }
                                var composerConstInfo = new IFWComposerInfo(animationEditable.Name, animationEditable.Description, animationEditable.Title, externalAssetMethod.IsExternalAsset ? externalAssetMethod.Title : resource.Title, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, false, constraint);
                                paramItem.RegisterMetadata("Composer", composerConstInfo);
                            }

                            parameters.Add(paramItem);

                        }
                    }

                    // The descriptor receives the resolved return type, which may be null, and the
                    // parameters gathered in declaration order.
                    var methodDescriptor = new IFWDynamicMethodInfo(
                      null,
                      name,
                      externalAssetMethod.Description,
                      returnType,
                      parameters.ToArray());
                      methodDescriptor.Title = externalAssetMethod.Title;
                    type.Methods.Add(methodDescriptor);


                    // The name is kept so the resource's summary, built at the end, can reference
                    // the export method.
                    if (externalAssetMethod.IsExportMethod)
                    {
                        exportMethodName = name;
                    }

                    // Converter methods are collected as descriptors, and the resource summary
                    // exposes them when any exist.
                    if (externalAssetMethod.IsConverter)
                    {
                        converterMethodNames.Add(methodDescriptor);
                    }

                    if (externalAssetMethod.IsExternalAsset)
                    {
                        // Method-level summaries exist only for protocols starting with "rest",
                        // compared case-insensitively. Their path joins the resource path and
                        // method name. Example: resource path "a.b" and method "get" give
                        // "a.b.get".
                        if (!string.IsNullOrEmpty(Protocol) && Protocol.ToLower().StartsWith("rest"))
                        {
                            var summary = new IFWExternalAssetSummary();
                            summary.Name = externalAssetMethod.Name;
                            summary.DisplayName = externalAssetMethod.Title;
                            summary.Description = externalAssetMethod.Description;
                            summary.Icon = GetAbsoluteUriForPath(resource.Icon);
                            summary.Path = resource.Path + "." + externalAssetMethod.Name;
                            summary.CanBeDroppedOnDesignScene = true;
                            summary.TemplateDesignAcceleratorFileName = externalAssetMethod.TemplateDesignAcceleratorFileName;
                            summary.IsExportInterface = externalAssetMethod.IsExportInterface;
                            m_lstExternalAssetSummaries.Add(summary);
                        }
                    }
                    else
                    {
                        var categoryName = externalAssetMethod.Category;
                        if (string.IsNullOrEmpty(categoryName))
                        {
                            // Category fallback order: the method's own category, then the
                            // resource title, then the resource name.
                            categoryName = string.IsNullOrEmpty(resource.Title) ? resource.Name : resource.Title;
                        }

                        var composerConstInfo = new IFWComposerInfo(externalAssetMethod.Name, externalAssetMethod.Description, externalAssetMethod.Title, categoryName, externalAssetMethod.SubCategory, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, false, null);
                        methodDescriptor.RegisterMetadata("Composer", composerConstInfo);
                    }
                }
            }

            // Each sub-resource becomes a new unnamed object type that is not added to
            // DynamicTypes. It is exposed as a property named after the sub-resource. The
            // recursion also publishes summaries for nested external assets.
            if (resource.Resources != null)
            {
                foreach (var externalAssetResource in resource.Resources.Values)
                {
                    var subType = new IFWDynamicObjectTypeDescriptor();
                    InitializeTypeFromResource(subType, externalAssetResource as IFWExternalAssetResource);
                    var propertyDescriptor = new IFWDynamicPropertyInfo(null, externalAssetResource.Name, subType,
                  true, true,
                  null);
                    type.AddProperty(propertyDescriptor);
                }
            }

            if (resource.Events != null)
            {
                foreach (var resourceEvent in resource.Events.Values)
                {
                    // Events are added to the type with Composer metadata taken from the event's
                    // own title and categories.
                    var eventInfo = new IFWExternalEventInfo(resourceEvent.Name, resourceEvent.Description);
                    type.Events.Add(eventInfo);

                    var constInfo = new IFWComposerInfo(resourceEvent.Name, resourceEvent.Description, resourceEvent.Title, resourceEvent.Category, resourceEvent.SubCategory, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, false, null);
                    eventInfo.RegisterMetadata("Composer", constInfo);

                    if (resourceEvent.Properties != null)
                    {
                        foreach (var propertyPair in resourceEvent.Properties)
                        {
                            var propertyName = propertyPair.Key;
                            // Object schemas with an id reached from here are registered into
                            // DynamicTypes, so this relies on InitializeTypesFromSchemas having
                            // created that list.
                            var propertyType = GetDescriptorTypeFromSchema(propertyName, propertyPair.Value);
                            if (propertyType == null)
                                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "Interface asset '" + Name + "' couldn't match a schema details for event argument '" + propertyName + "'. \nSchemaDetails: "
                                                 + propertyPair.Value);

                            // Unset ReadOnly or Hidden flags count as false.
                            bool readOnly = propertyPair.Value.ReadOnly != null ? (bool)propertyPair.Value.ReadOnly : false;
                            bool hidden = propertyPair.Value.Hidden != null ? (bool)propertyPair.Value.Hidden : false;

                            object defaultValue = null;
                            if (propertyPair.Value.Default != null)
                            {
                                // Defaults are first turned into text. Enum and non-primitive
                                // types are then converted to their type, while primitive types
                                // keep the text form.
                                defaultValue = propertyPair.Value.Default.ToString();
                                if(propertyType != null && (propertyType.CheckIsEnum() || !propertyType.CheckIsPrimitive()))
                                {
                                    defaultValue = IFWReflection.ConvertToType(propertyType, defaultValue);
                                }
                            }

                            // The two flags passed are !hidden and !readOnly, inverting the
                            // schema's Hidden and ReadOnly values.
                            var pDescriptor = new IFWDynamicPropertyInfo(null, propertyName, propertyType,
                          !hidden, !readOnly,
                          defaultValue);
                            
                            IFWAbstractComposerConstraintInfo constraint = null;
                            // An absent bound falls back to 0 for the minimum and double.MaxValue
                            // for the maximum. Example: only Maximum 10 gives the range 0 to 10.
                            if (propertyPair.Value.Minimum != null || propertyPair.Value.Maximum != null)
                            {
                                double min = propertyPair.Value.Minimum != null ? (double)propertyPair.Value.Minimum : 0;
                                double max = propertyPair.Value.Maximum != null ? (double)propertyPair.Value.Maximum : double.MaxValue;
                                constraint = new IFWComposerRangeConstraintInfo(min, max, 1);
                            }
                            // The argument's title is used both as its title and as its group
                            // name.
                            var composerInfo = new IFWComposerInfo(propertyName, propertyPair.Value.Description, propertyPair.Value.Title, propertyPair.Value.Title, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, readOnly, constraint);
                            pDescriptor.RegisterMetadata("Composer", composerInfo);

                            eventInfo.AddArgument(pDescriptor);
                        }
                    }
                }
            }

            // The resource is droppable when its type has properties, which come from
            // sub-resources, or when a template file name is set. Export name and converter list
            // come from the method loop above.
            if(resource.IsExternalAsset)
            {
                var summary = new IFWExternalAssetSummary();
                summary.Name = resource.Name;
                summary.DisplayName = resource.Title;
                summary.Description = resource.Description;
                summary.Icon = GetAbsoluteUriForPath(resource.Icon);
                summary.Path = resource.Path;
                summary.CanBeDroppedOnDesignScene = type.Properties.Count > 0;
                summary.TemplateDesignAcceleratorFileName = resource.TemplateDesignAcceleratorFileName;
                if(!string.IsNullOrWhiteSpace(summary.TemplateDesignAcceleratorFileName))
                {
                    summary.CanBeDroppedOnDesignScene = true;
                }
                if(resource.IsExportInterface)
                {
                    summary.IsExportInterface = true;
                    summary.ExportMethodName = exportMethodName;
                }

                if(converterMethodNames.Count>0)
                {
                    summary.IsConverter = true;
                    summary.ConverterMethods = converterMethodNames;
                }
                

                m_lstExternalAssetSummaries.Add(summary);
            }
        }

        /// <summary>
        /// A schema without a type defers to its first Extends entry, recursively, or yields null.
        /// Enumerations take precedence over the declared type. Strings and floats are refined by
        /// format. Objects reuse or register named types, arrays wrap their first item schema, and
        /// "any" gives an anonymous object type.
        /// </summary>
        protected IFWTypeDescriptor GetDescriptorTypeFromSchema(string name, JsonSchema schema)
        {

            var jsonType = schema.Type;
            if (!jsonType.HasValue)
            {
                if(schema.Extends!=null && schema.Extends.Any())
                {
                    return GetDescriptorTypeFromSchema(name, schema.Extends[0]);
                }
                return null;
            }

            // Object entries supply the member from "value" and a comment from "name", while plain
            // entries use their text. Example: [{"value":"A","name":"Alpha"}, "B"] gives names A
            // and B with comments [Alpha]. An object without "value" adds a null name.
            if (schema.Enum != null && schema.Enum.Any())
            {
                List<string> names = new List<string>();
                List<string> comments = new List<string>();
                foreach(var e in schema.Enum)
                {
                    string strName = null;
                    var jObject = e as JObject;
                    JToken token;
                    if(jObject!=null)
                    {
                        if(jObject.TryGetValue("name", out token))
                        {
                            comments.Add(token.ToString());
                        }
                        if (jObject.TryGetValue("value", out token))
                        {
                            strName = token.ToString();
                        }
                    }
                    else
                    {
                        strName = e.ToString();
                    }

                    names.Add(strName);
                }

                // Comments are passed only when at least one enum entry provided a "name".
                var enumType = IFWExternalAssetHelper.CreateEnumForList(name, names, comments.Count > 0 ? comments : null);
                return IFWExplicitTypeDescriptor.GetTypeDescriptor(enumType);
            }
            
            switch (jsonType)
            {
                case JsonSchemaType.String:
                    {
                        // Example: type "string" with format "date" or "date-time" gives DateTime,
                        // and "password" gives IFWEncryptedString. Unknown or absent formats give
                        // string.
                        switch (schema.Format)
                        {
                            case "uri":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Uri));
                            case "date-time":
                            case "date":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(DateTime));
                            case "int64":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(long));
                            case "color":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWColor));
                            case "password":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWEncryptedString));

                            default:
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string));
                        }
                    }
                case JsonSchemaType.Float:
                    {
                        // Only the format "double" selects double. Every other float schema,
                        // including one with no format, becomes float.
                        switch (schema.Format)
                        {
                            case "double":
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(double));
                            default:
                                return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(float));
                        }
                    }
                case JsonSchemaType.Integer:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int));
                case JsonSchemaType.Boolean:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool));
                case JsonSchemaType.Object:
                    // Reusing an already registered type keeps one descriptor per schema id, even
                    // when the id is referenced from several places.
                    if (!string.IsNullOrEmpty(schema.Id))
                    {
                        var existingType = GetDescriptorTypeByName(schema.Id) as IFWDynamicObjectTypeDescriptor;
                        if(existingType!=null)
                        {
                            return existingType;
                        }
                    }
                    var subType = new IFWDynamicObjectTypeDescriptor();
                    // Registered before the properties are walked, so a property schema carrying
                    // the same id resolves back to this instance instead of creating a duplicate.
                    if(!string.IsNullOrEmpty(schema.Id))
                    {
                        subType.Name = schema.Id;
                        DynamicTypes.Add(subType);
                    }
                    

                    // Properties are grouped in editors under the schema title, falling back to
                    // the schema id.
                    string groupTitle = string.IsNullOrEmpty(schema.Title) ? schema.Id : schema.Title;
                    if(schema.Properties!=null)
                    {
                        foreach (var pre in schema.Properties)
                        {
                            var propName = pre.Key;
                            var propType = GetDescriptorTypeFromSchema(propName, pre.Value);
                            if (propType == null)
                            {
                                // When a property schema has no usable type, the raw "$ref" from
                                // the property dictionary names the type to look up.
                                var existingRef = GetRefTypeForProperty(schema.Id, propName);
                                if(existingRef != null)
                                {
                                    propType = GetDescriptorTypeByName(existingRef);
                                }
                                if (propType == null)
                                {
                                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "Interface asset '" + Name + "' couldn't match a schema details for property '" + propName + "'. \nSchemaDetails: "
                                                         + pre.Value);
                                }
                            }

                            bool readOnly = pre.Value.ReadOnly ?? false;
                            bool hidden = pre.Value.Hidden ?? false;
                            object defaultValue = null;
                            if (pre.Value.Default != null)
                            {
                                // Defaults follow the same rule as event arguments: text first,
                                // then conversion for enum and non-primitive types.
                                defaultValue = pre.Value.Default.ToString();
                                if (propType != null && (propType.CheckIsEnum() || !propType.CheckIsPrimitive()))
                                {
                                    defaultValue = IFWReflection.ConvertToType(propType, defaultValue);
                                }
                            }

                            var pDescriptor = new IFWDynamicPropertyInfo(null, propName, propType,
                                !hidden, !readOnly,
                                defaultValue);

                            IFWAbstractComposerConstraintInfo constraint = null;
                            if(pre.Value.Minimum!=null || pre.Value.Maximum!=null)
                            {
                                // An absent bound falls back to 0 for the minimum and
                                // double.MaxValue for the maximum.
                                double min = pre.Value.Minimum ?? 0;
                                double max = pre.Value.Maximum ?? double.MaxValue;
                                constraint = new IFWComposerRangeConstraintInfo(min, max, 1);
                            }
                            var constInfo = new IFWComposerInfo(propName, pre.Value.Description, pre.Value.Title, groupTitle, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.Input, true, readOnly, constraint);
                            pDescriptor.RegisterMetadata("Composer", constInfo);

                            subType.AddProperty(pDescriptor);
                        }
                    }

                    return subType;
                case JsonSchemaType.Array:
                    if (schema.Items != null)
                    {
                        // Only the first item schema is used. Primitive item types are wrapped so
                        // the collection always holds object-typed descriptors.
                        var itemSchema = schema.Items[0];
                        var itemType = GetDescriptorTypeFromSchema(itemSchema.Id, itemSchema);
                        if(itemType.CheckIsPrimitive())
                        {
                            itemType = new IFWExternalPrimitiveObjectWrapperDescriptor(itemType);
                        }
                        var collectionType = new IFWDynamicCollectionTypeDescriptor(itemType);
                        // Only collections with an id are registered for lookup by name. Anonymous
                        // ones are returned without being stored.
                        if (!string.IsNullOrEmpty(schema.Id))
                        {
                            collectionType.Name = schema.Id;
                            DynamicTypes.Add(collectionType);
                        }


                        return collectionType;
                    }
                    // An array schema without items leaves the switch and reaches the final null
                    // return.
                    break;
                case JsonSchemaType.Any:
                    // A fresh, unnamed and unregistered object type is created on each call.
                    return new IFWDynamicObjectTypeDescriptor();
                case JsonSchemaType.Null:
                case JsonSchemaType.None:
                    return null;
                default:
                    // Any JsonSchemaType value not handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
            return null;
        }

        /// <summary>
        /// Enumerated parameters become a generated enum type named after the parameter, with
        /// EnumTitle entries as comments when present. Other parameters are read as
        /// IFWExternalAssetParameter. Arrays become collections of the item type, and everything
        /// else resolves by ValueType and ValueFormat.
        /// </summary>
        public IFWTypeDescriptor GetDescriptorTypeByName(IParameter parameter)
        {
            if (parameter.EnumValues != null && parameter.EnumValues.Any())
            {
                List<string> comments = null;
                var extParam = parameter as IFWExternalAssetParameter;
                if(extParam!=null)
                {
                    var titles = extParam.EnumTitle;
                    if(titles!=null)
                    {
                        comments = titles.ToList();
                    }
                }
                return IFWExplicitTypeDescriptor.GetTypeDescriptor(
                    IFWExternalAssetHelper.CreateEnumForList(parameter.Name, parameter.EnumValues.ToList(), comments));
            }


            var extendedParameter = parameter as IFWExternalAssetParameter;
            if (extendedParameter.IsArray())
            {
                // Unlike array schemas, item types here are not wrapped when primitive.
                var itemTypeDescriptor = GetDescriptorTypeByName(extendedParameter.GetArrayItemType());
                return new IFWDynamicCollectionTypeDescriptor(itemTypeDescriptor);
            }
            return GetDescriptorTypeByName(extendedParameter.ValueType, extendedParameter.ValueFormat);

        }

        public IFWTypeDescriptor GetDescriptorTypeByName(string typeName, string format = null)
        {
            JsonSchemaType parsedType;
            if (!string.IsNullOrEmpty(typeName))
            {
                // "number" in any casing is rewritten to "Float" so it parses as the matching
                // JsonSchemaType.
                if (typeName.Equals("number", StringComparison.InvariantCultureIgnoreCase)) typeName = "Float";
                // Parsing ignores case, so "String" and "string" are treated alike. Example:
                // "number" with format "double" gives double.
                if (Enum.TryParse(typeName, true, out parsedType))
                {
                    switch (parsedType)
                    {
                        case JsonSchemaType.String:
                            switch (format)
                            {
                                case "uri":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Uri));
                                case "date-time":
                                case "date":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(DateTime));
                                case "int64":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(long));
                                case "color":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWColor));
                                case "password":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWEncryptedString));

                                default:
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string));
                            }
                        case JsonSchemaType.Float:
                            switch (format)
                            {
                                case "double":
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(double));
                                default:
                                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(float));
                            }
                        case JsonSchemaType.Integer:
                            return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int));
                        case JsonSchemaType.Boolean:
                            return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool));
                        case JsonSchemaType.Object:
                            // "object" maps to the System.Object descriptor, not to a dynamic
                            // type, so a schema or resource literally named "object" cannot be
                            // found here.
                            return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(object));
                        case JsonSchemaType.Array:
                        case JsonSchemaType.Any:
                            // Array and any types cannot be built from a bare name, so a warning
                            // is logged and null returned.
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message: "External asset '" + Name + "' can't find a type named '" + typeName + "'");
                            return null;
                        case JsonSchemaType.Null:
                        case JsonSchemaType.None:
                            return null;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // Names that are not JSON type names are looked up among registered dynamic types
                // by exact name. DynamicTypes must already exist.
                return DynamicTypes.FirstOrDefault(descriptor => descriptor.Name == typeName);
            }
            return null;
        }

        protected void InitializeDependencies()
        {
            // Rebuilt from scratch, and validity is reset to true before the entries are checked.
            m_lstDependencies = new List<Uri>();
            AreDependenciesValid = true;
            // Add descriptor dependency
            object dependencies;
            // "if.dependencies" is preferred and "dependencies" is only read when it is absent.
            // The value may be one string or a list.
            if (PropertyValuesDictionnary.TryGetValue("if.dependencies", out dependencies) ||
                PropertyValuesDictionnary.TryGetValue("dependencies", out dependencies))
            {
                // A string is not an IEnumerable<object> because char is a value type, so at most
                // one of the two branches here applies.
                if (dependencies is string)
                {
                    var uri = GetAbsoluteUriForPath((string)dependencies);
                    // Missing files still appear in the list. They only make AreDependenciesValid
                    // false.
                    if (!File.Exists(uri.LocalPath))
                    {
                        AreDependenciesValid = false;
                    }
                    m_lstDependencies.Add(uri);
                }
                if (dependencies is IEnumerable<object>)
                {
                    IEnumerable<object> enumerable = dependencies as IEnumerable<object>;
                    foreach (object p in enumerable)
                    {
                        // Non-string entries are ignored. Example: ["a.dll", 3] yields one Uri,
                        // resolved against the source folder.
                        if (p is string)
                        {
                            var uri = GetAbsoluteUriForPath((string)p);
                            if (!File.Exists(uri.LocalPath))
                            {
                                AreDependenciesValid = false;
                            }
                            m_lstDependencies.Add(uri);
                        }
                    }
                }
            }
        }

        protected void InitializeSystemDependencies()
        {
            // Every listed entry is recorded, whether or not its checks pass. Failures are
            // reported through AvailabilityInfo and log entries.
            m_SystemDependencies = new List<IFWExternalDependency>();
            object dependenciesV2;
            // "if.systemDependencies" is preferred, with "systemDependencies" as the fallback key.
            if (PropertyValuesDictionnary.TryGetValue("if.systemDependencies", out dependenciesV2) ||
                PropertyValuesDictionnary.TryGetValue("systemDependencies", out dependenciesV2))
            {

                IEnumerable<object> enumerable = dependenciesV2 as IEnumerable<object>;
                foreach (object p in enumerable)
                {
                    
                    var dic = p as JsonDictionary;
                    // Each entry is a dictionary with "path" and "errorMessage" and an optional
                    // "version". The path may be absolute or relative.
                    Uri refPath = new Uri((dic["path"] as string), UriKind.RelativeOrAbsolute);
                    string resultMessage = dic["errorMessage"] as string;
                    // Relative paths are checked as written, so File.Exists resolves them against
                    // the process working directory rather than the source folder.
                    string localPath = refPath.IsAbsoluteUri ? refPath.LocalPath : refPath.OriginalString;
                    Version v = null;
                    object versionObj;
                    if (dic.TryGetValue("version", out versionObj))
                    {
                        var versionString = versionObj.ToString();
                        // A version that does not parse leaves v null, and the version check below
                        // is skipped.
                        System.Version.TryParse(versionString, out v);
                    }
                    m_SystemDependencies.Add(new IFWExternalDependency
                    {
                        Path = refPath,
                        Version = v,
                        ErrorMessage = resultMessage
                    });
                    if (!File.Exists(localPath))
                    {
                        IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Unresolved System Dependency " + refPath + " of the descriptor '" + Name + "'.");
                        // A missing file marks the descriptor unavailable with edition "FREE",
                        // Error_XX_systemDependencyNotFound and the entry's error message. The
                        // result is merged through the setter.
                        AvailabilityInfo = new IFWAvailabilityInfo("FREE", false, IFWAvailabilityErrorCode.Error_XX_systemDependencyNotFound, resultMessage, null);
                    }
                    else
                    {
                        if(v != null)
                        {
                            var depVersion = IFWReflection.GetAssemblyVersion(localPath);
                            var isVersionSufficient = false;
                            // An unreadable assembly version is logged as an error and then
                            // treated as insufficient.
                            if (depVersion == null)
                            {
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to get dependency version for '" + refPath + "' of the descriptor '" + Name + "'.");
                            }
                            else if (depVersion.CompareTo(v) >= 0)
                            {
                                isVersionSufficient = true;
                            }

                            if (!isVersionSufficient)
                            {
                                var actDepVersion = depVersion != null ? depVersion.ToString() : string.Empty;
                                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "System Dependency '" + refPath + "' of the descriptor '" + Name + "' is found in version '" + actDepVersion + "' but version '" + v + "' is required.");
                                AvailabilityInfo = new IFWAvailabilityInfo("FREE", false, IFWAvailabilityErrorCode.Error_XX_systemDependencyWrongVersion, resultMessage, null);
                            }
                        }
                    }
                }

            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Ignores events for other files in the watched directory. The watcher is released right
        /// after the notification, so only the first change or deletion of the source is reported.
        /// </summary>
        private void OnSourceWatcherEvents(object sender, FileSystemEventArgs args)
        {
            // Plain string equality, so the event's full path must match the source's local path
            // exactly, including casing.
            if (args.FullPath == Source.LocalPath)
            {
                RaiseDescriptorObsoleteNotified();
                DisposeSourceWatcher();
            }
        }

        /// <summary>
        /// Returns null for null or empty input. For a file source, the path is combined with the
        /// source folder; rooted paths come back unchanged, since Path.Combine keeps a rooted
        /// second argument. Example: source dir\desc.json and "lib\a.dll" give dir\lib\a.dll. Other
        /// sources keep the path as given.
        /// </summary>
        protected Uri GetAbsoluteUriForPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (Source.IsFile)
            {
                string folder = System.IO.Path.GetDirectoryName(Source.LocalPath);
                return new Uri(System.IO.Path.Combine(folder, path), UriKind.RelativeOrAbsolute);
            }
            return new Uri(path, UriKind.RelativeOrAbsolute);
        }


        /// <summary>
        /// Gets the name of the type referenced by a property of an imported Json schema.
        /// </summary>
        /// <param name="schemaName">The value of property "id" of a schema.</param>
        /// <param name="propertyName">The value of property name that is searched.</param>
        /// <returns>
        /// The value of the $ref property.
        /// </returns>
        protected string GetRefTypeForProperty(string schemaName, string propertyName)
        {
            // Walks schemas, then the named schema, then properties, then the named property, then
            // "$ref". Each level must be a Dictionary<string, object>, and a missing key or
            // different type at any level yields null.
            if (!PropertyValuesDictionnary.ContainsKey("schemas")) return null;
            var schemas = PropertyValuesDictionnary["schemas"] as Dictionary<string, object>;
            if (schemas == null || !schemas.ContainsKey(schemaName)) return null;
            var schema = schemas[schemaName] as Dictionary<string, object>;
            if (schema == null || !schema.ContainsKey("properties")) return null;
            var props = schema["properties"] as Dictionary<string, object>;
            if (props == null || !props.ContainsKey(propertyName)) return null;

            var prop = props[propertyName] as Dictionary<string, object>;
            if (prop == null || !prop.ContainsKey("$ref")) return null;
            
            return prop["$ref"] as string;
        }

        /// <summary>
        /// Unsubscribes and releases the shared watcher, then clears the field, so repeated calls
        /// do nothing.
        /// </summary>
        protected void DisposeSourceWatcher()
        {
            if (m_refSourceWatcher != null)
            {
                m_refSourceWatcher.Changed -= OnSourceWatcherEvents;
                m_refSourceWatcher.Deleted -= OnSourceWatcherEvents;
                m_refSourceWatcher.RemoveReference();
                m_refSourceWatcher = null;
            }
        }
        public void Dispose()
        {
            // Only the source watcher is released. The wrapped service and the collected types are
            // left as they are.
            DisposeSourceWatcher();
        }
        #endregion
    }
}

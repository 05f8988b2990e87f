using System;
using SellaNex.Assets.ExternalAssets;
using System.Web;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;
using System.IO;
using SellaNex.SystemCore.Reflection;
using Google.Apis.Discovery;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    /// <summary>
    /// Implements a protocol allowing for calling a server using a javascript API of the basis of a given service description
    /// </summary>
    public class IFWExternalAssetJavaScriptProtocol : IFWAbstractExternalAssetProtocol
    {
        /// <summary>
        /// The engine is given these global aliases so scripts can call timer functions without the
        /// window prefix.
        /// </summary>
        private const string WINDOW_SET_TIMEOUT_SHORTCUT = @"function setTimeout(func,delay) { return window.setTimeout(func,delay); };";

        private const string WINDOW_CLEAR_TIMEOUT_SHORTCUT = @"function clearTimeout(timeoutId) { window.clearTimeout(timeoutId); };";

        private const string WINDOW_SET_INTERVAL_SHORTCUT = @"function setInterval(func,delay) { return window.setInterval(func,delay); };";

        private const string WINDOW_CLEAR_INTERVAL_SHORTCUT = @"function clearInterval(intervalId) { window.clearInterval(intervalId); };";

        /// <summary>
        /// JavaScript execution context with embedded services.
        /// </summary>
        public IFWJavaScriptContext Context { get; private set; }

        public override int RequestDelay { get; protected set; }

        /// <summary>
        /// Version of javascript engine used by the protocol (bit size)
        /// </summary>
        public int JavascriptEngineVersion { get; protected set; }

        /// <summary>
        /// Protocol constructor that uses a IFWExternalAssetDescriptor
        /// </summary>
        /// <param name="descriptor">External asset descriptor</param>
        public IFWExternalAssetJavaScriptProtocol(IIFWServicesLocator servicesLocator, IFWExternalAssetDescriptor descriptor)
            : base(servicesLocator, descriptor) {
            // The context comes from the services locator and may be shared; Dispose only drops
            // this reference.
            Context = IFWJavaScriptContext.GetContext(servicesLocator);

            JavascriptEngineVersion = descriptor.JavascriptEngineVersion;

            // Initialize necessary components for using scripting engine
            Init();
        }

        public override void Dispose() {
            base.Dispose();
            Context = null;
        }

        protected void Init() {
            // Execute the script dependencies
            foreach (Uri URI in Descriptor.Dependencies) {
                // Only dependencies ending in .js are run, in descriptor order, so a script must
                // come after those it relies on.
                if (URI.LocalPath.EndsWith(".js")) {
                    // The local path is URL-decoded so escaped characters such as %20 match the
                    // file name on disk.
                    string localPath = HttpUtility.UrlDecode(URI.LocalPath);
                    Context.Run(System.IO.File.ReadAllText(localPath));
                }
            }
        }

        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType, object wrappedObject) {
            // This is a collection or a collection wrapper
            if (wrappedObjectType.CheckIsCollection() ||
                (wrappedObject is string && Context.WrapperInterface.IsArrayWrapperId((string)wrappedObject))) {
                return new IFWExternalAssetJavaScriptArrayWrapper(wrappedObjectType, wrappedObject, this, ServicesLocator);
            } else {
                // Normal wrapper
                return new IFWExternalAssetJavaScriptWrapper(wrappedObjectType, wrappedObject, this, ServicesLocator);
            }
        }

        /// <summary>
        /// Creates an instance of wrapped javascript object corresponding to the summary path (eg summary.Path = "documents" will try to find the "documents" resource in the descriptor)
        /// </summary>
        /// <param name="summary">Summary that contains external asset name (which must be found in descriptor)</param>
        /// <returns>If both parts of the summary can be found in the descriptor, returns wrapped instance of javascript object created, otherwise returns null. </returns>
        public override IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary) {
            // "documents.items" resolves the resource "documents", then reads its property
            // "items".
            string[] parts = summary.Path.Split('.');

            if (parts.Length > 0) {
                if (Descriptor.Resources != null && Descriptor.Resources.ContainsKey(parts[0])) {
                    try {
                        // final resource definition
                        IResource resource = Descriptor.Resources[parts[0]];

                        // corresponding type
                        IFWTypeDescriptor type = Descriptor.GetDescriptorTypeByName(resource.Name);

                        IFWExternalAssetJavaScriptWrapper assetWrapper = CreateObjectWrapper(type, resource) as IFWExternalAssetJavaScriptWrapper;

                        for (int i = 1; i < parts.Length; i++) {
                            // Once a step yields a non-JavaScript wrapper or null, the remaining
                            // steps are skipped and null is returned.
                            if (assetWrapper != null) {
                                object newPropertyWrapper;
                                assetWrapper.GetDynamicPropertyValue(parts[i], out newPropertyWrapper);
                                assetWrapper = newPropertyWrapper as IFWExternalAssetJavaScriptWrapper;
                            }
                        }

                        return assetWrapper;
                    } catch (IFWExternalAssetException) {
                        // Asset exceptions propagate; any other error is logged and the method
                        // returns null.
                        throw;
                    } catch (Exception e) {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error during external asset instance creation !", e, IFWLogPriority.Medium);
                    }
                } else {
                    // An unknown first segment, or a descriptor with no resources, throws rather
                    // than returning null.
                    throw new IFWExternalAssetException("Interface Asset '" + parts[0] + "' not found in IFD file");
                }
            }

            return null;
        }
    }
}

/*
 * Keeps a cache of external asset descriptors keyed by source Uri, loading each one from a local
 * file or a web request, parsing the JSON and building the descriptor through the service factory.
 * ReadDescriptor and InvalidateDescriptor lock the cache dictionary while they work on it.
 * WriteDescriptor serialises a descriptor to a temporary file, signs it when a license service
 * exists and swaps it into place. While that swap runs, a shared flag makes
 * OnDescriptorObsoleteNotified ignore notifications; otherwise an obsolete descriptor is disposed
 * and read again. License edition changes are passed on to every cached descriptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

using Newtonsoft.Json;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    using Google.Apis.Discovery;

    using global::SellaNex.Assets.ExternalAssets.DomainComponents;
    using global::SellaNex.Assets.ExternalAssets.Protocols.RestV1;

    using global::SellaNex.Events;
    using global::SellaNex.Helpers;
    using global::SellaNex.ServicesLocator.Interfaces;

    using Google.Apis.Json;

    public class IFWExternalAssetDescriptorManager : IFWDisposableObject, IIFWExternalAssetDescriptorManager
    {
        private IServiceFactory serviceFactory;
        /// <summary>
        /// Cached descriptors are owned here: they are unsubscribed and disposed when
        /// ReadDescriptor replaces them, when they report being obsolete, and in Dispose.
        /// </summary>
        private Dictionary<Uri, IFWExternalAssetDescriptor> m_refDescriptors = new Dictionary<Uri, IFWExternalAssetDescriptor>();
        public IIFWServicesLocator ServicesLocator { get; set; }
        /// <summary>
        /// True only during the delete-and-move step of WriteDescriptor;
        /// OnDescriptorObsoleteNotified returns early while it is set, so replacing the file does
        /// not trigger a reload.
        /// </summary>
        private bool m_bIsDescriptorRegenerating;
        // Whether the last WriteDescriptor call put a signed descriptor in place.
        private bool m_bIsDescriptorWritten;

        public event EventHandler<IFWGenericEventArgs<string>> ContextFileChanged;

        /// <summary>
        /// The edition-level subscription is made only if a license service instance exists, and
        /// Dispose removes it under the same check.
        /// </summary>
        public IFWExternalAssetDescriptorManager()
        {
            serviceFactory = IFWExternalAssetDescriptorFactory.GetInstance();

            if (IFWLicenseService.Instance != null)
            {
                IFWLicenseService.Instance.EditionLevelChanged += OnLicenseEditionLevelChanged;
            }
        }

        /// <summary>
        /// Returns the cached descriptor unless forceRead is set or none is cached. A successful
        /// read replaces any existing entry for the Uri. A null build result leaves the cache
        /// unchanged and returns null, and JSON parse failures surface as
        /// IFWExternalAssetException.
        /// </summary>
        public IIFWExternalAssetDescriptor ReadDescriptor(Uri descriptorUri, bool forceRead = false)
        {
            lock (m_refDescriptors)
            {
                IFWExternalAssetDescriptor currentElement;
                IFWExternalAssetDescriptor result = null;
                if (!forceRead && m_refDescriptors.TryGetValue(descriptorUri, out currentElement))
                {
                    return currentElement;
                }
                else
                {
                    // File Uris go through ReadDescriptorFromFile, which retries briefly while the
                    // file is locked by another process.
                    if (descriptorUri.IsFile)
                        result = ReadDescriptorFromFile(descriptorUri.LocalPath);
                    else
                    {
                        WebRequest request = WebRequest.Create(descriptorUri);
                        request.Timeout = 600000; // It needs time when the iFW project is located on a network drive. (Large project size that requires time to take 
                                                  // control of). 
                        request.UseDefaultCredentials = true;
                        request.Proxy.Credentials = request.Credentials;
                        WebResponse response = request.GetResponse();
                        Stream responseStream = response.GetResponseStream();
                        using (responseStream)
                        {
                            JsonDictionary json = null;
                            try
                            {
                                // A JSON root that is not an object gives null here through the
                                // "as" cast rather than an exception.
                                json = JsonReader.Parse(responseStream) as JsonDictionary;
                            }
                            catch (Exception e)
                            {
                                throw new IFWExternalAssetException("JSON is invalid !", e);
                            }

                            // If the factory builds something that is not an
                            // IFWExternalAssetDescriptor, the cast gives null and nothing is
                            // cached.
                            result = serviceFactory.CreateService(json, CreateFactoryParameters(json)) as IFWExternalAssetDescriptor;
                        }
                    }

                    if (result != null)
                    {
                        // The old entry is disposed only once the new descriptor has been built,
                        // so a failed read or parse throws before this point and keeps the
                        // previous entry cached.
                        if (m_refDescriptors.TryGetValue(descriptorUri, out currentElement))
                        {
                            currentElement.DescriptorObsoleteNotified -= OnDescriptorObsoleteNotified;
                            m_refDescriptors.Remove(descriptorUri);
                            currentElement.Dispose();
                        }

                        m_refDescriptors.Add(descriptorUri, result);
                        result.DescriptorObsoleteNotified += OnDescriptorObsoleteNotified;
                        result.ServicesLocator = this.ServicesLocator;
                        // Source is the key that OnDescriptorObsoleteNotified later uses to remove
                        // this entry from the cache.
                        result.Source = descriptorUri;

                        result.InitializeTypesFromSchemas();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Drops the cache entry so that the next ReadDescriptor for this Uri loads it again. A Uri
        /// that is not cached is ignored.
        /// </summary>
        public void InvalidateDescriptor(Uri descriptorUri)
        {
            lock (m_refDescriptors)
            {
                if (m_refDescriptors.ContainsKey(descriptorUri))
                {
                    // Invalidate cache.
                    m_refDescriptors.Remove(descriptorUri);
                }
            }
        }

        /// <summary>
        /// Writes the descriptor as indented UTF-8 JSON to a temporary file, signs it, deletes the
        /// target and moves the temporary file into its place. Exceptions are logged and not
        /// rethrown, so callers learn the outcome only from m_bIsDescriptorWritten.
        /// </summary>
        public void WriteDescriptor(IIFWExternalAssetDescriptor descriptor, string filePath)
        {
            // Cleared first so that any failure below leaves it false for GenerateDescriptor to
            // return.
            m_bIsDescriptorWritten = false;
            try
            {
                // Path.GetTempFileName creates an empty file at the returned path, and adding
                // ".json" gives a different path, which FileMode.Create then creates.
                string tempDescriptorPath = Path.GetTempFileName() + ".json";

                using (FileStream stream = new FileStream(tempDescriptorPath, FileMode.Create))
                {
                    JsonDictionary dictionary = IFWJsonWriter.Convert(descriptor);
                    string descriptorData = JsonConvert.SerializeObject(dictionary, Formatting.Indented);
                    byte[] bytesToWrite = Encoding.UTF8.GetBytes(descriptorData);
                    stream.Write(bytesToWrite, 0, bytesToWrite.Length);
                }

                if (IFWLicenseService.Instance != null)
                {
                    // Signing happens on the temporary file, so the target path only receives
                    // content that has already gone through signing.
                    IFWLicenseService.Instance.SignDocument(tempDescriptorPath, descriptor.Id, true);
                }

                // This flag suppresses obsolete-descriptor reloads while the file is being deleted
                // and replaced. The flag is reset even if an exception is thrown.
                m_bIsDescriptorRegenerating = true;
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "ExcelUpdateDebug: Attempt to delete old ifd file from: " + filePath + " ...", IFWLogPriority.Medium);
                // File.Move throws if the destination already exists, so the old file has to be
                // deleted first.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "ExcelUpdateDebug: Old ifd file successfully deleted: " + filePath, IFWLogPriority.Medium);
                File.Move(tempDescriptorPath, filePath);
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "ExcelUpdateDebug: New ifd successfully moved from " + tempDescriptorPath + " to " + filePath, IFWLogPriority.Medium);
                // Set only after the move succeeds; an exception in the delete or the move leaves
                // it false.
                m_bIsDescriptorWritten = true;
                m_bIsDescriptorRegenerating = false;
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to write descriptor file: '" + filePath + "'.", ex);
            }
            finally
            {
                // Clears the flag on every path, including the one where an exception was caught.
                m_bIsDescriptorRegenerating = false;
            }
        }

        /// <summary>
        /// Picks a protocol for the context file and asks it for a descriptor. It returns false,
        /// after logging, when no protocol matches or the protocol returns no descriptor. Otherwise
        /// it writes the file and returns whether the write succeeded. The cache is not touched.
        /// </summary>
        public bool GenerateDescriptor(string contextPath, string descriptorFilePath)
        {
            IIFWExternalAssetProtocol protocolObject = IFWExternalAssetFactory.CreateProtocolFromFile(ServicesLocator, contextPath);

            if (protocolObject == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot generate a descriptor for file " + contextPath + " : no compliant protocol found !", IFWLogPriority.Medium);
                return false;
            }

            IIFWExternalAssetDescriptor descriptor = protocolObject.GenerateDescriptor(contextPath);

            if (descriptor == null)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Cannot generate a descriptor for file " + contextPath + " : the associated protocol does not support reflection !", IFWLogPriority.Medium);
                return false;
            }

            WriteDescriptor(descriptor, descriptorFilePath);
            return m_bIsDescriptorWritten;
        }

        public bool RequiresUpdate(IIFWExternalAssetDescriptor fromApplication, IIFWExternalAssetDescriptor fromProject)
        {
            // True only when the application's version compares strictly greater; equal versions
            // return false.
            return fromApplication.Version.CompareTo(fromProject.Version) > 0;
        }

        /// <summary>
        /// Unsubscribes from the license service, then unsubscribes and disposes every cached
        /// descriptor before clearing the cache.
        /// </summary>
        public override void Dispose()
        {
            if (IFWLicenseService.Instance != null)
            {
                IFWLicenseService.Instance.EditionLevelChanged -= OnLicenseEditionLevelChanged;
            }

            foreach (var descriptor in m_refDescriptors.Values)
            {
                descriptor.DescriptorObsoleteNotified -= OnDescriptorObsoleteNotified;
                descriptor.Dispose();
            }

            m_refDescriptors.Clear();

            base.Dispose();
        }

        public void RaiseContextFileChanged(string contextPath)
        {
            if (ContextFileChanged != null)
            {
                ContextFileChanged(this, new IFWGenericEventArgs<string>(contextPath));
            }
        }

        /// <summary>
        /// Opens the file through WaitForFile and builds the descriptor from its JSON root,
        /// wrapping parse errors the same way as the web branch of ReadDescriptor.
        /// </summary>
        protected IFWExternalAssetDescriptor ReadDescriptorFromFile(string filePath)
        {
            using (FileStream stream = WaitForFile(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                JsonDictionary json = null;
                try
                {
                    json = JsonReader.Parse(stream) as JsonDictionary;
                }
                catch (Exception e)
                {
                    throw new IFWExternalAssetException("JSON is invalid !", e);
                }

                return serviceFactory.CreateService(json, CreateFactoryParameters(json)) as IFWExternalAssetDescriptor;
            }
        }

        /// <summary>
        /// Makes up to 10 attempts in all. Each of the first 9 IOExceptions is logged and followed
        /// by a 50 ms sleep, about 450 ms altogether, and the 10th is rethrown. Exceptions that are
        /// not IOException propagate at once.
        /// </summary>
        private FileStream WaitForFile(string fullPath, FileMode mode, FileAccess access, FileShare share)
        {
            int numTries = 0;
            while (true)
            {
                try
                {
                    var stream = new FileStream(fullPath, mode, access, share);
                    // Reading one byte checks that the file can really be read; an empty file
                    // returns -1 without throwing. The seek then rewinds the stream for the JSON
                    // parser.
                    stream.ReadByte();
                    stream.Seek(0,SeekOrigin.Begin);
                    return stream;
                }
                catch (IOException)
                {
                    numTries++;
                    if (numTries < 10)
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, fullPath + " locked, waiting...", IFWLogPriority.Medium);
                        System.Threading.Thread.Sleep(50);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        protected FactoryParameters CreateFactoryParameters(JsonDictionary json)
        {
            string rootUrlTemp = json.ContainsKey("rootUrl") ? json["rootUrl"] as string : null;

            if (rootUrlTemp != null)
            {
                if (rootUrlTemp.Contains("{") && rootUrlTemp.Contains("}"))
                {
                    // Interpret basePath.
                    string basePathTemp = json.ContainsKey("basePath") ? json["basePath"] as string : null;
                    if (basePathTemp != null)
                    {
                        return new IFWFactoryParameters(rootUrlTemp, basePathTemp);
                    }
                    else
                    {
                        return new IFWFactoryParameters(rootUrlTemp);
                    }
                }
                else
                {
                    // Existing behavior. Excell generated contexts are working with it.
                    string basePathTemp = json.ContainsKey("basePath") ? json["basePath"] as string : null;
                    if (basePathTemp != null)
                    {
                        return new FactoryParameters(rootUrlTemp, basePathTemp);
                    }
                    else
                    {
                        return new FactoryParameters(rootUrlTemp);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Ignores senders that are not descriptors and any notification that arrives during a
        /// write. Otherwise it detaches, uncaches and disposes the descriptor, then reads it again
        /// from the new path if one is given, else from its old Source. Reload failures are logged,
        /// not thrown.
        /// </summary>
        protected virtual void OnDescriptorObsoleteNotified(object sender, DescriptorPathEventArgs eventArgs)
        {
            IFWExternalAssetDescriptor descriptor = sender as IFWExternalAssetDescriptor;

            if (descriptor == null || this.m_bIsDescriptorRegenerating)
            {
                return;
            }

            IFWExternalAssetFactory.RemoveSingletonProtocolFromDescriptor(descriptor);

            descriptor.DescriptorObsoleteNotified -= OnDescriptorObsoleteNotified;
            Uri descriptorUri = descriptor.Source;
            m_refDescriptors.Remove(descriptorUri);
            descriptor.Dispose();

            IFWExternalAssetDescriptor result = null;

            try
            {
                if (!string.IsNullOrEmpty(eventArgs.NewDescriptorPath))
                {
                    // An absolute local path becomes a file Uri here, so ReadDescriptor takes its
                    // file branch.
                    descriptorUri = new Uri(eventArgs.NewDescriptorPath);
                }

                // The old entry was removed above, so this performs a fresh read unless the new
                // Uri is already cached, in which case the cached entry is returned.
                result = ReadDescriptor(descriptorUri) as IFWExternalAssetDescriptor;
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while reloading descriptor '" + descriptorUri + "'.", e);
            }

            if (result == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to refresh descriptor '" + descriptorUri + "'.");
            }
        }

        protected void OnLicenseEditionLevelChanged(object sender, EventArgs eventArgs)
        {
            // Copying the values to a list first means the loop is not disturbed if the dictionary
            // changes while UpdateAvailabilityInfo runs.
            List<IFWExternalAssetDescriptor> descriptorList = m_refDescriptors.Values.ToList();
            foreach (var descriptor in descriptorList)
            {
                descriptor.UpdateAvailabilityInfo();
            }
        }
    }
}

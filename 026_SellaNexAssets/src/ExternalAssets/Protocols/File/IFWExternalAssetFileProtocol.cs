/*
 * Loads one external asset from a local JSON or XML file named by a descriptor and exposes it as a
 * single named resource. When given a descriptor, the constructor calls LoadFile. LoadFile
 * requires exactly one dependency and one resource, picks a format from the protocol string,
 * deserializes the file with the shared converter for that format and wraps the result.
 * GetPropertyValue and GetExternalAssetInstance return that wrapper for the resource name. Nested
 * objects are wrapped through CreateObjectWrapperOverride with the same converter, so LoadFile has
 * to have run before any wrapping happens.
 */
#region Namespaces

using System;
using System.IO;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.Format;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;

#endregion

namespace SellaNex.Assets.ExternalAssets.Protocols.File
{
    public class IFWExternalAssetFileProtocol : IFWAbstractExternalAssetProtocol
    {
        private string m_sFilePath;
        private IIFWExternalAssetDataConverter m_refConverter;
        private IFWAbstractExternalObjectWrapper m_DataWrapper;
        private string m_sResourceName;
        /// <summary>
        /// Backs RequestDelay. The base constructor fills it from the descriptor through the
        /// overridden setter, before this class's constructor body runs LoadFile.
        /// </summary>
        protected int m_nRequestDelay;

        #region properties

        public string FilePath
        {
            get { return m_sFilePath; }
        }

        #endregion

        #region Overrides of IFWAbstractExternalAssetProtocol

        public override int RequestDelay
        {
            get { return m_nRequestDelay; }
            protected set { m_nRequestDelay = value; }
        }

        #endregion

        public IFWExternalAssetFileProtocol(IIFWServicesLocator servicesLocator,
            IFWExternalAssetDescriptor descriptor) : base(servicesLocator, descriptor)
        {
            // Loading happens only for a non-null descriptor. Without one, the resource name,
            // converter and wrapper all stay null.
            if (descriptor != null)
            {
                LoadFile();
            }
        }

        #region Overrides of IFWAbstractExternalAssetProtocol

        public override void Dispose()
        {
            base.Dispose();
        }

        public override object GetPropertyValue(string strPropertyName)
        {
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Getting Property " + strPropertyName, IFWLogPriority.Medium);
            // Matching uses the invariant culture and ignores case, so a resource named "Stations"
            // answers to "stations". Any other name returns null; descriptor parameters are not
            // consulted as they are in the base class.
            if (m_sResourceName.Equals(strPropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                return m_DataWrapper;
            }
            return null;
        }

        public override IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary)
        {
            // The cast yields null when the loaded wrapper is not an IFWAbstractDynamicDCVM or
            // when the summary names a different resource.
            return GetPropertyValue(summary.Name) as IFWAbstractDynamicDCVM;
        }

        public override IIFWExternalAssetDescriptor GenerateDescriptor(string contextPath)
        {
            // Always returns null here, whereas the base class returns the current descriptor.
            return null;
        }

        #endregion

        protected void LoadFile()
        {
            // Zero or several dependencies both throw before any file access. The single
            // dependency's local path is the file that gets read.
            if (Descriptor.Dependencies == null || Descriptor.Dependencies.Count != 1)
                throw new Exception(
                    "One _and only one_ file is expected in dependencies part of the descriptor '" +
                    Descriptor.Name + "'.");

            m_sFilePath = Descriptor.Dependencies[0].LocalPath;

            if (Descriptor.Resources == null || Descriptor.Resources.Count != 1)
                throw new Exception("One _and only one_ resource is expected in the descriptor '" +
                                    Descriptor.Name + "'.");

            // With exactly one entry, a single MoveNext positions the enumerator on the only key,
            // which becomes the resource name.
            var refEnumer = Descriptor.Resources.Keys.GetEnumerator();
            refEnumer.MoveNext();
            m_sResourceName = refEnumer.Current;

            var refInfo = new FileInfo(m_sFilePath);
            if (refInfo.Exists)
            {
                var refFormat = GetFileFormat();

                // The converter instance is cached per format and shared by every protocol that
                // asks for it. It must be stored here, because CreateObjectWrapperOverride reuses
                // it later.
                m_refConverter = IFWExternalAssetDataConverter.Get(refFormat);
                using (var refFile = new StreamReader(m_sFilePath))
                {
                    // A null result is treated as an empty or invalid file and raises an asset
                    // exception while the reader is still open; the using block then closes it.
                    var refData = m_refConverter.Deserialize(refFile);
                    if (refData == null)
                        throw new IFWExternalAssetException("The file " + m_sFilePath + " is empty or is not a valid " + refFormat + " file !");

                    // Since there is _only one_ resource by file, retrieve it.
                    var refTypeDescriptor = Descriptor.GetDescriptorTypeByName(m_sResourceName);
                    // This top-level wrapper is built directly by the converter, not through the
                    // base CreateObjectWrapper. It therefore does not enter the base wrapper
                    // cache.
                    m_DataWrapper = m_refConverter.CreateObjectWrapper(ServicesLocator, this, refTypeDescriptor, refData);
                    // Initialization has to follow creation so the wrapper's members reflect the
                    // resource's type descriptor.
                    m_DataWrapper.InitializeWrapperFromTypeDescriptor();
                }
            }
            else
            {
                throw new IFWExternalAssetException("File " + m_sFilePath + " does not exist !");
            }
        }

        private IFWExternalAssetDataConverter.Format GetFileFormat()
        {
            // The check is case-sensitive and tests "json" before "xml". For example, "file-json"
            // maps to JSON, a string containing both maps to JSON, and "FILE-JSON" throws.
            if (Descriptor.Protocol.Contains("json"))
                return IFWExternalAssetDataConverter.Format.JSON;

            if (Descriptor.Protocol.Contains("xml"))
                return IFWExternalAssetDataConverter.Format.XML;

            throw new IFWExternalAssetException("Unsupported protocol " + Descriptor.Protocol + " !");
        }

        #region Overrides of IFWAbstractExternalAssetProtocol

        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType,
                                                                                      object wrappedObject)
        {
            // Relies on m_refConverter having been set by LoadFile. Called before a successful
            // load, this dereferences null.
            return m_refConverter.CreateObjectWrapper(ServicesLocator, this, wrappedObjectType, wrappedObject);
        }

        #endregion
    }
}

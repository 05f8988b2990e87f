/*
 * Builds protocol handler objects for external assets, chosen either by the descriptor's protocol
 * name or by a file's extension. Excel protocols are shared: one instance is kept per unescaped
 * workbook path in a static dictionary. A later request for the same workbook reloads that
 * instance instead of creating a new one. Entries leave the dictionary when the protocol raises
 * Disposed or when one of the removal methods runs, and removal also drops that path from the
 * Excel cache. ResetSingletonProtocols resets every shared instance in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols.Dll;
using SellaNex.Assets.ExternalAssets.Protocols.Excel;
using SellaNex.Assets.ExternalAssets.Protocols.File;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript;
using SellaNex.Assets.ExternalAssets.Protocols.RestV2;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    public class IFWExternalAssetFactory
    {
        #region singleton manager
        /// <summary>
        /// Keyed by the unescaped absolute path of the Excel file. In the shown code only Excel
        /// protocols are ever stored here.
        /// </summary>
        private static readonly Dictionary<string, IIFWExternalAssetProtocol> _singletonInstances = new Dictionary<string, IIFWExternalAssetProtocol>();
        #endregion

        #region public API
        public static IIFWExternalAssetProtocol CreateProtocolFromDescriptor(IIFWServicesLocator servicesLocator, IFWExternalAssetDescriptor descriptor)
        {
            // Matching is case-insensitive because the name is lower-cased first, so "REST_JSON"
            // selects the REST protocol. Calling ToLower on a null Protocol throws before any case
            // is tried.
            switch (descriptor.Protocol.ToLower())
            {
                case "dll":
                case "native":
                    return new IFWExternalAssetDllProtocol(servicesLocator, descriptor);
                case "rest":
                case "rest_json":
                case "rest_xml":
                    return new IFWExternalAssetRestProtocol(servicesLocator, descriptor);
                case "excel":
                    var file = Uri.UnescapeDataString(IFWExternalAssetExcelProtocol.GetExcelFile(descriptor).AbsolutePath);
                    if (!_singletonInstances.ContainsKey(file))
                    {
                        var protocol = new IFWExternalAssetExcelProtocol(servicesLocator, descriptor);
                        // The Disposed handler removes this instance and its cache entry, so the
                        // next request for the same file constructs a fresh protocol.
                        protocol.Disposed += (sender, args) => RemoveSingletonProtocol(protocol);
                        _singletonInstances[file] = protocol;
                    }
                    else if (_singletonInstances[file] is IFWExternalAssetExcelProtocol)
                    {
                        (_singletonInstances[file] as IFWExternalAssetExcelProtocol).LoadExcelFile();
                    }
                    // Every caller asking for the same workbook receives this one shared instance,
                    // so any state it holds is seen by all of them.
                    return _singletonInstances[file];
                case "js":
                    return new IFWExternalAssetJavaScriptProtocol(servicesLocator, descriptor);
                case "file_xml":
                case "file_json":
                    return new IFWExternalAssetFileProtocol(servicesLocator, descriptor);
                default:
                    throw new System.Exception("Unknown external asset protocol " + descriptor.Protocol);
            }
        }

        /// <summary>
        /// Selection uses the extension alone, and the protocol is built with a null descriptor.
        /// The switch is case-sensitive, so ".XLSX", ".DLL" or any other extension returns null.
        /// </summary>
        public static IIFWExternalAssetProtocol CreateProtocolFromFile(IIFWServicesLocator servicesLocator, string filePath)
        {
            var extension = System.IO.Path.GetExtension(filePath);
            switch(extension)
            {
                case ".dll":
                    return new IFWExternalAssetDllProtocol(servicesLocator, null);
                case ".xlsx":
                    return new IFWExternalAssetExcelProtocol(servicesLocator, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Here Protocol is compared exactly to "excel", without the lower-casing used when
        /// creating. The protocol object is only dropped from the dictionary and cache, not
        /// disposed.
        /// </summary>
        public static void RemoveSingletonProtocol(IFWExternalAssetDescriptor descriptor)
        {
            if (descriptor != null && descriptor.Protocol == "excel")
            {
                var file = IFWExternalAssetExcelProtocol.GetExcelFile(descriptor);
                if (file != null)
                {
                    var filePath = Uri.UnescapeDataString(file.AbsolutePath);

                    RemoveExcelSingleton(filePath);
                }
            }
        }

        /// <summary>
        /// Removes the dictionary entry and the Excel cache entry for the same path together. A
        /// path that is not stored leaves both untouched.
        /// </summary>
        private static void RemoveExcelSingleton(string excelFile)
        {
            if (_singletonInstances.ContainsKey(excelFile))
            {
                _singletonInstances.Remove(excelFile);
                IFWExternalAssetExcelCache.GetCache().Remove(excelFile);
            }
        }

        /// <summary>
        /// Finds the key by scanning for this protocol value. The empty-key check covers
        /// FirstOrDefault returning a default pair when nothing matches.
        /// </summary>
        private static void RemoveSingletonProtocol(IIFWExternalAssetProtocol protocol)
        {
            if (_singletonInstances.ContainsValue(protocol))
            {
                string key = _singletonInstances.FirstOrDefault(x => x.Value == protocol).Key;

                if (!string.IsNullOrEmpty(key))
                {
                    _singletonInstances.Remove(key);
                    IFWExternalAssetExcelCache.GetCache().Remove(key);
                }
            }
        }

        /// <summary>
        /// The break right after removal is required. Continuing a foreach over a dictionary that
        /// has just been modified makes the next MoveNext throw InvalidOperationException.
        /// </summary>
        public static void RemoveSingletonProtocolFromDescriptor(IFWExternalAssetDescriptor descriptor)
        {
            foreach (KeyValuePair<string, IIFWExternalAssetProtocol> singleton in _singletonInstances)
            {
                IIFWExternalAssetProtocol protocol = singleton.Value;
                if (protocol.Descriptor == descriptor)
                {
                    RemoveSingletonProtocol(protocol);
                    break;
                }
            }
        }

        /// <summary>
        /// Resets each stored protocol but keeps it registered, so later requests still receive the
        /// same instances.
        /// </summary>
        public static void ResetSingletonProtocols()
        {
            foreach (KeyValuePair<string, IIFWExternalAssetProtocol> singleton in _singletonInstances)
            {
                IIFWExternalAssetProtocol protocol = singleton.Value;
                protocol.Reset();
            }
        }

        #endregion
    }
}

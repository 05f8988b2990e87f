using SellaNex.Helpers;
using SellaNex.Geometry;
using SellaNex.Platform.Trigger;
using SellaNex.Platform.Trigger.Model;
using SellaNex.Platform.Tracking.Gestures;
using SellaNex.Platform.Tracking.Tags;
#if NET_35
using SellaNex.Platform.Tracking.Emulation.Full;
#endif
using SellaNex.Platform.Transformation;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Animations;
using SellaNex.Presentation.Model.Callbacks;
using SellaNex.Presentation.Model.Data;
using SellaNex.Presentation.Model.Effects;
using SellaNex.Presentation.Model.Enums;
using SellaNex.Presentation.Model.Events;
using SellaNex.Presentation.Model.Geometry;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Sequences.Items;
using SellaNex.Presentation.Model.Shapes;
using SellaNex.Presentation.Model.Spaces;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.Tracking.Gestures;
using SellaNex.ServicesLocator.Interfaces.Tracking.Static;
using SellaNex.ServicesLocator.Interfaces.Tracking.Tags;
using SellaNex.ServicesLocator.Interfaces.Tracking.Touch;
using SellaNex.ServicesLocator.Interfaces.Trigger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace SellaNex.Presentation.Model.Xml
{
    /// <summary>
    /// Process definition deserialization
    /// </summary>
    public partial class Deserializer : IIFWServicesClient, System.IDisposable
    {
        #region Instance variables

        protected Dictionary<RemoteActionModel, string> m_mapRemoteActionToTarget = new Dictionary<RemoteActionModel, string>();
        protected List<string> m_lstLanguages = new List<string>();
        protected Dictionary<InvokeServiceModel, string> m_mapInvokeServiceModelToTarget = new Dictionary<InvokeServiceModel, string>();
        protected Dictionary<InvokeServiceModel, XObject> m_mapInvokeServiceModelToTargetXObject = new Dictionary<InvokeServiceModel, XObject>();
        protected Dictionary<NavigateModel, string> m_mapNavigateModelToRequestedSpace = new Dictionary<NavigateModel, string>();
        protected Dictionary<SpaceSequenceItemModel, string> m_mapSpaceSequenceItemToReferencedSpace = new Dictionary<SpaceSequenceItemModel, string>();
        protected Dictionary<ResourcePropertyValueModel, string> m_mapResourcePropertyValueToResourceKey = new Dictionary<ResourcePropertyValueModel, string>();
        protected Dictionary<SharedContractPropertyValueModel, string> m_mapSharedContractPropertyToContractName = new Dictionary<SharedContractPropertyValueModel, string>();
        protected Dictionary<ExternalAssetPropertyValueModel, string> m_mapExternalPropertyToExternalAssetName = new Dictionary<ExternalAssetPropertyValueModel, string>();
        protected Dictionary<VisualPropertyValueModel, string> m_mapVisualPropertyToVisualPath = new Dictionary<VisualPropertyValueModel, string>();
        protected Dictionary<CreateAssetModel, string> m_mapCreateAssetModelToTarget = new Dictionary<CreateAssetModel, string>();

        private static readonly Dictionary<string, string> c_GestureToEvent = new Dictionary<string, string>()
        {
            { "rfidtagdetected", "RFIDTagDetected" },
            { "rfidtaglost", "RFIDTagLost" },
            { "visualtagdown", "VisualTagDown" },
            { "visualtagmove", "VisualTagMove" },
            { "visualtagup", "VisualTagUp" }
        };
        #endregion

        #region Instance methods

        protected CreateAssetModel DeserializeCreateAssetAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CreateAsset")
                {
                    CreateAssetModel refModel = new CreateAssetModel() { ServicesLocator = ServicesLocator };
                    XAttribute targetAttribute = refElement.Attribute("Target");
                    if (targetAttribute != null) m_mapCreateAssetModelToTarget[refModel] = targetAttribute.Value;
                    return refModel;
                }
                string strError = "[Deserializer.DeserializeCreateAssetAction] " + refElement.Name + " item is not a CreateAsset action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.Medium);
                throw new Exception(strError);
            }
            else
            {
                string strError = "[Deserializer.DeserializeCreateAssetAction] can not deserialize a null reference !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.Medium);
                throw new Exception(strError);
            }
        }

        protected void FinalizeCreateAssetAction()
        {
            foreach (KeyValuePair<CreateAssetModel, string> refPair in m_mapCreateAssetModelToTarget)
            {
                CreateAssetModel refAction = refPair.Key;
                string strTarget = refPair.Value;
                PropertyValueModel refTarget = DeserializePropertyValue(strTarget, true);
                refAction.Target = refTarget;
                if (refAction.Target == null) IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Deserialiazer.FinalizeCreateAssetAction] Unknown target '" + strTarget + "' for CreateAsset action.", IFWLogPriority.Medium);
            }
        }

        #endregion
    }

    /// <summary>
    /// Display language related utility methods
    /// </summary>
    public class ResourceLanguageHelper
    {
        private const string OLD_LANGUAGES_DIRECTORY = "\\Language\\";
        private const string LANGUAGE_FILE_ROOT = "Language_";
        public const string TEXT_PROPERTY = "Text";

        /// <summary>
        /// Return the list of language file paths that were found in the
        /// language directory.
        /// </summary>
        /// <returns>List of language file paths</returns>
        public static FileInfo[] GetLanguageFiles(IIFWServicesLocator refServicesLocator)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get text language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    if (Directory.Exists(strPath))
                    {
                        DirectoryInfo refDataDirectoryInfo = new DirectoryInfo(strPath);
                        FileInfo[] arrLanguageFiles = refDataDirectoryInfo.GetFiles(LANGUAGE_FILE_ROOT + "*.xml");
                        if (arrLanguageFiles != null && arrLanguageFiles.Length > 0) return arrLanguageFiles;
                    }
                }
            }
            DirectoryInfo refLanguageDirectoryInfo = new DirectoryInfo(ConfigurationParser.ConfigurationDirectoryPath + OLD_LANGUAGES_DIRECTORY);
            if (refLanguageDirectoryInfo.Exists)
            {
                FileInfo[] arrLanguageFiles = refLanguageDirectoryInfo.GetFiles("*.xml");
                if (arrLanguageFiles != null && arrLanguageFiles.Length > 0) return arrLanguageFiles;
            }
            return null;
        }

        public static string GetAssociatedLanguage(FileInfo languageFile)
        {
            string strLanguage = Path.GetFileNameWithoutExtension(languageFile.FullName);
            if (strLanguage.StartsWith(LANGUAGE_FILE_ROOT))
                return strLanguage.Substring(LANGUAGE_FILE_ROOT.Length);
            return strLanguage;
        }

        public static Uri GetLanguageFlagUri(IIFWServicesLocator refServicesLocator, string language)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get image language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    FileInfo refLanguageFileInfo = new FileInfo(strPath + "\\" + "Language_" + language + ".png");
                    if (refLanguageFileInfo.Exists) return new Uri(refLanguageFileInfo.FullName, UriKind.RelativeOrAbsolute);
                }
            }
            DirectoryInfo refLanguageDirectoryInfo = new DirectoryInfo(ConfigurationParser.ConfigurationDirectoryPath + OLD_LANGUAGES_DIRECTORY);
            if (refLanguageDirectoryInfo.Exists)
            {
                FileInfo refLanguageFileInfo = new FileInfo(refLanguageDirectoryInfo.FullName + "\\" + language + ".png");
                if (refLanguageFileInfo.Exists) return new Uri(refLanguageFileInfo.FullName, UriKind.RelativeOrAbsolute);
            }
            return null;
        }

        public static FileInfo GetLanguageFile(IIFWServicesLocator refServicesLocator, string language)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    FileInfo refLanguageFileInfo = new FileInfo(strPath + "\\" + "Language_" + language + ".xml");
                    return refLanguageFileInfo;
                }
            }
            return null;
        }
    }
}

/*
 * Implements the current remote control web API. Most operations are forwarded to one shared
 * legacy UI manager through Run, which moves the call onto the WPF dispatcher and then sets the
 * response format. Operations that return streams or sizes (IFX, files, snapshots) call the static
 * helpers of the legacy non-UI service directly, so their status codes, content types and 404
 * handling match that service. SetServicesLocator pushes the locator into both this class and the
 * shared manager, and has to run before requests are served. The summary and license data are read
 * directly on the WCF thread without going through Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Windows;
using SellaNex.Licensing;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel.Services.RemoteControl.Response;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Operations of the current remote control API ("/telvefen"). WCF creates the instances itself,
    /// so the locator is static. The operations the legacy UI API already offers run through that
    /// implementation (which is never started itself) on the UI thread; files, IFX and snapshots
    /// are served here directly, since this host streams its responses.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PlayerRemoteControlWebservicesCallbacks : IPlayerRemoteControlWebservices
    {
        /// <summary>
        /// This is static because WCF creates the instances itself, and every request thread reads
        /// it.
        /// </summary>
        private static IIFWServicesLocator ServicesLocator = null;
        /// <summary>
        /// One manager is shared by all sessions and concurrent requests. When an application
        /// exists, Run sends each forwarded call to the UI thread.
        /// </summary>
        private static readonly LegacyPlayerRemoteControlUiWebservicesManager s_refPlayerActions = new LegacyPlayerRemoteControlUiWebservicesManager(null, null);

        public static void SetServicesLocator(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // The shared manager gets the same locator, so both paths of this API resolve services
            // from one source.
            s_refPlayerActions.ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Runs the call on the UI thread when there is one, then picks XML or JSON from the
        /// request's Accept header.
        /// </summary>
        private static T Run<T>(Func<LegacyPlayerRemoteControlUiWebservicesManager, T> refCall)
        {
            T refResult;
            // CheckAccess is false on WCF threads, so the call is sent to the dispatcher. Invoke
            // blocks the request thread until the UI thread has run it and returns its value. With
            // no WPF application, the call runs on the request thread.
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke rethrows any exception raised on the UI thread here, and that
                // skips the format setting below.
                refResult = Application.Current.Dispatcher.Invoke(() => refCall(s_refPlayerActions));
            }
            else
            {
                refResult = refCall(s_refPlayerActions);
            }
            // This runs back on the request thread after the dispatcher returns, so it sees this
            // request's WCF operation context.
            RemoteControlHelper.SetOutgoingResponseFormat();
            return refResult;
        }

        #region Experience navigation

        public bool ExecuteExperienceGotoSpace(string SpaceName, string TransitionName, string Duration, string ExtraParams)
        {
            // Arguments pass through as the raw strings received; parsing and validation are left
            // to the manager.
            return Run(p => p.ExecutePresentationGotoSpace(SpaceName, TransitionName, Duration, ExtraParams, null));
        }

        public bool ExecuteExperienceGoBackward(string TransitionName, string Duration, string ExtraParams)
        {
            return Run(p => p.ExecutePresentationGoBackward(TransitionName, Duration, ExtraParams, null));
        }

        public bool ExecuteExperienceGoForward(string TransitionName, string Duration, string ExtraParams)
        {
            return Run(p => p.ExecutePresentationGoForward(TransitionName, Duration, ExtraParams, null));
        }

        public bool ExecuteExperienceGoToPrevious(string TransitionName, string Duration, string ExtraParams)
        {
            return Run(p => p.ExecutePresentationGoToPrevious(TransitionName, Duration, ExtraParams, null));
        }

        public bool ExecuteExperienceGoToNext(string TransitionName, string Duration, string ExtraParams)
        {
            return Run(p => p.ExecutePresentationGoToNext(TransitionName, Duration, ExtraParams, null));
        }

        public bool ExecuteExperienceCallURL(string URL)
        {
            return Run(p => p.ExecutePresentationCallURL(URL, null));
        }

        public bool ExecuteExit()
        {
            return Run(p => p.ExecutePresentationExit(null));
        }

        public bool ExecuteExperienceRotate(string Duration)
        {
            return Run(p => p.ExecutePresentationRotate(Duration, null));
        }

        public bool ExecuteExperienceRun(string Application, string Parameters)
        {
            return Run(p => p.ExecutePresentationRun(Application, Parameters, null));
        }

        public bool ExecuteExperienceLog(string Value)
        {
            return Run(p => p.ExecutePresentationLog(Value, null));
        }

        public string ExecuteExperienceGetCurrentSpace()
        {
            return Run(p => p.ExecutePresentationGetCurrentSpace(null));
        }

        public List<string> ExecuteExperienceGetSpaceNames()
        {
            return Run(p => p.ExecutePresentationGetSpaceNames(null));
        }

        public List<string> ExecuteExperienceGetResources()
        {
            return Run(p => p.ExecutePresentationGetResources(null));
        }

        public string ExecuteExperienceGetName()
        {
            return Run(p => p.ExecutePresentationGetName(null));
        }

        public Stream ExecuteExperienceSnapshot(string JPEG_QUALITY_BETWEEN_0_AND_100, string WIDTH_PIXEL, string HEIGHT_PIXEL)
        {
            Stream refResult = null;

            try
            {
                // The window lookup and rendering both happen inside the delegate, so both run on
                // the UI thread. Quality falls back to the default when unparsable, and width or
                // height stay null.
                Func<Stream> refSnapshot = () => SnapshotMaker.GetWindowSnapshotAsStream(UIHelper.GetPlayerWindow(),
                    LegacyPlayerRemoteControlNonUIWebservicesCallbacks.ParseInt(JPEG_QUALITY_BETWEEN_0_AND_100) ?? SnapshotMaker.DEFAULT_JPEG_QUALITY,
                    LegacyPlayerRemoteControlNonUIWebservicesCallbacks.ParseInt(WIDTH_PIXEL),
                    LegacyPlayerRemoteControlNonUIWebservicesCallbacks.ParseInt(HEIGHT_PIXEL));

                // Unlike Run, this always uses Dispatcher.Invoke when an application exists.
                // Invoke called from the UI thread itself runs the delegate directly.
                refResult = Application.Current != null ? Application.Current.Dispatcher.Invoke(refSnapshot) : refSnapshot();
                // This is set on the request thread once the stream is ready. On an exception the
                // error is logged, null is returned and no content type is set.
                LegacyPlayerRemoteControlNonUIWebservicesCallbacks.SetOutgoingContent("image/jpeg", null);
            }
            catch (Exception e)
            {
                LegacyPlayerRemoteControlNonUIWebservicesCallbacks.NotifyError(ServicesLocator, "WebServices: can not execute 'snapshot'", e);
            }

            return refResult;
        }

        #endregion

        #region Experience files

        public Stream ExecutePlayerGetIFX()
        {
            // false selects XML. A missing experience gives 404 and a null stream.
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetIFXAsStream(ServicesLocator, false);
        }

        public void ExecutePlayerGetIFXSize()
        {
            // Reports a size without a body. The IFX is built and serialized in full just to count
            // its UTF-8 bytes, so the length equals what ExecutePlayerGetIFX would send for the
            // same state.
            SetContentSize(LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetIFXContent(ServicesLocator, false), "text/xml");
        }

        public ExperienceInfos ExecutePlayerGetIFXSummary()
        {
            ExperienceInfos refInfos = null;

            // Read on the request thread, not through Run. A missing service, presentation or
            // model gives a null summary.
            if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNavigationService>())
            {
                var refPresentationVM = ServicesLocator.Resolve<IPlayerNavigationService>().PresentationVM;
                if (refPresentationVM != null && refPresentationVM.Model != null)
                {
                    refInfos = new ExperienceInfos();
                    refInfos.Id = refPresentationVM.Model.Id;
                    refInfos.LastModificationDate = refPresentationVM.Model.LastModificationDate;
                    refInfos.ApiNumber = refPresentationVM.Model.ApiNumber;
                }
            }

            // The format is set whether or not a summary was found.
            RemoteControlHelper.SetOutgoingResponseFormat();
            return refInfos;
        }

        public Stream ExecutePlayerGetIFXAsJson()
        {
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetIFXAsStream(ServicesLocator, true);
        }

        public void ExecutePlayerGetIFXAsJsonSize()
        {
            // Same measurement as the XML size, but for the JSON form with the application/json
            // type.
            SetContentSize(LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetIFXContent(ServicesLocator, true), "application/json");
        }

        public Stream ExecutePlayerGetFileByUri(string Uri, string DesiredLanguage)
        {
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetPlayerFile(ServicesLocator, Uri, DesiredLanguage);
        }

        public Stream ExecuteFileGetPlayerData(string FilePath)
        {
            // FilePath is added to the data prefix unchanged; resolution and 404 handling happen
            // in GetPlayerFile.
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetPlayerFile(ServicesLocator, LegacyPlayerRemoteControlNonUIWebservicesCallbacks.URI_PREFIX_PLAYER_DATA + FilePath, null);
        }

        public void ExecuteFileGetPlayerDataSize(string FilePath)
        {
            long? nSize = LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetPlayerFileSize(ServicesLocator, LegacyPlayerRemoteControlNonUIWebservicesCallbacks.URI_PREFIX_PLAYER_DATA + FilePath);
            // Example: an existing 2048-byte file gives 200 with Content-Length 2048. A missing
            // file, or a URI that is not a local file, gives 404 with no length.
            LegacyPlayerRemoteControlNonUIWebservicesCallbacks.SetOutgoingContent(null, nSize, nSize.HasValue ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.NotFound);
        }

        public Stream ExecuteFileGetPlayerLocal(string FilePath)
        {
            // Same as the data variant, but under the local prefix.
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetPlayerFile(ServicesLocator, LegacyPlayerRemoteControlNonUIWebservicesCallbacks.URI_PREFIX_PLAYER_LOCAL + FilePath, null);
        }

        public Stream ExecuteFileGetPlayerResource(string ResourceName, string DesiredLanguage)
        {
            // The resource name is added to the navigation service's resource prefix, and
            // DesiredLanguage goes to the resolver together with that URI.
            return LegacyPlayerRemoteControlNonUIWebservicesCallbacks.GetPlayerFile(ServicesLocator, PlayerNavigationService.URI_PREFIX_PLAYER_RESOURCES + ResourceName, DesiredLanguage);
        }

        private static void SetContentSize(string strContent, string strContentType)
        {
            if (strContent != null)
            {
                // The length is the UTF-8 byte count. A 10-character string containing one é gives
                // 11, because é takes two bytes.
                LegacyPlayerRemoteControlNonUIWebservicesCallbacks.SetOutgoingContent(strContentType, System.Text.Encoding.UTF8.GetByteCount(strContent));
            }
            else
            {
                // No content means 404 with neither type nor length set.
                LegacyPlayerRemoteControlNonUIWebservicesCallbacks.SetOutgoingContent(null, null, System.Net.HttpStatusCode.NotFound);
            }
        }

        #endregion

        #region Player, current space, assets and shared contracts

        public List<string> ExecutePlayerGetSupportedFeatures()
        {
            // Player, current-space, asset and shared-contract operations all follow one pattern:
            // they go through Run, and the manager's result is returned in the format Run
            // selected.
            return Run(p => p.ExecutePlayerGetSupportedFeatures(null));
        }

        public List<string> ExecuteCurrentSpaceGetContent()
        {
            return Run(p => p.ExecuteCurrentSpaceGetContent(null));
        }

        public string ExecuteCurrentSpaceGetElementAt(string X_PIXELS_OR_NORMALIZED, string Y_PIXELS_OR_NORMALIZED, string ARE_COORDINATES_NORMALIZED)
        {
            // Coordinates and the normalized flag stay strings here; the manager decides how to
            // read them.
            return Run(p => p.ExecuteCurrentSpaceGetElementAt(X_PIXELS_OR_NORMALIZED, Y_PIXELS_OR_NORMALIZED, ARE_COORDINATES_NORMALIZED, null));
        }

        public List<Property> ExecuteCurrentSpaceGetProperties(string ReturnExtraProperties)
        {
            return Run(p => p.ExecuteCurrentSpaceGetProperties(ReturnExtraProperties, null));
        }

        public TypedValue ExecuteCurrentSpaceGetProperty(string PropertyName)
        {
            return Run(p => p.ExecuteCurrentSpaceGetProperty(PropertyName, null));
        }

        public List<string> ExecuteCurrentSpaceGetActions(string ReturnExtraActions)
        {
            return Run(p => p.ExecuteCurrentSpaceGetActions(ReturnExtraActions, null));
        }

        public List<Parameter> ExecuteCurrentSpaceGetActionParameters(string Action)
        {
            return Run(p => p.ExecuteCurrentSpaceGetActionParameters(Action, null));
        }

        public bool ExecuteCurrentSpaceAction(string Action)
        {
            return Run(p => p.ExecuteCurrentSpaceAction(Action, null));
        }

        public List<AssetActions> ExecuteCurrentSpaceGetAssetsAndActions()
        {
            return Run(p => p.ExecuteCurrentSpaceGetAssetsAndActions(null));
        }

        public List<Property> ExecuteAssetOrCollectionGetProperties(string AssetOrCollectionName, string ReturnExtraProperties)
        {
            return Run(p => p.ExecuteAssetOrCollectionGetProperties(AssetOrCollectionName, ReturnExtraProperties, null));
        }

        public TypedValue ExecuteAssetOrCollectionGetProperty(string AssetOrCollectionName, string PropertyName)
        {
            return Run(p => p.ExecuteAssetOrCollectionGetProperty(AssetOrCollectionName, PropertyName, null));
        }

        public List<string> ExecuteAssetOrCollectionGetActions(string AssetOrCollectionName, string ReturnExtraActions)
        {
            return Run(p => p.ExecuteAssetOrCollectionGetActions(AssetOrCollectionName, ReturnExtraActions, null));
        }

        public List<Parameter> ExecuteAssetOrCollectionGetActionParameters(string AssetOrCollectionName, string Action)
        {
            return Run(p => p.ExecuteAssetOrCollectionGetActionParameters(AssetOrCollectionName, Action, null));
        }

        public bool ExecuteAssetOrCollectionAction(string AssetOrCollectionName, string Action)
        {
            return Run(p => p.ExecuteAssetOrCollectionAction(AssetOrCollectionName, Action, null));
        }

        public bool ExecuteAssetOrCollectionAddAction(string AssetOrCollectionName, string Trigger, string Target, string Action)
        {
            return Run(p => p.ExecuteAssetOrCollectionAddAction(AssetOrCollectionName, Trigger, Target, Action, null));
        }

        public List<string> ExecuteSharedContractGetAll()
        {
            return Run(p => p.ExecuteSharedContractGetAll(null));
        }

        public List<string> ExecuteSharedContractGetActions(string ContractName, string ReturnExtraActions)
        {
            return Run(p => p.ExecuteSharedContractGetActions(ContractName, ReturnExtraActions, null));
        }

        public List<Parameter> ExecuteSharedContractGetActionParameters(string ContractName, string Action)
        {
            return Run(p => p.ExecuteSharedContractGetActionParameters(ContractName, Action, null));
        }

        public bool ExecuteSharedContractAction(string ContractName, string Action)
        {
            return Run(p => p.ExecuteSharedContractAction(ContractName, Action, null));
        }

        #endregion

        #region USB export and inputs

        public bool ExecuteUSBAddItem(string Name)
        {
            // USB and input operations also go through Run, so the manager handles them on the UI
            // thread when an application exists.
            return Run(p => p.ExecuteUSBAddItem(Name, null));
        }

        public bool ExecuteUSBRemoveItem(string Name)
        {
            return Run(p => p.ExecuteUSBRemoveItem(Name, null));
        }

        public bool ExecuteUSBExport()
        {
            return Run(p => p.ExecuteUSBExport(null));
        }

        public bool ExecuteUSBClear()
        {
            return Run(p => p.ExecuteUSBClear(null));
        }

        public bool ExecuteInputTagDetected(string TagValue)
        {
            return Run(p => p.ExecuteInputTagDetected(TagValue, null));
        }

        public bool ExecuteInputTagLost(string TagValue)
        {
            return Run(p => p.ExecuteInputTagLost(TagValue, null));
        }

        public bool ExecuteInputTag(string TagValue)
        {
            return Run(p => p.ExecuteInputTag(TagValue, null));
        }

        public List<TuioClientInformation> ExecuteInputTuioGetInfos()
        {
            return Run(p => p.ExecuteInputTuioGetInfos(null));
        }

        #endregion

        public LicenseInfos ExecutePlayerGetLicenseInfos()
        {
            // Built on the request thread from the license service singleton rather than through
            // Run, and a new object is returned on each call.
            LicenseInfos refLicenseInfos = new LicenseInfos();
            refLicenseInfos.Id = IFWLicenseService.Instance.LicenseId.ToString();
            refLicenseInfos.Tier = IFWLicenseService.Instance.EditionLevel;
            refLicenseInfos.LicenseUser = IFWLicenseService.Instance.CustomerEmail;
            // User is a lower-cased copy of LicenseUser using the current culture's casing rules.
            // Both stay null when CustomerEmail is null.
            refLicenseInfos.User = refLicenseInfos.LicenseUser != null ? refLicenseInfos.LicenseUser.ToLower() : null;
            // This operation bypasses Run, so it sets the response format itself.
            RemoteControlHelper.SetOutgoingResponseFormat();
            return refLicenseInfos;
        }
    }
}

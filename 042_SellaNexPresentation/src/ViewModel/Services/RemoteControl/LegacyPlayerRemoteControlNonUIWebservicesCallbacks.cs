using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using SellaNex.Presentation.Model.Json;
using SellaNex.Presentation.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Operations of the (legacy) non-UI inner webserver: snapshots of a screen area and the files
    /// of the experience. WCF creates the instances itself, so the locator is static. The file
    /// helpers are shared with the current remote control API.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class LegacyPlayerRemoteControlNonUIWebservicesCallbacks : ILegacyPlayerRemoteControlNonUIWebservices
    {
        public const string URI_PREFIX_PLAYER_DATA = "player://data/";
        public const string URI_PREFIX_PLAYER_LOCAL = "player://local/";

        /// <summary>
        /// This is static because WCF builds the instances itself. Operations run concurrently on
        /// WCF threads, not the UI thread, and all of them read this one reference.
        /// </summary>
        private static IIFWServicesLocator ServicesLocator = null;

        public static void SetServicesLocator(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Logs at Medium priority through the locator's logger. With no locator, only the message
        /// is written to the console and the exception is dropped.
        /// </summary>
        public static void NotifyError(IIFWServicesLocator refServicesLocator, string strError, Exception ex = null)
        {
            if (refServicesLocator != null)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strError, ex, IFWLogPriority.Medium);
            }
            else
            {
                Console.WriteLine(strError);
            }
        }

        #region ILegacyPlayerRemoteControlNonUIWebservices

        public Stream ExecuteScreenSnapshot(string JPEG_QUALITY_BETWEEN_0_AND_100, string DESIREDWIDTH_PIXEL, string DESIREDHEIGHT_PIXEL, string X_PIXEL, string Y_PIXEL, string WIDTH_PIXEL, string HEIGHT_PIXEL)
        {
            Stream refResult = null;

            try
            {
                // Each missing or unparsable coordinate becomes 0, so with no arguments the area
                // is a zero-size rectangle at the origin.
                Rect rectArea = new Rect(ParseInt(X_PIXEL) ?? 0, ParseInt(Y_PIXEL) ?? 0, ParseInt(WIDTH_PIXEL) ?? 0, ParseInt(HEIGHT_PIXEL) ?? 0);
                // Quality falls back to the snapshot default, and the desired width and height
                // stay null when they cannot be parsed.
                refResult = SnapshotMaker.GetAreaSnapshotAsStream(rectArea, ParseInt(JPEG_QUALITY_BETWEEN_0_AND_100) ?? SnapshotMaker.DEFAULT_JPEG_QUALITY, ParseInt(DESIREDWIDTH_PIXEL), ParseInt(DESIREDHEIGHT_PIXEL));
                // The content type is set only after the snapshot succeeds. On an exception the
                // error is logged and null is returned.
                SetOutgoingContent("image/jpeg", null);
            }
            catch (Exception e)
            {
                NotifyError(ServicesLocator, "WebServices: can not execute 'snapshot'", e);
            }

            return refResult;
        }

        public Stream ExecuteGetIP3(string XML_OR_JSON)
        {
            // Only "json", in any casing, selects JSON; null or any other value gives XML.
            return GetIFXAsStream(ServicesLocator, "json".Equals(XML_OR_JSON, StringComparison.OrdinalIgnoreCase));
        }

        public Stream ExecuteGetPlayerUri(string Uri, string DesiredLanguage)
        {
            return GetPlayerFile(ServicesLocator, Uri, DesiredLanguage);
        }

        public Stream ExecuteGetPlayerData(string FilePath)
        {
            return GetPlayerFile(ServicesLocator, URI_PREFIX_PLAYER_DATA + FilePath, null);
        }

        public Stream ExecuteGetPlayerLocal(string FilePath)
        {
            return GetPlayerFile(ServicesLocator, URI_PREFIX_PLAYER_LOCAL + FilePath, null);
        }

        public Stream ExecuteGetPlayerResource(string ResourceName, string DesiredLanguage)
        {
            return GetPlayerFile(ServicesLocator, PlayerNavigationService.URI_PREFIX_PLAYER_RESOURCES + ResourceName, DesiredLanguage);
        }

        #endregion

        #region Shared helpers

        /// <summary>
        /// The experience as IFX (XML) or as IFX.JSON. Null when no experience is played or when
        /// the navigation service refuses to expose it (play-only experiences).
        /// </summary>
        public static string GetIFXContent(IIFWServicesLocator refServicesLocator, bool bJson)
        {
            IPlayerNavigationService refNavigationService = GetNavigationService(refServicesLocator);
            // The IFX element also gates the JSON branch. When it is null nothing is returned,
            // even though the JSON is built from the presentation model and not from this element.
            XElement xIFX = refNavigationService != null ? refNavigationService.GetIFX() : null;

            if (xIFX == null)
            {
                return null;
            }

            if (bJson)
            {
                JsonSerializer refSerializer = new JsonSerializer();
                refSerializer.ServicesLocator = refServicesLocator;
                return JsonConvert.SerializeObject(refSerializer.SerializeToJSON(refNavigationService.PresentationVM.Model));
            }

            return xIFX.ToString();
        }

        public static Stream GetIFXAsStream(IIFWServicesLocator refServicesLocator, bool bJson)
        {
            string strContent = null;

            try
            {
                // Exceptions are logged and leave the content null, so they end in a 404 just like
                // an absent experience.
                strContent = GetIFXContent(refServicesLocator, bJson);
            }
            catch (Exception e)
            {
                NotifyError(refServicesLocator, "WebServices: can not execute 'getip3'", e);
            }

            if (strContent == null)
            {
                SetOutgoingContent(null, null, HttpStatusCode.NotFound);
                return null;
            }

            SetOutgoingContent(bJson ? "application/json" : "text/xml", null);
            // The whole document is encoded into memory as UTF-8. The size operations measure the
            // same string, so their reported length matches this body.
            return new MemoryStream(Encoding.UTF8.GetBytes(strContent));
        }

        /// <summary>
        /// Resolves a 'player://...' URI (resources, aliases) through the navigation service.
        /// </summary>
        public static Uri ResolvePlayerUri(IIFWServicesLocator refServicesLocator, string strUri, string strDesiredLanguage)
        {
            IPlayerNavigationService refNavigationService = GetNavigationService(refServicesLocator);
            return refNavigationService != null ? refNavigationService.TryInterpreteUri(strUri, strDesiredLanguage) : null;
        }

        public static Stream GetPlayerFile(IIFWServicesLocator refServicesLocator, string strUri, string strDesiredLanguage)
        {
            Stream refResult = null;

            try
            {
                Uri refUri = ResolvePlayerUri(refServicesLocator, strUri, strDesiredLanguage);
                // Outside a WCF operation there is no response to stream into, so no file is read
                // and the result stays null.
                if (WebOperationContext.Current != null)
                {
                    refResult = FileSystem.GetStreamFromFile(refUri, WebOperationContext.Current);
                }
            }
            catch (Exception e)
            {
                NotifyError(refServicesLocator, "WebServices: can not get file '" + strUri + "'", e);
            }

            // This covers a thrown exception and also a resolver or file system that found
            // nothing. Without a context, SetOutgoingContent has no effect.
            if (refResult == null)
            {
                SetOutgoingContent(null, null, HttpStatusCode.NotFound);
            }

            return refResult;
        }

        /// <summary>
        /// Size of the local file behind a 'player://...' URI, or null when there is none.
        /// </summary>
        public static long? GetPlayerFileSize(IIFWServicesLocator refServicesLocator, string strUri)
        {
            Uri refUri = ResolvePlayerUri(refServicesLocator, strUri, null);

            // Only an absolute file URI pointing to an existing file gives a size. URIs that do
            // not map to a local file give null.
            if (refUri != null && refUri.IsAbsoluteUri && refUri.IsFile && File.Exists(refUri.LocalPath))
            {
                return new FileInfo(refUri.LocalPath).Length;
            }

            return null;
        }

        public static void SetOutgoingContent(string strContentType, long? nContentLength, HttpStatusCode eStatus = HttpStatusCode.OK)
        {
            // Without a current operation context the call does nothing, so the helpers can run
            // outside a request with no effect.
            if (WebOperationContext.Current != null)
            {
                // The status is always written. The content type and length are written only when
                // given; a null type leaves the type unset here.
                WebOperationContext.Current.OutgoingResponse.StatusCode = eStatus;
                if (strContentType != null)
                {
                    WebOperationContext.Current.OutgoingResponse.ContentType = strContentType;
                }
                if (nContentLength.HasValue)
                {
                    WebOperationContext.Current.OutgoingResponse.ContentLength = nContentLength.Value;
                }
            }
        }

        public static int? ParseInt(string strValue)
        {
            int nValue;
            // Uses int.TryParse with default culture settings. "80" gives 80, while "", null,
            // "12.5" and "abc" give null, so callers can apply their own default.
            return int.TryParse(strValue, out nValue) ? nValue : (int?)null;
        }

        private static IPlayerNavigationService GetNavigationService(IIFWServicesLocator refServicesLocator)
        {
            // HasService is checked first, so an unregistered service gives null without a Resolve
            // call.
            if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNavigationService>())
            {
                return refServicesLocator.Resolve<IPlayerNavigationService>();
            }
            return null;
        }

        #endregion
    }
}

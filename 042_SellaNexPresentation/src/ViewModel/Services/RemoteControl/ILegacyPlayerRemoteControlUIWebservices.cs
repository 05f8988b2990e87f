/*
 * Declares the HTTP GET surface of a remote-control service for a running presentation, built on
 * WCF's web programming model. Each operation maps one URI template onto the method of the same
 * name in an implementing class. The operations are grouped as presentation-wide commands,
 * current-space queries and actions, asset or collection operations, shared contracts, a USB
 * export queue and simulated input. Every argument arrives as a string bound from a path segment
 * or query value. Scalar and list results pass through the web serializer, while Stream results
 * are written to the response body as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.ComponentModel;
using SellaNex.Presentation.ViewModel.Services.RemoteControl.Response;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Every operation uses WebGet, so commands that change state, such as exit, runapplication or
    /// performexport, are triggered by a plain GET request. A query variable left out of a request
    /// binds as null instead of causing a mismatch, so any query-bound parameter can reach the
    /// implementation as null.
    /// </summary>
    [ServiceContract]
    public interface ILegacyPlayerRemoteControlUIWebservices
    {
        #region Presentation

        /// <summary>
        /// Query values bind to parameters by the names in braces, not by position. For example,
        /// presentation/gotospace?target=Intro&amp;duration=500 gives SpaceName "Intro" and
        /// Duration "500", and gives null for TransitionName, ExtraParams and XML_OR_JSON.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/gotospace?target={SpaceName}&transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}&responseformat={XML_OR_JSON}")]
        [Description("Go to the space specified in the Target parameter")]
        bool ExecutePresentationGotoSpace(string SpaceName, string TransitionName, string Duration, string ExtraParams, string XML_OR_JSON);

        /// <summary>
        /// The four navigation routes share the same transition, duration, extraparams and
        /// responseformat query shape, so a client switches between them by changing only the final
        /// path segment.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/backward?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}&responseformat={XML_OR_JSON}")]
        [Description("Go backward")]
        bool ExecutePresentationGoBackward(string TransitionName, string Duration, string ExtraParams, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/forward?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}&responseformat={XML_OR_JSON}")]
        [Description("Go forward")]
        bool ExecutePresentationGoForward(string TransitionName, string Duration, string ExtraParams, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/previous?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}&responseformat={XML_OR_JSON}")]
        [Description("Go to the previous space")]
        bool ExecutePresentationGoToPrevious(string TransitionName, string Duration, string ExtraParams, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/next?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}&responseformat={XML_OR_JSON}")]
        [Description("Go to the next space")]
        bool ExecutePresentationGoToNext(string TransitionName, string Duration, string ExtraParams, string XML_OR_JSON);

        /// <summary>
        /// The target URL travels as a query value, so a caller must percent-encode any &amp; or =
        /// inside it. Otherwise the outer query string is split at those characters and the URL
        /// reaches the method cut short.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/callurl?url={URL}&responseformat={XML_OR_JSON}")]
        [Description("Call a URL")]
        bool ExecutePresentationCallURL(string URL, string XML_OR_JSON);

        /// <summary>
        /// Only the format parameter exists here, so a bare GET on presentation/exit with no query
        /// at all still matches and invokes it.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/exit?responseformat={XML_OR_JSON}")]
        [Description("Exit your TelveFen Experience")]
        bool ExecutePresentationExit(string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/rotate?duration={Duration}&responseformat={XML_OR_JSON}")]
        [Description("Rotate by 180°")]
        bool ExecutePresentationRotate(string Duration, string XML_OR_JSON);

        /// <summary>
        /// Application and Parameters are two separate query values, each delivered as one decoded
        /// string. Nothing at this layer splits Parameters into separate arguments.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/runapplication?application={Application}&parameters={Parameters}&responseformat={XML_OR_JSON}")]
        [Description("Run an application")]
        bool ExecutePresentationRun(string Application, string Parameters, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/log?value={Value}&responseformat={XML_OR_JSON}")]
        [Description("Log")]
        bool ExecutePresentationLog(string Value, string XML_OR_JSON);

        /// <summary>
        /// A string result is still serialized, so the client receives it wrapped in the response
        /// format rather than as raw text. Only Stream-returning operations hand back raw bytes.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/getcurrentspace?responseformat={XML_OR_JSON}")]
        [Description("Get current space of your TelveFen Experience")]
        string ExecutePresentationGetCurrentSpace(string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/getspaces?responseformat={XML_OR_JSON}")]
        [Description("Get all spaces of your TelveFen Experience")]
        List<string> ExecutePresentationGetSpaceNames(string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/getresources?responseformat={XML_OR_JSON}")]
        [Description("Get all resources defined in your exprience")]
        List<string> ExecutePresentationGetResources(string XML_OR_JSON);

        /// <summary>
        /// This route has no responseformat because the image comes back as a raw Stream. The
        /// template does not enforce the 0 to 100 range in the quality variable's name, and any
        /// text binds to all three parameters.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/snapshot?quality={JPEG_QUALITY_BETWEEN_0_AND_100}&desiredwidth={WIDTH_PIXEL}&desiredheight={HEIGHT_PIXEL}")]
        [Description("Take a snapshot of your TelveFen Experience")]
        Stream ExecutePresentationSnapshot(string JPEG_QUALITY_BETWEEN_0_AND_100, string WIDTH_PIXEL, string HEIGHT_PIXEL);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/name?responseformat={XML_OR_JSON}")]
        [Description("Get the name of your TelveFen Experience")]
        string ExecutePresentationGetName(string XML_OR_JSON);

        /// <summary>
        /// This operation accepts responseformat but returns a Stream, which is written unchanged.
        /// The format value therefore only matters if the implementation reads it itself.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "getip3?responseformat={XML_OR_JSON}")]
        [Description("Get the IP3 file of our TelveFen Experience")]
        Stream ExecutePlayerGetIP3(string XML_OR_JSON);

        /// <summary>
        /// Uri is a query value rather than a path, so a scheme URI containing its own colon and
        /// slashes arrives in one piece once percent-decoded.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "getfile?uri={Uri}&language={DesiredLanguage}")]
        [Description("Get a file referenced by a 'player://XXXX' URI")]
        Stream ExecutePlayerGetFileByUri(string Uri, string DesiredLanguage);

        /// <summary>
        /// The * wildcard captures the rest of the path, slashes included, so player/data/a/b/c.png
        /// binds FilePath to "a/b/c.png". A wildcard may appear only as the final segment of a
        /// template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "player/data/{*FilePath}")]
        [Description("Get a data of the TelveFen Experience (equivalent to player://data/FILEPATH")]
        Stream ExecuteFileGetPlayerData(string FilePath);

        [OperationContract]
        [WebGet(UriTemplate = "player/local/{*FilePath}")]
        [Description("Get a local file of the TelveFen Experience (equivalent to player://local/FILEPATH")]
        Stream ExecuteFileGetPlayerLocal(string FilePath);

        /// <summary>
        /// ResourceName is a single segment with no wildcard, so a resource name containing a slash
        /// will not match this template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "player/resources/{ResourceName}?language={DesiredLanguage}")]
        [Description("Get a resource of the TelveFen Experience (equivalent to player://resources/RESOURCENAME)")]
        Stream ExecuteFileGetPlayerResource(string ResourceName, string DesiredLanguage);

        [OperationContract]
        [WebGet(UriTemplate = "player/features?responseformat={XML_OR_JSON}")]
        [Description("Get all player supported features")]
        List<string> ExecutePlayerGetSupportedFeatures(string XML_OR_JSON);

        #endregion

        #region Space

        /// <summary>
        /// When WCF matches templates, literal segments win over variable ones. So getcontent,
        /// getelementat, getproperties, getproperty, getactions, getactionparameters and
        /// allAssetsAndActions are matched before presentation/currentspace/{action}. A space
        /// action sharing one of those names cannot be reached through the generic route.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getcontent?responseformat={XML_OR_JSON}")]
        [Description("Get content of the current space")]
        List<string> ExecuteCurrentSpaceGetContent(string XML_OR_JSON);

        /// <summary>
        /// The x value, the y value and the normalized flag arrive as three independent strings.
        /// The template does not relate them, so whether x=0.5 or x=640 is meaningful depends only
        /// on how the implementation reads the flag.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getelementat?x={X_PIXELS_OR_NORMALIZED}&y={Y_PIXELS_OR_NORMALIZED}&normalizedcoordinates={ARE_COORDINATES_NORMALIZED}&responseformat={XML_OR_JSON}")]
        [Description("Get the topmost element that contains the point (x, y)")]
        string ExecuteCurrentSpaceGetElementAt(string X_PIXELS_OR_NORMALIZED, string Y_PIXELS_OR_NORMALIZED, string ARE_COORDINATES_NORMALIZED, string XML_OR_JSON);

        /// <summary>
        /// returnallproperties is a textual flag. Leaving it out of the query binds
        /// ReturnExtraProperties as null rather than false.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getproperties?returnallproperties={ReturnExtraProperties}&responseformat={XML_OR_JSON}")]
        [Description("Get all properties of the current space")]
        List<Property> ExecuteCurrentSpaceGetProperties(string ReturnExtraProperties, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getproperty?property={PropertyName}&responseformat={XML_OR_JSON}")]
        [Description("Get the value of a property of the current space")]
        TypedValue ExecuteCurrentSpaceGetProperty(string PropertyName, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getactions?returnallactions={ReturnExtraActions}&responseformat={XML_OR_JSON}")]
        [Description("Get all actions of the current space")]
        List<string> ExecuteCurrentSpaceGetActions(string ReturnExtraActions, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/getactionparameters?action={Action}&responseformat={XML_OR_JSON}")]
        [Description("Get all parameters of an action of our current space")]
        List<Parameter> ExecuteCurrentSpaceGetActionParameters(string Action, string XML_OR_JSON);

        /// <summary>
        /// For example, presentation/currentspace/play?responseformat=json binds action to "play".
        /// Because {action} is one segment, an action name containing a slash cannot be expressed
        /// here.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{action}?responseformat={XML_OR_JSON}")]
        [Description("Perform an action on the current space")]
        bool ExecuteCurrentSpaceAction(string action, string XML_OR_JSON);

        #endregion

        #region AssetOrCollection

        /// <summary>
        /// Returns one list that pairs each asset with its actions and their parameters, where the
        /// per-asset getactions and getactionparameters routes would otherwise need one request
        /// each.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/allAssetsAndActions?responseformat={XML_OR_JSON}")]
        [Description("Get all assets of our current space, with associated actions and parameters")]
        List<AssetActions> ExecuteCurrentSpaceGetAssetsAndActions(string XML_OR_JSON);

        /// <summary>
        /// The asset and collection routes mirror the current-space ones with the name inserted as
        /// an extra segment. A literal final segment selects one of the query routes, and any other
        /// final segment falls through to {AssetOrCollectionName}/{action}.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/getproperties?returnallproperties={ReturnExtraProperties}&responseformat={XML_OR_JSON}")]
        [Description("Get all properties of an asset or collection")]
        List<Property> ExecuteAssetOrCollectionGetProperties(string AssetOrCollectionName, string ReturnExtraProperties, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/getproperty?property={PropertyName}&responseformat={XML_OR_JSON}")]
        [Description("Get the value of a property of an asset or collection")]
        TypedValue ExecuteAssetOrCollectionGetProperty(string AssetOrCollectionName, string PropertyName, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/getactions?returnallactions={ReturnExtraActions}&responseformat={XML_OR_JSON}")]
        [Description("Get all actions of an asset or collection")]
        List<string> ExecuteAssetOrCollectionGetActions(string AssetOrCollectionName, string ReturnExtraActions, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/getactionparameters?action={Action}&responseformat={XML_OR_JSON}")]
        [Description("Get all parameters of an action of an asset or collection")]
        List<Parameter> ExecuteAssetOrCollectionGetActionParameters(string AssetOrCollectionName, string Action, string XML_OR_JSON);

        /// <summary>
        /// For example, presentation/currentspace/Logo/hide binds AssetOrCollectionName to "Logo"
        /// and action to "hide". Actions named getproperties, getproperty, getactions or
        /// getactionparameters are captured by the literal routes above instead.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/{action}?responseformat={XML_OR_JSON}")]
        [Description("Perform an action on an asset or collection")]
        bool ExecuteAssetOrCollectionAction(string AssetOrCollectionName, string action, string XML_OR_JSON);

        /// <summary>
        /// This template has five segments, so it never competes with the four-segment asset
        /// routes. Trigger comes from the path, while Target and Action come from the query and
        /// bind as null when absent.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/currentspace/{AssetOrCollectionName}/{Trigger}/addAction?target={Target}&action={Action}&responseformat={XML_OR_JSON}")]
        [Description("Add a new action on an asset or collection")]
        bool ExecuteAssetOrCollectionAddAction(string AssetOrCollectionName, string Trigger, string Target, string Action, string XML_OR_JSON);

        #endregion

        #region SharedContracts

        /// <summary>
        /// The literal sharedcontracts segment keeps these routes apart from the currentspace ones,
        /// even though both have the same number of segments after presentation.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/sharedcontracts/getcontracts?responseformat={XML_OR_JSON}")]
        [Description("Get all shared contracts of the TelveFen Experience")]
        List<string> ExecuteSharedContractGetAll(string XML_OR_JSON);


        [OperationContract]
        [WebGet(UriTemplate = "presentation/sharedcontracts/{ContractName}/getactions?returnallactions={ReturnExtraActions}&responseformat={XML_OR_JSON}")]
        [Description("Get all actions of a shared contract")]
        List<string> ExecuteSharedContractGetActions(string ContractName, string ReturnExtraActions, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "presentation/sharedcontracts/{ContractName}/getactionparameters?action={Action}&responseformat={XML_OR_JSON}")]
        [Description("Get all parameters of an action of a shared contract")]
        List<Parameter> ExecuteSharedContractGetActionParameters(string ContractName, string Action, string XML_OR_JSON);

        /// <summary>
        /// The precedence rule applies here too: getactions and getactionparameters in the last
        /// segment go to the query routes rather than being performed as contract actions.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/sharedcontracts/{ContractName}/{action}?responseformat={XML_OR_JSON}")]
        [Description("Perform an action of a shared contract")]
        bool ExecuteSharedContractAction(string ContractName, string action, string XML_OR_JSON);

        #endregion

        #region USB

        /// <summary>
        /// The four USB routes work on the export queue named in their descriptions. Items are
        /// added or removed one Name at a time, then performexport or clear acts on the whole
        /// queue. The contract imposes no call order, so performexport may arrive while the queue
        /// is empty.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "export/usb/additem?name={Name}&responseformat={XML_OR_JSON}")]
        [Description("Add an item to the USB export queue")]
        bool ExecuteUSBAddItem(string Name, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "export/usb/removeitem?name={Name}&responseformat={XML_OR_JSON}")]
        [Description("Remove an item from the USB export queue")]
        bool ExecuteUSBRemoveItem(string Name, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "export/usb/performexport?responseformat={XML_OR_JSON}")]
        [Description("Copy assets in the USB export queue onto the attached USB key")]
        bool ExecuteUSBExport(string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "export/usb/clear?responseformat={XML_OR_JSON}")]
        [Description("Clear the USB export queue")]
        bool ExecuteUSBClear(string XML_OR_JSON);

        #endregion

        #region Input

        /// <summary>
        /// Detection and loss are separate routes, so a client can keep a tag present across
        /// several requests. The tag route sends both events in one request. In all three routes
        /// the spec query value binds to TagValue.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "input/tags/tagdetected?spec={TagValue}&responseformat={XML_OR_JSON}")]
        [Description("Simulate a tag detection")]
        bool ExecuteInputTagDetected(string TagValue, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "input/tags/taglost?spec={TagValue}&responseformat={XML_OR_JSON}")]
        [Description("Simulate a tag loss")]
        bool ExecuteInputTagLost(string TagValue, string XML_OR_JSON);

        [OperationContract]
        [WebGet(UriTemplate = "input/tags/tag?spec={TagValue}&responseformat={XML_OR_JSON}")]
        [Description("Simulate a tag detection followed by a tag loss")]
        bool ExecuteInputTag(string TagValue, string XML_OR_JSON);

        /// <summary>
        /// Returns one TuioClientInformation entry per port, serialized in the requested response
        /// format like the other list results.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "input/tuio/getinfos?responseformat={XML_OR_JSON}")]
        [Description("Get information about all TUIO ports that can be used to send multitouch events to the TelveFen Experience")]
        List<TuioClientInformation> ExecuteInputTuioGetInfos(string XML_OR_JSON);

        #endregion

    }
}

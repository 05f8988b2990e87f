using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    [ServiceContract]
    public interface IPlayerRemoteControlWebservices
    {
        #region Compatibility with OW 4
        ///<summary>
        ///Go to the space specified in the Target parameter
        ///</summary>
        [OperationContract]
        [Description("Go to the space specified in the Target parameter")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/gotospace?target={SpaceName}&transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}")]
        bool ExecuteExperienceGotoSpace(string SpaceName, string TransitionName, string Duration, string ExtraParams);

        ///<summary>
        ///Go backward
        ///</summary>
        [OperationContract]
        [Description("Go backward")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/backward?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}")]
        bool ExecuteExperienceGoBackward(string TransitionName, string Duration, string ExtraParams);

        ///<summary>
        ///Go forward
        ///</summary>
        [OperationContract]
        [Description("Go forward")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/forward?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}")]
        bool ExecuteExperienceGoForward(string TransitionName, string Duration, string ExtraParams);

        ///<summary>
        ///Go to the previous space
        ///</summary>
        [OperationContract]
        [Description("Go to the previous space")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/previous?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}")]
        bool ExecuteExperienceGoToPrevious(string TransitionName, string Duration, string ExtraParams);

        ///<summary>
        ///Go to the next space
        ///</summary>
        [OperationContract]
        [Description("Go to the next space")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/next?transition={TransitionName}&duration={Duration}&extraparams={ExtraParams}")]
        bool ExecuteExperienceGoToNext(string TransitionName, string Duration, string ExtraParams);

        ///<summary>
        ///Call a URL
        ///</summary>
        [OperationContract]
        [Description("Call a URL")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/callurl")]
        bool ExecuteExperienceCallURL(string URL);

        ///<summary>
        ///Exit your TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Exit your TelveFen Experience")]
        [WebInvoke(Method = "POST", UriTemplate = "player/exit")]
        bool ExecuteExit();

        ///<summary>
        ///Rotate by 180°
        ///</summary>
        [OperationContract]
        [Description("Rotate by 180°")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/rotate")]
        bool ExecuteExperienceRotate(string Duration);

        ///<summary>
        ///Run an application
        ///</summary>
        [OperationContract]
        [Description("Run an application")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/run?application={Application}&parameters={Parameters}")]
        bool ExecuteExperienceRun(string Application, string Parameters);

        ///<summary>
        ///Log
        ///</summary>
        [OperationContract]
        [Description("Log")]
        [WebInvoke(Method = "PUT", UriTemplate = "experience/log")]
        bool ExecuteExperienceLog(string Value);

        ///<summary>
        ///Get current space of your TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get current space of your TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentSpace")]
        String ExecuteExperienceGetCurrentSpace();

        ///<summary>
        ///Get all spaces of your TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get all spaces of your TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/spaces")]
        System.Collections.Generic.List<String> ExecuteExperienceGetSpaceNames();

        ///<summary>
        ///Get all resources defined in your experience
        ///</summary>
        [OperationContract]
        [Description("Get all resources defined in your experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/resources")]
        System.Collections.Generic.List<String> ExecuteExperienceGetResources();

        ///<summary>
        ///Take a snapshot of your TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Take a snapshot of your TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/snapshot?quality={JPEG_QUALITY_BETWEEN_0_AND_100}&desiredwidth={WIDTH_PIXEL}&desiredheight={HEIGHT_PIXEL}")]
        System.IO.Stream ExecuteExperienceSnapshot(string JPEG_QUALITY_BETWEEN_0_AND_100, string WIDTH_PIXEL, string HEIGHT_PIXEL);

        ///<summary>
        ///Get the name of your TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get the name of your TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/name")]
        String ExecuteExperienceGetName();

        ///<summary>
        ///Get the IFX file of our TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get the IFX file of our TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/ifx")]
        System.IO.Stream ExecutePlayerGetIFX();
        #endregion


        ///<summary>
        ///Get the IFX file size of our TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get the IFX file size of our TelveFen Experience")]
        [WebInvoke(Method = "HEAD", UriTemplate = "experience/ifx")]
        void ExecutePlayerGetIFXSize();

        ///<summary>
        ///Get basic informations of our TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get basic informations of our TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/ifx/summary")]
        ExperienceInfos ExecutePlayerGetIFXSummary();

        ///<summary>
        ///Get the IFX.JSON file of our TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get the IFX.JSON file of our TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/ifx.json")]
        System.IO.Stream ExecutePlayerGetIFXAsJson();

        ///<summary>
        ///Get the IFX.JSON file size of our TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get the IFX.JSON file size of our TelveFen Experience")]
        [WebInvoke(Method = "HEAD", UriTemplate = "experience/ifx.json")]
        void ExecutePlayerGetIFXAsJsonSize();

        ///<summary>
        ///Get a file referenced by a 'player://XXXX' URI
        ///</summary>
        [OperationContract]
        [Description("Get a file referenced by a 'player://XXXX' URI")]
        [WebInvoke(Method = "GET", UriTemplate = "player/getfile?uri={Uri}&language={DesiredLanguage}")]
        System.IO.Stream ExecutePlayerGetFileByUri(string Uri, string DesiredLanguage);

        ///<summary>
        ///Get a data of the TelveFen Experience (equivalent to player://data/FILEPATH
        ///</summary>
        [OperationContract]
        [Description("Get a data of the TelveFen Experience (equivalent to player://data/FILEPATH")]
        [WebInvoke(Method = "GET", UriTemplate = "player/data/{*FilePath}")]
        System.IO.Stream ExecuteFileGetPlayerData(string FilePath);

        ///<summary>
        ///Get a data size of the TelveFen Experience (equivalent to player://data/FILEPATH
        ///</summary>
        [OperationContract]
        [Description("Get a data size of the TelveFen Experience (equivalent to player://data/FILEPATH")]
        [WebInvoke(Method = "HEAD", UriTemplate = "player/data/{*FilePath}")]
        void ExecuteFileGetPlayerDataSize(string FilePath);

        ///<summary>
        ///Get a local file of the TelveFen Experience (equivalent to player://local/FILEPATH
        ///</summary>
        [OperationContract]
        [Description("Get a local file of the TelveFen Experience (equivalent to player://local/FILEPATH")]
        [WebInvoke(Method = "GET", UriTemplate = "player/local/{*FilePath}")]
        System.IO.Stream ExecuteFileGetPlayerLocal(string FilePath);

        ///<summary>
        ///Get a resource of the TelveFen Experience (equivalent to player://resources/RESOURCENAME)
        ///</summary>
        [OperationContract]
        [Description("Get a resource of the TelveFen Experience (equivalent to player://resources/RESOURCENAME)")]
        [WebInvoke(Method = "GET", UriTemplate = "player/resources/{ResourceName}?language={DesiredLanguage}")]
        System.IO.Stream ExecuteFileGetPlayerResource(string ResourceName, string DesiredLanguage);

        ///<summary>
        ///Get all player supported features
        ///</summary>
        [OperationContract]
        [Description("Get all player supported features")]
        [WebInvoke(Method = "GET", UriTemplate = "player/features")]
        System.Collections.Generic.List<String> ExecutePlayerGetSupportedFeatures();

        ///<summary>
        ///Get content of the current space
        ///</summary>
        [OperationContract]
        [Description("Get content of the current space")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/content")]
        System.Collections.Generic.List<string> ExecuteCurrentSpaceGetContent();

        ///<summary>
        ///Get the topmost element that contains the point (x, y)
        ///</summary>
        [OperationContract]
        [Description("Get the topmost element that contains the point (x, y)")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/elementat?x={X_PIXELS_OR_NORMALIZED}&y={Y_PIXELS_OR_NORMALIZED}&normalizedcoordinates={ARE_COORDINATES_NORMALIZED}")]
        string ExecuteCurrentSpaceGetElementAt(string X_PIXELS_OR_NORMALIZED, string Y_PIXELS_OR_NORMALIZED, string ARE_COORDINATES_NORMALIZED);

        ///<summary>
        ///Get all properties of the current space
        ///</summary>
        [OperationContract]
        [Description("Get all properties of the current space")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/properties?returnallproperties={ReturnExtraProperties}")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Property> ExecuteCurrentSpaceGetProperties(string ReturnExtraProperties);
        
        ///<summary>
        ///Get the value of a property of the current space
        ///</summary>
        [OperationContract]
        [Description("Get the value of a property of the current space")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/properties/{PropertyName}")]
        SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.TypedValue ExecuteCurrentSpaceGetProperty(string PropertyName);

        ///<summary>
        ///Get all actions of the current space
        ///</summary>
        [OperationContract]
        [Description("Get all actions of the current space")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/actions?returnallactions={ReturnExtraActions}")]
        System.Collections.Generic.List<String> ExecuteCurrentSpaceGetActions(string ReturnExtraActions);

        ///<summary>
        ///Get all parameters of an action of our current space
        ///</summary>
        [OperationContract]
        [Description("Get all parameters of an action of our current space")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/actions/{Action}/parameters")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Parameter> ExecuteCurrentSpaceGetActionParameters(string Action);

        ///<summary>
        ///Perform an action on the current space
        ///</summary>
        [OperationContract]
        [Description("Perform an action on the current space")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/currentspace/actions/{Action}")]
        bool ExecuteCurrentSpaceAction(string Action);

        ///<summary>
        ///Get all assets of our current space, with associated actions and parameters
        ///</summary>
        [OperationContract]
        [Description("Get all assets of our current space, with associated actions and parameters")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/allAssetsAndActions")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.AssetActions> ExecuteCurrentSpaceGetAssetsAndActions();

        ///<summary>
        ///Get all properties of an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Get all properties of an asset or collection")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/properties?returnallproperties={ReturnExtraProperties}")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Property> ExecuteAssetOrCollectionGetProperties(string AssetOrCollectionName, string ReturnExtraProperties);

        ///<summary>
        ///Get the value of a property of an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Get the value of a property of an asset or collection")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/properties/{PropertyName}")]
        SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.TypedValue ExecuteAssetOrCollectionGetProperty(string AssetOrCollectionName, string PropertyName);

        ///<summary>
        ///Get all actions of an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Get all actions of an asset or collection")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/actions?returnallactions={ReturnExtraActions}")]
        System.Collections.Generic.List<String> ExecuteAssetOrCollectionGetActions(string AssetOrCollectionName, string ReturnExtraActions);

        ///<summary>
        ///Get all parameters of an action of an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Get all parameters of an action of an asset or collection")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/actions/{Action}/parameters")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Parameter> ExecuteAssetOrCollectionGetActionParameters(string AssetOrCollectionName, string Action);

        ///<summary>
        ///Perform an action on an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Perform an action on an asset or collection")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/{Action}")]
        bool ExecuteAssetOrCollectionAction(string AssetOrCollectionName, string Action);

        ///<summary>
        ///Add a new action on an asset or collection
        ///</summary>
        [OperationContract]
        [Description("Add a new action on an asset or collection")]
        [WebInvoke(Method = "PUT", UriTemplate = "experience/currentspace/{AssetOrCollectionName}/when/{Trigger}/do/{Target}/{Action}")]
        bool ExecuteAssetOrCollectionAddAction(string AssetOrCollectionName, string Trigger, string Target, string Action);

        ///<summary>
        ///Get all shared contracts of the TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get all shared contracts of the TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/sharedcontracts")]
        System.Collections.Generic.List<String> ExecuteSharedContractGetAll();

        ///<summary>
        ///Get all actions of a shared contract
        ///</summary>
        [OperationContract]
        [Description("Get all actions of a shared contract")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/sharedcontracts/{ContractName}/actions?returnallactions={ReturnExtraActions}")]
        System.Collections.Generic.List<String> ExecuteSharedContractGetActions(string ContractName, string ReturnExtraActions);

        ///<summary>
        ///Get all parameters of an action of a shared contract
        ///</summary>
        [OperationContract]
        [Description("Get all parameters of an action of a shared contract")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/sharedcontracts/{ContractName}/actions/{Action}/parameters")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Parameter> ExecuteSharedContractGetActionParameters(string ContractName, string Action);

        ///<summary>
        ///Perform an action of a shared contract
        ///</summary>
        [OperationContract]
        [Description("Perform an action of a shared contract")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/sharedcontracts/{ContractName}/actions/{Action}")]
        bool ExecuteSharedContractAction(string ContractName, string Action);

        ///<summary>
        ///Add an item to the USB export queue
        ///</summary>
        [OperationContract]
        [Description("Add an item to the USB export queue")]
        [WebInvoke(Method = "PUT", UriTemplate = "experience/export/usb/item")]
        bool ExecuteUSBAddItem(string Name);

        ///<summary>
        ///Remove an item from the USB export queue
        ///</summary>
        [OperationContract]
        [Description("Remove an item from the USB export queue")]
        [WebInvoke(Method = "DELETE", UriTemplate = "experience/export/usb/item")]
        bool ExecuteUSBRemoveItem(string Name);

        ///<summary>
        ///Copy assets in the USB export queue onto the attached USB key
        ///</summary>
        [OperationContract]
        [Description("Copy assets in the USB export queue onto the attached USB key")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/export/usb/perform")]
        bool ExecuteUSBExport();

        ///<summary>
        ///Clear the USB export queue
        ///</summary>
        [OperationContract]
        [Description("Clear the USB export queue")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/export/usb/clear")]
        bool ExecuteUSBClear();

        ///<summary>
        ///Simulate a tag detection
        ///</summary>
        [OperationContract]
        [Description("Simulate a tag detection")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/input/tag/{TagValue}/detected")]
        bool ExecuteInputTagDetected(string TagValue);

        ///<summary>
        ///Simulate a tag loss
        ///</summary>
        [OperationContract]
        [Description("Simulate a tag loss")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/input/tag/{TagValue}/lost")]
        bool ExecuteInputTagLost(string TagValue);

        ///<summary>
        ///Simulate a tag detection followed by a tag loss
        ///</summary>
        [OperationContract]
        [Description("Simulate a tag detection followed by a tag loss")]
        [WebInvoke(Method = "POST", UriTemplate = "experience/input/tag/{TagValue}")]
        bool ExecuteInputTag(string TagValue);

        ///<summary>
        ///Get information about all TUIO ports that can be used to send multitouch events to the TelveFen Experience
        ///</summary>
        [OperationContract]
        [Description("Get information about all TUIO ports that can be used to send multitouch events to the TelveFen Experience")]
        [WebInvoke(Method = "GET", UriTemplate = "experience/input/tuio/infos")]
        System.Collections.Generic.List<SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.TuioClientInformation> ExecuteInputTuioGetInfos();

        ///<summary>
        ///Get basic information on player license
        ///</summary>
        [OperationContract]
        [Description("Get basic information on player license")]
        [WebInvoke(Method = "GET", UriTemplate = "player/license")]
        LicenseInfos ExecutePlayerGetLicenseInfos();
    }
}

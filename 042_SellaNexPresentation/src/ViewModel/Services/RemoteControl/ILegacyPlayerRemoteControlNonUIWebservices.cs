using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.ComponentModel;
    
namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Provides a set of standard Web Services operated by the LEGACY Remote Control component of TelveFen, backed by the (LEGACY mode) NON-UI LOCAL WEBSERVER.<br/>
    /// All operations that provide through a return value the result of the execution of that service are synchronous.<br/>    
    /// </summary>
    [ServiceContract]
    public interface ILegacyPlayerRemoteControlNonUIWebservices // nomenclature imposed (don't change it!)
    {
        /// <summary>
        /// Take a snapshot of your remote TelveFen Experience
        /// </summary>
        /// <param name="JPEG_QUALITY_BETWEEN_0_AND_100">Quality of the JPEG image. Should be an integer between 0 and 100</param>
        /// <param name="DESIREDWIDTH_PIXEL">Desired width of the image snapshot (it is adapted to the aspect ratio of the source snapshot)</param>
        /// <param name="DESIREDHEIGHT_PIXEL">Desired height of the image snapshot (it is adapted to the aspect ratio of the source snapshot)</param>
        /// <param name="X_PIXEL">Starting X of the region of the snapshot desired, in pixels (starting at zero, to the left)</param>
        /// <param name="Y_PIXEL">Starting Y of the region of the snapshot desired, in pixels (starting at zero, to the top)</param>
        /// <param name="WIDTH_PIXEL">Width of the region of the snapshot desired, in pixels</param>
        /// <param name="HEIGHT_PIXEL">Height of the region of the snapshot desired, in pixels</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "presentation/snapshot?quality={JPEG_QUALITY_BETWEEN_0_AND_100}&desiredwidth={DESIREDWIDTH_PIXEL}&desiredheight={DESIREDHEIGHT_PIXEL}&areax={X_PIXEL}&areay={Y_PIXEL}&areawidth={WIDTH_PIXEL}&areaheight={HEIGHT_PIXEL}")]
        [Description("Take a snapshot of your remote TelveFen Experience")]
        Stream ExecuteScreenSnapshot(string JPEG_QUALITY_BETWEEN_0_AND_100, string DESIREDWIDTH_PIXEL, string DESIREDHEIGHT_PIXEL, string X_PIXEL, string Y_PIXEL, string WIDTH_PIXEL, string HEIGHT_PIXEL);

        /// <summary>
        /// Get the ifx file of our TelveFen Experience
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "getip3?responseformat={XML_OR_JSON}")]
        [Description("Get the ifx file of our TelveFen Experience")]
        Stream ExecuteGetIP3(string XML_OR_JSON);

        /// <summary>
        /// Get a file referenced by a 'player://XXXX' URI
        /// </summary>
        /// <param name="Uri">'player://XXXX' URI</param>
        /// <param name="DesiredLanguage">Language code you wants (ex: en-EN)</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "getfile?uri={Uri}&language={DesiredLanguage}")]
        [Description("Get a file referenced by a 'player://XXXX' URI")]
        Stream ExecuteGetPlayerUri(string Uri, string DesiredLanguage);

        /// <summary>
        /// Get a data of the TelveFen Experience (equivalent to player://data/FILEPATH
        /// </summary>
        /// <param name="FilePath">Relative path of the file we would like to be extracted in our TelveFen Experience data</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "player/data/{*FilePath}")]
        [Description("Get a data of the TelveFen Experience (equivalent to player://data/FILEPATH")]
        Stream ExecuteGetPlayerData(string FilePath);

        /// <summary>
        /// Get a local file of the TelveFen Experience (equivalent to player://local/FILEPATH
        /// </summary>
        /// <param name="FilePath">Relative path of the file we would like to be extracted in our TelveFen Experience data</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "player/local/{*FilePath}")]
        [Description("Get a local file of the TelveFen Experience (equivalent to player://local/FILEPATH")]
        Stream ExecuteGetPlayerLocal(string FilePath);

        /// <summary>
        /// Get a resource of the TelveFen Experience (equivalent to player://resources/RESOURCENAME)
        /// </summary>
        /// <param name="ResourceName">Resource Name</param>
        /// <param name="DesiredLanguage">Language code you wants (ex: en-EN)</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "player/resources/{ResourceName}?language={DesiredLanguage}")]
        [Description("Get a resource of the TelveFen Experience (equivalent to player://resources/RESOURCENAME)")]
        Stream ExecuteGetPlayerResource(string ResourceName, string DesiredLanguage);
    }        
}

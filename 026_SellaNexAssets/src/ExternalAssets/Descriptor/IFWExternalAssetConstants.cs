/*
 * Defines string key constants in two groups: current keys, all prefixed "if.", and older
 * spellings grouped under Deprecated.
 */
namespace SellaNex.Assets.ExternalAssets.Descriptor
{
  /// <summary>
  /// These are const fields, so their values are compiled into the code that references them, and
  /// changing one means rebuilding that code.
  /// </summary>
  public class IFWExternalAssetConstants
  {
    #region Infos

    public const string DEPENDENCIES_TOKEN = "if.dependencies";

    public const string SYSTEM_DEPENDENCIES_TOKEN = "if.systemDependencies";

    public const string ZIP_COMPRESSION = "if.zipCompression";

    public const string CATEGORY = "if.category";

    public const string REQUEST_DELAY = "if.requestDelay";

    public const string IS_INTERFACE_ASSET = "if.interfaceAsset";

    public const string IS_EXPORT_INTERFACE = "if.shareInterface";

    public const string IS_EXPORT_METHOD = "if.shareMethod";

    public const string IS_CONVERTER_METHOD = "if.converter";

    public const string TEMPLATE_DESIGN_ACCELERATOR = "if.templateDesignAccelerator";

    public const string EVENTS = "if.events";

    public const string JS_ENGINE = "if.jsEngine";

    #endregion

    #region Deprecated

    /// <summary>
    /// Most older keys lack the "if." prefix, but the last two keep it.
    /// </summary>
    public const string OLD_IS_INTERFACE_ASSET = "isInterfaceAsset";

    public const string OLD_IS_EXTERNAL_ASSET = "isExternalAsset";

    public const string OLD_TEMPLATE_DESIGN_ACCELERATOR = "templateDesignAccelerator";

    public const string OLD_DEPENDENCIES_TOKEN = "dependencies";

    public const string OLD_SYSTEM_DEPENDENCIES_TOKEN = "systemDependencies";

    public const string OLD_CATEGORY = "category";

    public const string OLD_REQUEST_DELAY = "requestDelay";

    public const string OLD_EVENTS = "events";

    /// <summary>
    /// These are the counterparts of IS_EXPORT_INTERFACE and IS_EXPORT_METHOD, whose current values
    /// say "share" where these say "export".
    /// </summary>
    public const string OLD_IS_EXPORT_INTERFACE = "if.exportInterface";

    public const string OLD_IS_EXPORT_METHOD = "if.exportMethod";

    #endregion
  }
}

namespace SellaNex.Composer.Extensibility.Attributes
{
    /// <summary>
    /// Define property from an external asset to be injected into a designer (used for example for converter assets in binding views).
    /// </summary>
    public class DesignExternalAssetConverterDefinitionAttribute : System.Attribute
    {
        #region Public Properties
        /// <summary>
        /// The external asset name.
        /// </summary>
        public string ExternalAssetName { get; set; }

        /// <summary>
        ///  The name of the method defined in the external asset which will be called with the given parameter.
        /// </summary>
        public string MethodName { get; set; }
        #endregion
    }
}

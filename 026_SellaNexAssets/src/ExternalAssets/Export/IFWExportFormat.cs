namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// Enums defining export format of external assets
    /// </summary>
    public enum IFWExportFormat 
    {
        /// <summary>
        /// Export data is returned as a URI, for example of a media file.
        /// </summary>
        Uri,
        /// <summary>
        /// Export data is returned as a dictionary of named values.
        /// </summary>
        Dictionary
    };
}

namespace SellaNex.Composer.Utilities.Model
{
    /// <summary>
    /// Kind of value a ServiceUriParameterModelStub edits: a path under the local or data folder,
    /// an explicit uri, a presentation resource, or a plain value (eNone).
    /// </summary>
    public enum UriTypes
    {
        eNone,
        eLocal,
        eData,
        eExplicit,
        eResource
    }
}

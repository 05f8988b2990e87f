namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// Event handler for asynchronous trigger events coming from an embedded javascript engine
    /// </summary>
    public delegate void IFWJavaScriptAsyncEventHandler(object sender, IFWJavaScriptAsyncEventArgs args);
}

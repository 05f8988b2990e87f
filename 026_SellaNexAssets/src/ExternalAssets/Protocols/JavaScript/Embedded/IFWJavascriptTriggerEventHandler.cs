namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// Event handler for trigger events coming from an embedded javascript engine
    /// </summary>
    public delegate void IFWJavascriptTriggerEventHandler(object sender, IFWJavascriptTriggerEventArgs args);
}

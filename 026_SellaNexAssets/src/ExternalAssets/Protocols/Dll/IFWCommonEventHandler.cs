namespace SellaNex.Assets.ExternalAssets.Protocols.Dll
{
    /// <summary>
    /// Delegate for a common event in the dll protocol
    /// </summary>
    /// <param name="source">The object which send the event</param>
    /// <param name="e">The infomation about the event</param>
    public delegate void IFWCommonEventHandler(object source, IFWCommonEventArgs e);
}

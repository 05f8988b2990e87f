namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// Delegate called when a call to an asynchronous method of an external asset protocol terminates
    /// </summary>
    /// <param name="result">Result of the execution of the method</param>
    public delegate void IFWExternalAsyncResultHandler(IFWExternalAsyncResult result);
}

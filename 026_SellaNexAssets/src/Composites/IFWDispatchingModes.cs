namespace SellaNex.Assets.Composites
{
    /// <summary>
    /// How often a dispatchable tree event is delivered.
    /// </summary>
    public enum IFWDispatchingModes
    {
        eDispatched = 0,
        eDispatchedOnce,
        eDispatchedUntilUsed
    }
}

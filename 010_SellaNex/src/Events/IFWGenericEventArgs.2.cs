namespace SellaNex.Events
{
    /// <summary>
    /// Handler for events carrying one typed payload.
    /// </summary>
    public delegate void IFWGenericEventHandler<T>(object sender, IFWGenericEventArgs<T> args);
}

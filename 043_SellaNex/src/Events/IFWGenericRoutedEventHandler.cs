namespace SellaNex.Events
{
    /// <summary>
    /// Represents the method that will handle a routed event.
    /// </summary>
    public delegate void IFWGenericRoutedEventHandler<T, U>(object sender, IFWGenericRoutedEventArgs<T, U> args);

    /// <summary>
    /// Represents the method that will handle a routed event.
    /// </summary>
    public delegate void IFWGenericRoutedEventHandler<T>(object sender, IFWGenericRoutedEventArgs<T> args);
}

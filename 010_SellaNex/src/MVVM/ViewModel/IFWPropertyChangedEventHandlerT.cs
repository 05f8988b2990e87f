using System;

namespace SellaNex.MVVM.ViewModel
{
    /// <summary>
    /// Represents the event handler called after a <see cref="IIFWViewModel"/> property has changng.
    /// </summary>
    /// <typeparam name="T">Type of the property value.</typeparam>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event aruments.</param>
    public delegate void IFWPropertyChangedEventHandler<T>(object sender, IFWPropertyChangedEventArgs<T> args);
}

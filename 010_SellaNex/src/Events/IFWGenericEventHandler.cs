/*
 * Declares an event handler signature carrying generic event arguments with two type parameters.
 */
namespace SellaNex.Events
{
    public delegate void IFWGenericEventHandler<T, U>(object sender, IFWGenericEventArgs<T,U> args);
}

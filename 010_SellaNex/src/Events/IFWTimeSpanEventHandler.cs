/*
 * Declares an event handler signature whose arguments are IFWTimeSpanEventArgs.
 */
namespace SellaNex.Events
{
    public delegate void IFWTimeSpanEventHandler(object sender, IFWTimeSpanEventArgs e);
}

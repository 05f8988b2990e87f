/*
 * Declares the sender-and-arguments handler type for events carrying IFWTagVisualizerEventArgs.
 */
namespace SellaNex.Input.Tag
{
    public delegate void IFWTagVisualizerEventHandler(object sender, IFWTagVisualizerEventArgs e);
}

/*
 * Declares the sender-and-arguments handler type for events carrying IFWTagVisualizationEventArgs.
 */
namespace SellaNex.Input.Tag
{
    public delegate void IFWTagVisualizationEventHandler(object sender, IFWTagVisualizationEventArgs e);
}

/*
 * Declares the handler signature taking a sender and IFWAttributeValueChangedEventArgs.
 */
namespace SellaNex.DataModel.Events
{
    public delegate void IFWAttributeValueChangedEventHandler(object sender, IFWAttributeValueChangedEventArgs args);
}

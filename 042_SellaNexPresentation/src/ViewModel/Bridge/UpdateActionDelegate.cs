/*
 * Callback signature that takes an InvokeServiceModel action and returns nothing.
 */
namespace SellaNex.Presentation.ViewModel.Bridge
{
    public delegate void UpdateActionDelegate(SellaNex.Presentation.Model.Actions.InvokeServiceModel action);
}

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// Confirm contract
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWConfirmActivity", Version = 1.0)]
    [IFWContractDefinitionAttribute(Name = "ConfirmActivity contract")]
    public interface IIFWConfirmActivity : IIFWActivityContract
    {
        /// <summary>
        /// Occurs when the activity is cancelled
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler Cancelled;

        /// <summary>
        /// Occurs when the activity is validated
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler Validated;

        /// <summary>
        /// Cancels the activity
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Cancel")]
        void Cancel();

        /// <summary>
        /// Validates the activity
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Validate")]
        void Validate();
    }
}

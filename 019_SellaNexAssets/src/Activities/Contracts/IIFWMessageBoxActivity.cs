using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// MessageBox activity contract.
    /// </summary>
    [IFWContractDefinition(Name = "MessageBoxActivity contract")]
    [IFWViewModelInterface(Description = "IIFWMessageBoxActivity", Version = 1.0)]
    public interface IIFWMessageBoxActivity : IIFWActivityContract
    {
        /// <summary>
        /// Occurs when the messagebox is closed.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler Closed;

        /// <summary>
        /// Closes the messagebox
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Closes the ")]
        void Close();
    }
}

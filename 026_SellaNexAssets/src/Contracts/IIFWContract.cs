/*
 * Base for the activity, data, collection and data-source contracts, adding a read-only state and
 * a by-name property setter to the view-model interface.
 */
using System.ComponentModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.States;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Contracts
{
    [IFWViewModelInterface(Version = 1, Description = "IIFWContract")]
    public interface IIFWContract : IIFWViewModel
    {
        // State
        [IFWViewModelInterfaceProperty]
        IFWAbstractStateVM State { get; }

        /// <summary>
        /// State has no setter here, so this event is how callers learn of changes the
        /// implementation makes.
        /// </summary>
        event IFWPropertyChangedEventHandler<IFWAbstractStateVM> StateChanged;

        /// <summary>
        /// Set any property of the element
        /// </summary>
        /// <returns>true if the value is valid for the property, otherwise false</returns>
        [IFWViewModelInterfaceMethod(Description = "Set any property of the element")]
        bool SetProperty([IFWViewModelInterfaceMethodArgument(Description = "Name of the property")] string strPropertyName,
                         [IFWViewModelInterfaceMethodArgument(Description = "Value of the property")] object refValue);
    }
}

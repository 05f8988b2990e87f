/*
 * The base for popup view models. Validate and Cancel commands are created only for non-null
 * callbacks, and Validate's enabled state comes from the subclass's CanExecuteValidate.
 */
using System;
using System.Windows.Input;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.WebBrowser
{
    public abstract class PopupTypeVM : IFWViewModel
    {
        public abstract bool IsModal { get; }

        protected abstract bool CanExecuteValidate(object o);

        public ICommand Validate { get; private set; }
        public ICommand Cancel { get; private set; }

        public PopupTypeVM(Action<object> validateCallback, Action<object> cancelCallback)
        {
            if (validateCallback != null)
                Validate = new IFWDelegateCommand(validateCallback, CanExecuteValidate);
            if (cancelCallback != null)
                Cancel = new IFWDelegateCommand(cancelCallback);            
        }
    }
}

/*
 * Abstract base view model for selection aggregates that subclasses must be able to clear.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Services
{
    public abstract class SelectionAgregateVM : IFWViewModel
    {
        public abstract void ClearAgregate();

        protected SelectionAgregateVM()
        {
        }
    }
}

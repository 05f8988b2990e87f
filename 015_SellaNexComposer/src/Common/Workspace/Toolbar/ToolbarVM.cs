/*
 * Holds a toolbar's item view models in one observable collection and announces every replacement
 * of that collection. Replacing Items runs a fixed sequence: a validation check, storing the new
 * value, an overridable hook, PropertyChanged, and then a typed ItemsChanged event carrying both
 * the old and the new collection. The constructor creates an empty collection through the same
 * setter. Dispose empties the collection through ClearDisposingItems before dropping it.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Workspace.Toolbar
{
    public class ToolbarVM : IFWViewModel, IIFWServicesClient
    {
        #region Public properties
        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }

        public IFWObservableCollection<ToolbarItemVM> Items
        {
            get { return m_refItems; }
            // Order matters: the field is assigned before HandleItemsChanged runs, so overrides
            // already see the new collection, and both notifications come after the hook has
            // finished.
            protected set
            {
                IFWObservableCollection<ToolbarItemVM> refOldValue = m_refItems;
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }
        #endregion

        #region Protected variables
        protected IFWObservableCollection<ToolbarItemVM> m_refItems;
        #endregion

        #region Public events
        /// <summary>
        /// Subscribers get both the old and the new collection, so they can detach from the old one
        /// and attach to the new one.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ToolbarItemVM>> ItemsChanged;
        protected void RaiseItemsChanged(IFWObservableCollection<ToolbarItemVM> refOldValue, IFWObservableCollection<ToolbarItemVM> refNewValue)
        {
            // The event is raised only when at least one handler is subscribed.
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ToolbarItemVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Protected methods
        protected virtual bool ValidateItemsChange(IFWObservableCollection<ToolbarItemVM> refOldValue, IFWObservableCollection<ToolbarItemVM> refRequestedValue)
        {
            // Compares references, so assigning the same collection instance again does nothing
            // and sends no notification.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for subclasses; it runs after the field is updated and before either
        /// notification.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<ToolbarItemVM> refOldValue, IFWObservableCollection<ToolbarItemVM> refNewValue)
        {
        }
        #endregion

        #region Constructor
        public ToolbarVM(IIFWServicesLocator servicesLocator)
        {
            ServicesLocator = servicesLocator;
            // Goes through the setter, so any derived HandleItemsChanged override already runs
            // here, before the derived constructor body.
            Items = new IFWObservableCollection<ToolbarItemVM>();
        }
        #endregion

        #region Public methods

        public override void Dispose()
        {
            // The collection is emptied through ClearDisposingItems first; setting Items to null
            // then raises ItemsChanged with the old collection and null.
            Items.ClearDisposingItems();
            Items = null;
            base.Dispose();
        }
        #endregion
    }
}

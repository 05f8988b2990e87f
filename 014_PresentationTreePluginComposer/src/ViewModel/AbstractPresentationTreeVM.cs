/*
 * Holds a panel's top-level collection of tree nodes and publishes every replacement of that
 * collection in a fixed order: a validation hook decides whether the change happens, then a
 * subclass hook runs, then the standard property notification fires, and finally a typed event
 * carries the old and new collections. Disposal empties the current collection, drops it through
 * the same setter, and then hands off to the base panel.
 */
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    public abstract class AbstractPresentationTreeVM :
    SellaNex.Composer.Common.Workspace.Panels.AbstractPanel
    {
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty()]
        [IFWRegisterChildrenCollection()]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual IFWObservableCollection<BaseNodeVM> PresentationItems
        {
            get { return m_refPresentationItems; }
            set
            {
                IFWObservableCollection<BaseNodeVM> refOldValue = m_refPresentationItems;

                // The default validation compares references, so assigning the same instance again
                // does nothing, while a different collection with identical contents still counts
                // as a change.
                if (this.ValidatePresentationItemsChange(refOldValue, value))
                {
                    m_refPresentationItems = value;

                    // The subclass hook runs after the field is updated but before any listener
                    // hears about it, so an override can prepare state that listeners will read.
                    this.HandlePresentationItemsChanged(refOldValue, m_refPresentationItems);
                    this.NotifyPropertyChanged("PresentationItems");
                    this.RaisePresentationItemsChanged(refOldValue, m_refPresentationItems);
                }
            }
        }

        protected IFWObservableCollection<BaseNodeVM> m_refPresentationItems;

        /// <summary>
        /// Listeners receive both collections, so a subscriber can detach from the old instance and
        /// attach to the new one in a single handler.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<BaseNodeVM>> PresentationItemsChanged;

        protected void RaisePresentationItemsChanged(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refNewValue)
        {
            if (PresentationItemsChanged != null)
            {
                PresentationItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<BaseNodeVM>>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandlePresentationItemsChanged(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refNewValue)
        { 
        }

        /// <summary>
        /// Overrides can reject a requested value; returning false leaves the field unchanged and
        /// raises nothing.
        /// </summary>
        protected virtual bool ValidatePresentationItemsChange(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refRequestedValue)
        { 
            return (refOldValue != refRequestedValue);
        }

        public AbstractPresentationTreeVM()
        {
        }
        
        public override void Dispose()
        {
            // Clear empties the collection instance itself, so any other holder of that same
            // instance also sees it empty. Assigning null afterwards goes through the setter and
            // raises both notifications with null as the new value.
            if (PresentationItems != null)
            {
                PresentationItems.Clear();
                PresentationItems = null;
            }

            base.Dispose();
        }
    }
}

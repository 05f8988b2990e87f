/*
 * Abstract tree-node view model that holds a replaceable collection of child node view models.
 * Assigning SequenceItems runs a fixed sequence: a virtual check decides whether the new
 * collection is accepted, then the field is stored, a virtual hook reacts, the "SequenceItems"
 * property-change notification fires, and SequenceItemsChanged is raised with the old and new
 * collections.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    public abstract class AbstractSequenceNodeVM : BaseNodeVM
    {
        protected IFWObservableCollection<BaseNodeVM> m_refSequenceItems;


        [IFWViewModelInterfaceProperty()]
        [IFWEditable(true)]
        [IFWRegisterChildrenCollection()]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual IFWObservableCollection<BaseNodeVM> SequenceItems
        {
            get { return m_refSequenceItems; }
            set
            {
                IFWObservableCollection<BaseNodeVM> refOldValue = m_refSequenceItems;
                // When validation returns false, the field keeps its old value and neither
                // notification fires; by default this happens when the same instance is assigned
                // again.
                if (ValidateSequenceItemsChange(refOldValue, value))
                {
                    m_refSequenceItems = value;
                    // The hook runs after the field is stored, so an override that reads
                    // SequenceItems sees the new collection.
                    HandleSequenceItemsChanged(refOldValue, m_refSequenceItems);
                    NotifyPropertyChanged("SequenceItems");
                    RaiseSequenceItemsChanged(refOldValue, m_refSequenceItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<BaseNodeVM>> SequenceItemsChanged;
        protected void RaiseSequenceItemsChanged(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refNewValue)
        {
            // Skips raising when the event has no subscribers.
            if (null != SequenceItemsChanged)
            {
                SequenceItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<BaseNodeVM>>(refOldValue, refNewValue));
            }
        }

        public AbstractSequenceNodeVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
        }

        protected virtual void HandleSequenceItemsChanged(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refNewValue)
        {
        }

        protected virtual bool ValidateSequenceItemsChange(IFWObservableCollection<BaseNodeVM> refOldValue, IFWObservableCollection<BaseNodeVM> refRequestedValue)
        {
            // Compares identity, not contents, so null to null is rejected while null to a
            // collection is accepted.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
    }
}

using System;
using System.Collections.Generic;

using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Attributes;

using SellaNex.SystemCore;
using SellaNex.Assets.Contracts;
using SellaNex.Events;
using SellaNex.Interfaces;

namespace SellaNex.Assets.DomainComponents
{
    /// <summary>
    /// Collection of services with set reference capabilities
    /// </summary>
    [IFWViewModelInterface(Description = "IFWContractsCollectionVM", IsGenerated = true)]
    public class IFWContractsCollectionVM : IFWDomainComponentVM, IIFWContractsCollection
    {
        /// <summary>
        /// Items container
        /// </summary>
        protected IFWObservableCollection<IIFWContract> m_refItems = null;
        /// <summary>
        /// Collection of items.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public virtual IFWObservableCollection<IIFWContract> Items
        {
            get
            {
                return m_refItems;
            }
            protected set
            {
                IFWObservableCollection<IIFWContract> refOldValue = m_refItems;
                // A change is applied only when validation passes; by default assigning the same
                // collection instance does nothing, so references are not counted twice.
                if (ValidateItemsChange(refOldValue, value) == true)
                {
                    m_refItems = value;

                    // Reference counts are moved to the new collection before listeners are told,
                    // so handlers of ItemsChanged see counts that already match Items.
                    HandleItemsChanged(refOldValue, m_refItems);

                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        private IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> m_refItemsChanged;

        /// <summary>
        /// A change event handler for the Items.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> ItemsChanged
        {
            add
            {
                // Lock-free subscription: the combined delegate is stored only if no other thread
                // changed the field meanwhile, otherwise the loop retries with the fresh value.
                IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueOld = this.m_refItemsChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueExpected;

                do
                {
                    eventValueExpected = eventValueOld;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueCombination = (IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>>)System.Delegate.Combine(eventValueExpected, value);
                    eventValueOld = System.Threading.Interlocked.CompareExchange(ref this.m_refItemsChanged, eventValueCombination, eventValueExpected);
                } while (eventValueOld != (object)eventValueExpected);
            }
            remove
            {
                // Same compare-and-swap retry as in add, so a concurrent add or remove is never
                // lost.
                IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueOld = this.m_refItemsChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueExpected;
                do
                {
                    eventValueExpected = eventValueOld;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> eventValueCombination = (IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>>)System.Delegate.Remove(eventValueExpected, value);
                    eventValueOld = System.Threading.Interlocked.CompareExchange(ref this.m_refItemsChanged, eventValueCombination, eventValueExpected);
                } while (eventValueOld != (object)eventValueExpected);
            }
        }

        /// <summary>
        /// Raises the event to notify value change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            // Reads the field twice, so a handler removed on another thread between the check and
            // the call can leave it null.
            if (m_refItemsChanged != null)
            {
                m_refItemsChanged(this
                    , new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWContract>>(refOldValue, refNewValue)
                    );
            }
        }

        /// <summary>
        /// Builds an empty collection. Guarantees that Items is not null.
        /// </summary>
        protected IFWContractsCollectionVM()
        {
            // Goes through the setter, so the empty collection is hooked to OnItemAdded and
            // OnItemRemoved from the start.
            Items = new IFWObservableCollection<IIFWContract>();
        }

        /// <summary>
        /// Updates contracts references.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            // removes all the references of previously registered contracts
            if (refOldValue != null)
            {
                // Unhooks before releasing references, so later changes to the old collection no
                // longer touch reference counts.
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;

                // Each contained contract loses exactly the one reference this collection gave it;
                // null items are skipped.
                foreach (IIFWContract refContract in refOldValue)
                {
                    IIFWReferencable refReferencable = refContract;
                    if (refReferencable != null)
                        refReferencable.RemoveReference();
                }
            }

            if (refNewValue != null)
            {
                // increments references of contracts
                foreach (IIFWContract refContract in refNewValue)
                {
                    IIFWReferencable refReferencable = refContract;
                    if (refReferencable != null)
                        refReferencable.AddReference();
                }

                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
            }
        }

        /// <summary>
        /// Handles a subsequent addition of a component.
        /// </summary>
        /// <param name="sender">Source.</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Items that are null or not referencable are ignored.
            IIFWReferencable refReferencable = e.Param as IIFWReferencable;
            if (refReferencable != null)
                refReferencable.AddReference();
        }

        /// <summary>
        /// Handles a subsequent removal of a component.
        /// </summary>
        /// <param name="sender">Source.</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWReferencable refReferencable = e.Param as IIFWReferencable;
            if (refReferencable != null)
                refReferencable.RemoveReference();
        }

        /// <summary>
        /// Validates collection change.
        /// </summary>
        /// <param name="refOldValue">Old collection.</param>
        /// <param name="refRequestedValue">Requested collection.</param>
        /// <returns>True if the change is valid, false otherwise.</returns>
        protected virtual bool ValidateItemsChange(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refRequestedValue)
        {
            // Compares references only; two different collections with equal contents still count
            // as a change.
            return (refOldValue != refRequestedValue);
        }


        /// <summary>
        /// Disposal.
        /// </summary>
        public override void Dispose()
        {
            // Clear raises removal for each item, releasing references through OnItemRemoved; then
            // setting null unhooks the emptied collection, so nothing is released twice.
            Items.Clear();
            Items = null;

            base.Dispose();
        }
    } // class
} // namespace

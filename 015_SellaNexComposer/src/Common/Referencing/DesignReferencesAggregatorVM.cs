/*
 * Groups two directional reference aggregators around one composite and ties their lifetimes to
 * it. The constructor stores the services locator and the composite, then builds an in-out and an
 * out-in aggregator from that same pair, so all three objects share one locator and one composite.
 * Every property setter follows the same sequence: keep the old value, store the new one, run a
 * virtual Handle hook, raise the generic property notification, then raise a typed event carrying
 * the old and new values. Assigning a composite registers a reference key on it, and replacing or
 * clearing it removes that key, which is how Dispose lets go of the composite.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing
{
    public class DesignReferencesAggregatorVM : IFWViewModel
    {
        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            // When the value equals the current one under !=, nothing happens, so reassigning the
            // same locator raises no notifications; a subclass sees a real change in the hook
            // before any listener does.
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;

                if (ServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    this.NotifyPropertyChanged("ServicesLocator");
                    this.RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// Handlers receive both values, for example (null, locator) when the constructor first
        /// assigns it and (locator, null) from Dispose.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
        }

        protected DesignLocalCompositeVM m_refComposite;
        public DesignLocalCompositeVM Composite
        {
            get { return m_refComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refComposite;

                // The equality check keeps a reassignment of the same composite from running the
                // hook, which would otherwise remove and then re-add this object's key on it.
                if (m_refComposite != value)
                {
                    m_refComposite = value;
                    // The hook runs before listeners are notified, so by the time CompositeChanged
                    // fires the new composite already holds the key and the old one no longer
                    // does.
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    this.NotifyPropertyChanged("Composite");
                    this.RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (CompositeChanged != null)
                CompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        protected DesignInOutReferencesAggregatorVM m_refInOutReferencesAggregator;
        public DesignInOutReferencesAggregatorVM InOutReferencesAggregator
        {
            get { return m_refInOutReferencesAggregator; }
            set
            {
                DesignInOutReferencesAggregatorVM refOldValue = m_refInOutReferencesAggregator;

                if (this.InOutReferencesAggregator != value)
                {
                    m_refInOutReferencesAggregator = value;
                    HandleInOutReferencesAggregatorChanged(refOldValue, m_refInOutReferencesAggregator);
                    this.NotifyPropertyChanged("InOutReferencesAggregator");
                    this.RaiseInOutReferencesAggregatorChanged(refOldValue, m_refInOutReferencesAggregator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignInOutReferencesAggregatorVM> InOutReferencesAggregatorChanged;

        protected void RaiseInOutReferencesAggregatorChanged(DesignInOutReferencesAggregatorVM refOldValue, DesignInOutReferencesAggregatorVM refNewValue)
        {
            if (InOutReferencesAggregatorChanged != null)
                InOutReferencesAggregatorChanged(this, new IFWPropertyChangedEventArgs<DesignInOutReferencesAggregatorVM>(refOldValue, refNewValue));
        }

        protected DesignOutInReferencesAggregatorVM m_refOutInReferencesAggregator;
        public DesignOutInReferencesAggregatorVM OutInReferencesAggregator
        {
            get { return m_refOutInReferencesAggregator; }
            set
            {
                DesignOutInReferencesAggregatorVM refOldValue = m_refOutInReferencesAggregator;

                if (this.OutInReferencesAggregator != value)
                {
                    m_refOutInReferencesAggregator = value;
                    HandleOutInReferencesAggregatorChanged(refOldValue, m_refOutInReferencesAggregator);
                    this.NotifyPropertyChanged("OutInReferencesAggregator");
                    this.RaiseOutInReferencesAggregatorChanged(refOldValue, m_refOutInReferencesAggregator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignOutInReferencesAggregatorVM> OutInReferencesAggregatorChanged;

        protected void RaiseOutInReferencesAggregatorChanged(DesignOutInReferencesAggregatorVM refOldValue, DesignOutInReferencesAggregatorVM refNewValue)
        {
            if (OutInReferencesAggregatorChanged != null)
                OutInReferencesAggregatorChanged(this, new IFWPropertyChangedEventArgs<DesignOutInReferencesAggregatorVM>(refOldValue, refNewValue));
        }

        public DesignReferencesAggregatorVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite)
        {
            ServicesLocator = refServicesLocator;
            Composite = refComposite;
            // Both aggregators get the same locator and composite as this object; they are created
            // after Composite is set, so the key is registered on the composite before either
            // child exists.
            InOutReferencesAggregator = new DesignInOutReferencesAggregatorVM(ServicesLocator, refComposite);
            OutInReferencesAggregator = new DesignOutInReferencesAggregatorVM(ServicesLocator, refComposite);
        }

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        protected virtual void HandleCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Each removal pairs with the AddReference made when that composite was assigned; the
            // null checks cover the first assignment from the constructor (old is null) and the
            // clearing in Dispose (new is null).
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CRA_C");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CRA_C");
            }
        }

        protected virtual void HandleInOutReferencesAggregatorChanged(DesignInOutReferencesAggregatorVM refOldValue, DesignInOutReferencesAggregatorVM refNewValue)
        { }

        protected virtual void HandleOutInReferencesAggregatorChanged(DesignOutInReferencesAggregatorVM refOldValue, DesignOutInReferencesAggregatorVM refNewValue)
        { }

        public override void Dispose()
        {
            // base.Dispose runs first, so the child disposal and the property resets below happen
            // after base teardown and still go through the setters, hooks and events.
            base.Dispose();

            // The children are disposed while this object still holds them; once the properties
            // below are nulled they can no longer be reached from here.
            InOutReferencesAggregator.Dispose();
            OutInReferencesAggregator.Dispose();
            // Going through the setter runs HandleCompositeChanged with the old composite, which
            // removes the key added when it was assigned.
            Composite = null;
            ServicesLocator = null;
            InOutReferencesAggregator = null;
            OutInReferencesAggregator = null;
        }
    }
}

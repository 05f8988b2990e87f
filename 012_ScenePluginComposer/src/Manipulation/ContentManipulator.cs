/*
 * Keeps a view model in step with the design composite of whichever VisualManipulator it is
 * attached to, and merges two signals into one event. When the VisualManipulator is replaced, the
 * old one is unhooked and DesignComposite is cleared, then the new one is hooked and its composite
 * copied. Later DesignCompositeChanged events from the current VisualManipulator are copied in
 * through OnDesignCompositeChanged. Each accepted DesignComposite change also moves the
 * ConsolidationPerformed subscription to the new composite, so DesignCompositeChangedOrUpdated
 * fires both when the composite is replaced and when the current one reports a consolidation.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common;
using System;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ContentManipulator : IFWTreeViewModel
    {
        #region Properties

        #region VisualManipulator

        /// <summary>
        /// Backing field; assign through the property so the DesignCompositeChanged subscription
        /// and the copied composite stay in step.
        /// </summary>
        protected VisualManipulator m_refVisualManipulator;
        public VisualManipulator VisualManipulator
        {
            get
            {
                return m_refVisualManipulator;
            }
            set
            {
                VisualManipulator refOldValue = m_refVisualManipulator;
                // A rejected change leaves the field as it was and raises nothing. On acceptance
                // the order is fixed: store, rewire in the hook, then PropertyChanged and finally
                // the typed event, so both notifications see the new composite already copied.
                if (ValidateVisualManipulatorChange(refOldValue, value))
                {
                    m_refVisualManipulator = value;
                    HandleVisualManipulatorChanged(refOldValue, m_refVisualManipulator);
                    NotifyPropertyChanged("VisualManipulator");
                    RaiseVisualManipulatorChanged(refOldValue, m_refVisualManipulator);
                }
            }
        }


        public event IFWPropertyChangedEventHandler<VisualManipulator> VisualManipulatorChanged;

        protected void RaiseVisualManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (VisualManipulatorChanged != null)
            {
                VisualManipulatorChanged(this, new IFWPropertyChangedEventArgs<VisualManipulator>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVisualManipulatorChange(VisualManipulator refOldValue, VisualManipulator refRequestedValue)
        {
            // Only a different reference counts as a change, so assigning the same instance, or
            // null over null, is a no-op; an override can veto further changes by returning false.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleVisualManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing before unhooking means a swap from A to B, both with composites, gives
                // two changes: A's composite to null, then null to B's composite, each raising
                // DesignCompositeChangedOrUpdated and DesignCompositeChanged. If the new
                // VisualManipulator is null, DesignComposite stays null.
                DesignComposite = null;
                refOldValue.DesignCompositeChanged -= OnDesignCompositeChanged;
            }

            if (refNewValue != null)
            {
                // Subscribes first, then copies the new VisualManipulator's current composite
                // through the DesignComposite setter.
                refNewValue.DesignCompositeChanged += OnDesignCompositeChanged;
                DesignComposite = refNewValue.DesignComposite;
            }
        }
        #endregion VisualManipulator

        #region DesignComposite

        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (ValidateDesignCompositeChange(refOldValue, value))
                {
                    m_refDesignComposite = value;
                    // The hook runs before the notifications, so DesignCompositeChangedOrUpdated
                    // is raised from it ahead of PropertyChanged and DesignCompositeChanged.
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDesignCompositeChange(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unhooking the old composite stops a replaced composite's consolidations from
                // raising DesignCompositeChangedOrUpdated here.
                refOldValue.ConsolidationPerformed -= OnDesignCompositeConsolidationPerformed;
            }

            if (refNewValue != null)
            {
                refNewValue.ConsolidationPerformed += OnDesignCompositeConsolidationPerformed;
            }

            // Raised for every accepted change, including a change to null, so subscribers of the
            // combined event need not also watch DesignCompositeChanged.
            RaiseDesignCompositeChangedOrUpdated();
        }
        #endregion DesignComposite

        #region IsVisible

        protected bool m_refIsVisible;
        public bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                bool refOldValue = m_refIsVisible;
                // Plain value comparison with no validation or handling hook; only a real flip
                // between true and false notifies.
                if (m_refIsVisible != value)
                {
                    m_refIsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }


        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsVisible

        #endregion Properties

        #region Events

        /// <summary>
        /// Fires after each accepted DesignComposite change and each ConsolidationPerformed of the
        /// current composite; it carries no data, so handlers read DesignComposite themselves.
        /// </summary>
        public event EventHandler DesignCompositeChangedOrUpdated;

        protected void RaiseDesignCompositeChangedOrUpdated()
        {
            if (DesignCompositeChangedOrUpdated != null)
            {
                DesignCompositeChangedOrUpdated(this, new EventArgs());
            }
        }
        #endregion Events

        #region Event handlers

        private void OnDesignCompositeChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalCompositeVM> args)
        {
            // Sender is ignored; only the current VisualManipulator is subscribed, and the new
            // value still passes ValidateDesignCompositeChange.
            DesignComposite = args.NewValue;
        }

        protected void OnDesignCompositeConsolidationPerformed(object sender, EventArgs e)
        {
            RaiseDesignCompositeChangedOrUpdated();
        }
        #endregion

        #region Constructors

        public ContentManipulator(VisualManipulator refVisualManipulator)
        {
            // Goes through the setter, so a non-null argument wires the subscriptions and copies
            // its composite, while null leaves everything unset because null over null is no
            // change. The setter calls virtual hooks, so a derived class's overrides run before
            // that class's constructor body.
            VisualManipulator = refVisualManipulator;
        }
        #endregion
    }
}

/*
 * Keeps two yes/no indicators for a design composite: whether it has any trigger whose definition
 * name is not a key of a shared ignore map, and whether any of its properties holds a binding
 * value. Assigning OwnerComposite hooks the composite's TriggersChanged and PropertiesChanged
 * events and copies its collections into Triggers and Properties, whose setters in turn hook
 * collection, item and value events. Each of those events ends in one of the two Update methods,
 * which recompute HasTriggers or HasBindings. Every property setter does nothing on an unchanged
 * value; otherwise it stores the value, runs its virtual Handle hook, then calls
 * NotifyPropertyChanged and finally raises its typed Changed event. Four commands open or drop
 * detail view models for triggers and bindings, and any detail view model that is replaced is
 * disposed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    /// <summary>
    /// Setting OwnerComposite to null releases every subscription this view model holds on the
    /// composite, its collections and their items; Dispose relies on that.
    /// </summary>
    public class CrossReferenceIndicatorsVM : IFWViewModel
    {
        #region Public properties

        #region DesignLocalCompositeVM OwnerComposite

        public DesignLocalCompositeVM OwnerComposite
        {
            get
            {
                return m_refOwnerComposite;
            }

            set
            {
                // The old value is kept before the field changes so that both the Handle hook and
                // the Changed event receive what was replaced; assigning a value equal to the
                // current one runs neither.
                DesignLocalCompositeVM refOldValue = m_refOwnerComposite;
                if (m_refOwnerComposite != value)
                {
                    m_refOwnerComposite = value;
                    // HandleOwnerCompositeChanged runs before NotifyPropertyChanged, so Triggers,
                    // Properties and both indicators are already up to date, with their own
                    // notifications sent, by the time listeners hear about OwnerComposite.
                    HandleOwnerCompositeChanged(refOldValue, m_refOwnerComposite);

                    NotifyPropertyChanged("OwnerComposite");

                    RaiseOwnerCompositeChanged(refOldValue, m_refOwnerComposite);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> OwnerCompositeChanged;
        protected void RaiseOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Raising is skipped when nothing has subscribed.
            if (OwnerCompositeChanged != null)
            {
                OwnerCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IFWObservableCollection<DesignTriggerVM> Triggers

        public IFWObservableCollection<DesignTriggerVM> Triggers
        {
            get
            {
                return m_refTriggers;
            }

            set
            {
                IFWObservableCollection<DesignTriggerVM> refOldValue = m_refTriggers;
                if (m_refTriggers != value)
                {
                    m_refTriggers = value;
                    // Moves the CollectionChanged subscription to the new collection and
                    // recomputes HasTriggers before any listener is notified.
                    HandleTriggersChanged(refOldValue, m_refTriggers);

                    NotifyPropertyChanged("Triggers");

                    RaiseTriggersChanged(refOldValue, m_refTriggers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerVM>> TriggersChanged;
        protected void RaiseTriggersChanged(IFWObservableCollection<DesignTriggerVM> refOldValue, IFWObservableCollection<DesignTriggerVM> refNewValue)
        {
            if (TriggersChanged != null)
            {
                TriggersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IFWObservableCollection<DesignPropertyVM> Properties

        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get
            {
                return m_refProperties;
            }

            set
            {
                IFWObservableCollection<DesignPropertyVM> refOldValue = m_refProperties;
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    // Moves item ValueChanged and ItemAdded/ItemRemoved subscriptions from the old
                    // collection to the new one and recomputes HasBindings before listeners are
                    // notified.
                    HandlePropertiesChanged(refOldValue, m_refProperties);

                    NotifyPropertyChanged("Properties");

                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region bool HasTriggers

        public bool HasTriggers
        {
            get
            {
                return m_refHasTriggers;
            }

            set
            {
                bool refOldValue = m_refHasTriggers;
                if (m_refHasTriggers != value)
                {
                    m_refHasTriggers = value;
                    // The hook runs only when the flag really flips, for example false to true,
                    // not on every rescan that yields the same value.
                    HandleHasTriggersChanged(refOldValue, m_refHasTriggers);

                    NotifyPropertyChanged("HasTriggers");

                    RaiseHasTriggersChanged(refOldValue, m_refHasTriggers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> HasTriggersChanged;
        protected void RaiseHasTriggersChanged(bool refOldValue, bool refNewValue)
        {
            if (HasTriggersChanged != null)
            {
                HasTriggersChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region bool HasBindings

        public bool HasBindings
        {
            get
            {
                return m_refHasBindings;
            }

            set
            {
                bool refOldValue = m_refHasBindings;
                if (m_refHasBindings != value)
                {
                    m_refHasBindings = value;
                    HandleHasBindingsChanged(refOldValue, m_refHasBindings);

                    NotifyPropertyChanged("HasBindings");

                    RaiseHasBindingsChanged(refOldValue, m_refHasBindings);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> HasBindingsChanged;
        protected void RaiseHasBindingsChanged(bool refOldValue, bool refNewValue)
        {
            if (HasBindingsChanged != null)
            {
                HasBindingsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region CrossReferenceTriggersDetailsVM TriggersDetails

        public CrossReferenceTriggersDetailsVM TriggersDetails
        {
            get
            {
                return m_refTriggersDetails;
            }

            set
            {
                CrossReferenceTriggersDetailsVM refOldValue = m_refTriggersDetails;
                if (m_refTriggersDetails != value)
                {
                    m_refTriggersDetails = value;
                    // Replacing or clearing the details disposes the previous instance, so a
                    // details view model must not be used after it leaves this property.
                    HandleTriggersDetailsChanged(refOldValue, m_refTriggersDetails);

                    NotifyPropertyChanged("TriggersDetails");

                    RaiseTriggersDetailsChanged(refOldValue, m_refTriggersDetails);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<CrossReferenceTriggersDetailsVM> TriggersDetailsChanged;
        protected void RaiseTriggersDetailsChanged(CrossReferenceTriggersDetailsVM refOldValue, CrossReferenceTriggersDetailsVM refNewValue)
        {
            if (TriggersDetailsChanged != null)
            {
                TriggersDetailsChanged(this, new IFWPropertyChangedEventArgs<CrossReferenceTriggersDetailsVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region CrossReferenceBindingsDetailsVM BindingsDetails

        public CrossReferenceBindingsDetailsVM BindingsDetails
        {
            get
            {
                return m_refBindingsDetails;
            }

            set
            {
                CrossReferenceBindingsDetailsVM refOldValue = m_refBindingsDetails;
                if (m_refBindingsDetails != value)
                {
                    m_refBindingsDetails = value;
                    HandleBindingsDetailsChanged(refOldValue, m_refBindingsDetails);

                    NotifyPropertyChanged("BindingsDetails");

                    RaiseBindingsDetailsChanged(refOldValue, m_refBindingsDetails);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<CrossReferenceBindingsDetailsVM> BindingsDetailsChanged;
        protected void RaiseBindingsDetailsChanged(CrossReferenceBindingsDetailsVM refOldValue, CrossReferenceBindingsDetailsVM refNewValue)
        {
            if (BindingsDetailsChanged != null)
            {
                BindingsDetailsChanged(this, new IFWPropertyChangedEventArgs<CrossReferenceBindingsDetailsVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Each command is built in the constructor from one Execute method below; those methods
        /// ignore the command parameter.
        /// </summary>
        public IFWDelegateCommand ShowTriggersDetails { get; protected set; }
        public IFWDelegateCommand HideTriggersDetails { get; protected set; }

        public IFWDelegateCommand ShowBindingsDetails { get; protected set; }
        public IFWDelegateCommand HideBindingsDetails { get; protected set; }

        /// <summary>
        /// Handed to each details view model created by the Show commands; cleared by Dispose.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        #region Public members

        static CrossReferenceIndicatorsVM()
        {
            // One map shared by every instance. Only its keys are consulted: a trigger whose
            // definition name is a key is left out of HasTriggers. It starts empty, so at first
            // every trigger counts.
            s_mapIgnoredTriggers = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        /// <param name="refComposite">owner composite</param>
        public CrossReferenceIndicatorsVM(IIFWServicesLocator refServicesLocator,
                                          DesignLocalCompositeVM refComposite)
        {
            // ServicesLocator is set before OwnerComposite; assigning OwnerComposite at once
            // subscribes to the composite and computes both indicators. With a null composite
            // nothing is hooked and both indicators stay false.
            ServicesLocator = refServicesLocator;

            OwnerComposite = refComposite;

            ShowTriggersDetails = new IFWDelegateCommand(ExecuteShowTriggersDetails);
            HideTriggersDetails = new IFWDelegateCommand(ExecuteHideTriggersDetails);
            ShowBindingsDetails = new IFWDelegateCommand(ExecuteShowBindingsDetails);
            HideBindingsDetails = new IFWDelegateCommand(ExecuteHideBindingsDetails);
        }

        protected void OnOwnerCompositeTriggersChanged(object sender, IFWPropertyChangedEventArgs<IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM>> args)
        {
            // The composite replaced its trigger collection; storing it in Triggers moves the
            // CollectionChanged subscription to it and recomputes HasTriggers.
            Triggers = args.NewValue;
        }

        protected void OnTriggersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any kind of change to the trigger collection leads to a full rescan; the event
            // arguments are not inspected.
            UpdateTriggersIndicatorFromOwnerCompositeTriggers();
        }

        protected void OnOwnerCompositePropertiesChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>> args)
        {
            // The composite replaced its property collection; storing it in Properties rehooks
            // items and recomputes HasBindings.
            Properties = args.NewValue;
        }

        /// <summary>
        /// A newly added property gets its ValueChanged hooked, so later swaps of its value, such
        /// as a plain value becoming a binding, also refresh HasBindings.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, Events.IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).ValueChanged += OnPropertyValueChanged;

            UpdateBindingsIndicatorFromOwnerCompositeProperties();
        }

        /// <summary>
        /// Unhooking on removal keeps a property that left the collection from still triggering
        /// rescans.
        /// </summary>
        protected void OnPropertiesItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).ValueChanged -= OnPropertyValueChanged;

            UpdateBindingsIndicatorFromOwnerCompositeProperties();
        }

        /// <summary>
        /// Fires when one property's value object is swapped; the whole collection is rescanned
        /// because another property may still hold a binding.
        /// </summary>
        protected void OnPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateBindingsIndicatorFromOwnerCompositeProperties();
        }

        #region Command actions

        public void ExecuteShowTriggersDetails(object objParam)
        {
            // A second Show while details are open keeps the existing instance instead of building
            // a new one.
            if (TriggersDetails == null)
            {
                TriggersDetails = new CrossReferenceTriggersDetailsVM(ServicesLocator, OwnerComposite);
            }
        }

        public void ExecuteHideTriggersDetails(object objParam)
        {
            // Setting null makes HandleTriggersDetailsChanged dispose the current details; with
            // none open the setter sees no change and does nothing.
            TriggersDetails = null;
        }

        public void ExecuteShowBindingsDetails(object objParam)
        {
            if (BindingsDetails == null)
            {
                BindingsDetails = new CrossReferenceBindingsDetailsVM(ServicesLocator, OwnerComposite);
            }
        }

        public void ExecuteHideBindingsDetails(object objParam)
        {
            // Same as hiding trigger details: the open bindings details, if any, are disposed
            // through HandleBindingsDetailsChanged.
            BindingsDetails = null;
        }

        #endregion

        #endregion

        #region Protected members

        /// <summary>
        /// Method called when the associated composite has changed
        /// </summary>
        /// <param name="refOldValue">the old composite</param>
        /// <param name="refNewValue">the new composite</param>
        protected virtual void HandleOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing Triggers and Properties first goes through their setters, which unhook
                // the old collections and items and reset both indicators to false before the
                // composite-level handlers are removed. When switching straight from one composite
                // to another, listeners therefore see each collection go to null and then to the
                // new one.
                Triggers = null;
                Properties = null;

                refOldValue.TriggersChanged -= OnOwnerCompositeTriggersChanged;
                refOldValue.PropertiesChanged -= OnOwnerCompositePropertiesChanged;

                // Releases the tag given to AddReference when this composite was attached; both
                // calls must use the same literal.
                refOldValue.RemoveReference("CRefI_OC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CRefI_OC");

                // These events keep Triggers and Properties following the composite when it swaps
                // its collections; the two assignments below then load the current ones, which
                // hooks them and computes both indicators.
                refNewValue.TriggersChanged += OnOwnerCompositeTriggersChanged;
                refNewValue.PropertiesChanged += OnOwnerCompositePropertiesChanged;

                Triggers = refNewValue.Triggers;
                Properties = refNewValue.Properties;
            }
        }

        /// <summary>
        /// Method called when the triggers of the composite has changed
        /// </summary>
        /// <param name="refOldValue">the old triggers</param>
        /// <param name="refNewValue">the new triggers</param>
        protected virtual void HandleTriggersChanged(IFWObservableCollection<DesignTriggerVM> refOldValue, IFWObservableCollection<DesignTriggerVM> refNewValue)
        {
            // Removing the handler from the old collection stops it from recomputing HasTriggers
            // after it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.CollectionChanged -= OnTriggersCollectionChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.CollectionChanged += OnTriggersCollectionChanged;
            }

            // Runs even when the new collection is null, so HasTriggers falls back to false.
            UpdateTriggersIndicatorFromOwnerCompositeTriggers();
        }

        /// <summary>
        /// Method called when the properties of the composite has changed
        /// </summary>
        /// <param name="refOldValue">the old properties</param>
        /// <param name="refNewValue">the new properties</param>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // Items of the old collection are unhooked one by one, matching how they were
                // hooked when the collection was attached or when each was added.
                foreach (DesignPropertyVM itemProperty in refOldValue)
                {
                    itemProperty.ValueChanged -= OnPropertyValueChanged;
                }

                refOldValue.ItemAdded -= OnPropertiesItemAdded;
                refOldValue.ItemRemoved -= OnPropertiesItemRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPropertiesItemAdded;
                refNewValue.ItemRemoved += OnPropertiesItemRemoved;

                // Items already present are hooked here; items added later are hooked by
                // OnPropertiesItemAdded.
                foreach (DesignPropertyVM itemProperty in refNewValue)
                {
                    itemProperty.ValueChanged += OnPropertyValueChanged;
                }
            }

            UpdateBindingsIndicatorFromOwnerCompositeProperties();
        }

        /// <summary>
        /// Method called when the value of triggers indicator has changed
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleHasTriggersChanged(bool refOldValue, bool refNewValue)
        { }

        /// <summary>
        /// Method called when the value of bindings indicator has changed
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleHasBindingsChanged(bool refOldValue, bool refNewValue)
        { }

        /// <summary>
        /// Method called when the triggers details has changed
        /// </summary>
        /// <param name="refOldValue">the old triggers details</param>
        /// <param name="refNewValue">the new triggers details</param>
        protected virtual void HandleTriggersDetailsChanged(CrossReferenceTriggersDetailsVM refOldValue, CrossReferenceTriggersDetailsVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Only the instance being replaced is disposed; the new one is left as is.
                refOldValue.Dispose();
            }
        }

        /// <summary>
        /// Method called when the bindings details has changed
        /// </summary>
        /// <param name="refOldValue">the old bindings details</param>
        /// <param name="refNewValue">the new bindings details</param>
        protected virtual void HandleBindingsDetailsChanged(CrossReferenceBindingsDetailsVM refOldValue, CrossReferenceBindingsDetailsVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        /// <summary>
        /// Update the HasTriggers indicator fro the triggers of the associated composite
        /// </summary>
        protected void UpdateTriggersIndicatorFromOwnerCompositeTriggers()
        {
            // Scans until the first trigger whose definition name is not a key of
            // s_mapIgnoredTriggers. Example: triggers named A and B with only A ignored gives true
            // at B; if both are ignored, or the collection is empty or null, the result is false.
            bool bTriggersFound = false;
            if (Triggers != null)
            {
                foreach (DesignTriggerVM trigger in Triggers)
                {
                    if (!s_mapIgnoredTriggers.ContainsKey(trigger.Definition.Name))
                    {
                        bTriggersFound = true;
                        break;
                    }
                }
            }
            else
            {
                bTriggersFound = false;
            }

            // Assigned on every scan; the setter only notifies when the value differs from the
            // last one.
            HasTriggers = bTriggersFound;
        }

        /// <summary>
        /// Update the HasBindings indicator fro the properties of the associated composite
        /// </summary>
        protected void UpdateBindingsIndicatorFromOwnerCompositeProperties()
        {
            // True as soon as one property's Value is a DesignBindingValueVM. Example: three
            // properties whose values are a plain value, null and a binding give false, false,
            // then true and stop; an empty or null collection gives false.
            bool bBindingsFound = false;
            if (Properties != null)
            {
                foreach (DesignPropertyVM prop in Properties)
                {
                    if ((prop.Value != null) && (prop.Value is DesignBindingValueVM))
                    {
                        bBindingsFound = true;
                        break;
                    }
                }
            }
            else
            {
                bBindingsFound = false;
            }

            HasBindings = bBindingsFound;
        }

        /// <summary>
        /// Perform clean-up
        /// </summary>
        public override void Dispose()
        {
            // Details are cleared first so each open one is disposed; clearing OwnerComposite then
            // unhooks the composite, its collections and every property and releases its reference
            // tag, all before the base cleanup.
            TriggersDetails = null;
            BindingsDetails = null;
            OwnerComposite = null;
            ServicesLocator = null;

            base.Dispose();
        }
        #endregion

        #region Protected members

        #region Fields

        /// <summary>
        /// Backing fields are protected, so derived classes can read them; writing them directly
        /// would skip the setters' Handle hooks, notifications and events.
        /// </summary>
        protected DesignLocalCompositeVM m_refOwnerComposite;

        protected IFWObservableCollection<DesignTriggerVM> m_refTriggers;
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;

        /// <summary>
        /// Both start false and, in this class, are only written through the HasTriggers and
        /// HasBindings setters.
        /// </summary>
        protected bool m_refHasTriggers;
        protected bool m_refHasBindings;

        protected CrossReferenceTriggersDetailsVM m_refTriggersDetails;
        protected CrossReferenceBindingsDetailsVM m_refBindingsDetails;

        /// <summary>
        /// Public and static, so it is shared by all instances and can be filled from outside; a
        /// change to it takes effect only at the next rescan of a trigger collection.
        /// </summary>
        public static Dictionary<string, bool> s_mapIgnoredTriggers;

        #endregion

        #endregion
    }
}

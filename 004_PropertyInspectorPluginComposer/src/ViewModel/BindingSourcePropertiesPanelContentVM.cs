/*
 * View model for a properties panel that also registers itself as the application's binding picker
 * service, so other code can open it, close it or ask it to pick a source for a target property.
 * Selection changes produce a SelectionBindingContext and a picking request produces a
 * PickingBindingContext. CurrentBindingContext uses the picking context when there is one,
 * otherwise the selection context, and a change to it rebuilds or re-attaches
 * SourceProviderSelector. The selector's TargetModel decides which PropertiesProvider is
 * installed, and the base class builds a PropertiesManager from that provider through
 * CreatePropertiesManager. Every property setter follows the same order: validate, store, run the
 * Handle hook, notify, then raise its typed event. Because the Handle hooks assign other
 * properties, one assignment can cascade through several setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Helpers;
using SellaNex.Composer.ViewModel;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Common.Referencing.Summaries;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    public partial class BindingSourcePropertiesPanelContentVM : PropertiesPanelContentVM, IBindingPickerService
    {
        #region Private and protected members

        //Panel opening
        protected bool m_refIsOpened = false;
        /// <summary>
        /// Starts as null and is set to a ClosedBindingPanelState by the constructor. Its runtime
        /// type (closed, opened or picking) is what most methods test before acting.
        /// </summary>
        protected BindingPanelState m_refCurrentPickerState;
        /// <summary>
        /// Mirrors the picker state as an enum for the view. It is written only from
        /// HandleCurrentPickerStateChanged.
        /// </summary>
        protected BindingSourcePropertiesPanelOpeningStates m_refCurrentOpeningState;

        //Help caption
        protected BindingSourcePropertiesPanelHelpCaptionTypes m_refCurrentHelpCaptionType;

        //Binding contexts
        protected BindingPanelContext m_refSelectionBindingContext;
        /// <summary>
        /// Context supplied by the client of a picking request. While it is non-null it takes
        /// priority over the selection context in UpdateCurrentBindingContext.
        /// </summary>
        protected BindingPanelContext m_refPickingBindingContext;
        /// <summary>
        /// The effective context: the picking context if there is one, otherwise the selection
        /// context. It decides which selector is built.
        /// </summary>
        protected BindingPanelContext m_refCurrentBindingContext;

        //Source, target & research
        protected DesignNamedValueVM m_refCurrentBindingSource;
        /// <summary>
        /// Property awaiting a source. While it is assigned, its ValueChanged event is handled so
        /// the existing binding source can be re-read.
        /// </summary>
        protected DesignNamedValueVM m_refCurrentBindingTarget;
        /// <summary>
        /// Design property that the current target is already bound to, taken from the target's
        /// binding summary. It is mirrored onto the PropertiesManagerForBindingSourceVM.
        /// </summary>
        protected DesignNamedValueVM m_refBindingSourceForCurrentTarget;
        /// <summary>
        /// Selector owned by this panel. Replacing it saves the old selector's target model and
        /// disposes the old instance.
        /// </summary>
        protected PropertiesProviderSelectorVM m_refSourceProviderSelector;

        //Internals
        protected bool m_bBindingContextChangePending = false;
        /// <summary>
        /// Filtered views of the current selection, created once in the constructor. Only their
        /// counts and first items are read, in UpdateSelectionBindingContext.
        /// </summary>
        protected IFWObservableCollection<DesignActionVM> m_lstSelectedActions;
        protected IFWObservableCollection<DesignTriggerVM> m_lstSelectedTriggers;
        protected IFWObservableCollection<DesignLocalCompositeVM> m_lstSelectedComposites;
        protected IFWObservableCollection<DesignCollectionDataSourceVM> m_lstSelectedDatasources;
        /// <summary>
        /// Target model of the last disposed selector. It stays here until a later selector that
        /// contains this model restores it, so a rebuild does not lose the user's position.
        /// </summary>
        protected AbstractModel m_refOldSelectedTargetModel;
        #endregion

        #region Public properties

        /// <summary>
        /// Whether the panel is shown. It is derived from the picker state in
        /// HandleCurrentPickerStateChanged rather than being set by callers.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return m_refIsOpened;
            }
            set
            {
                bool bPreviousValue = m_refIsOpened;
                // The default validation rejects an unchanged value, so assigning the current
                // value runs no handler, notification or event.
                if(ValidateIsOpenedChange(bPreviousValue, value))
                {
                    m_refIsOpened = value;
                    // The hook runs before NotifyPropertyChanged, so any properties it cascades
                    // into are notified before this one.
                    HandleIsOpenedChanged(bPreviousValue, m_refIsOpened);
                    NotifyPropertyChanged("IsOpened");
                    RaiseIsOpenedChanged(bPreviousValue, m_refIsOpened);
                }
            }
        }

        /// <summary>
        /// Raised last, after the view has been notified, with the old and new values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsOpenedChanged;
        protected void RaiseIsOpenedChanged(bool refOldValue, bool refNewValue)
        {
            if(IsOpenedChanged != null)
            {
                IsOpenedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual so derived panels can veto a change. The default only filters out assignments
        /// that change nothing.
        /// </summary>
        protected virtual bool ValidateIsOpenedChange(bool refOldValue, bool refRequestedValue) { return refOldValue != refRequestedValue; }

        /// <summary>
        /// Drives the whole panel. Each public API call assigns a freshly created state object, and
        /// the handler resets or initialises the dependent properties from it.
        /// </summary>
        public BindingPanelState CurrentPickerState
        {
            get
            {
                return m_refCurrentPickerState;
            }
            set
            {
                BindingPanelState refPreviousValue = m_refCurrentPickerState;
                if(ValidateCurrentPickerStateChange(refPreviousValue, value))
                {
                    m_refCurrentPickerState = value;
                    // The handler runs after the field is stored, so code it cascades into already
                    // sees the new state through the CurrentPickerState getter.
                    HandleCurrentPickerStateChanged(refPreviousValue, m_refCurrentPickerState);
                    NotifyPropertyChanged("CurrentPickerState");
                    RaiseCurrentPickerStateChanged(refPreviousValue, m_refCurrentPickerState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingPanelState> CurrentPickerStateChanged;
        protected void RaiseCurrentPickerStateChanged(BindingPanelState refOldValue, BindingPanelState refNewValue)
        {
            if(CurrentPickerStateChanged != null)
            {
                CurrentPickerStateChanged(this, new IFWPropertyChangedEventArgs<BindingPanelState>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCurrentPickerStateChange(BindingPanelState refOldValue, BindingPanelState refRequestedValue) { return refOldValue != refRequestedValue; }


        /// <summary>
        /// This setter has no Handle hook. A change is only validated, notified and raised.
        /// </summary>
        public BindingSourcePropertiesPanelOpeningStates CurrentOpeningState
        {
            get
            {
                return m_refCurrentOpeningState;
            }
            set
            {
                BindingSourcePropertiesPanelOpeningStates refPreviousValue = m_refCurrentOpeningState;
                if(ValidateCurrentOpeningStateChange(refPreviousValue, value))
                {
                    m_refCurrentOpeningState = value;
                    NotifyPropertyChanged("CurrentOpeningState");
                    RaiseCurrentOpeningStateChanged(refPreviousValue, m_refCurrentOpeningState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingSourcePropertiesPanelOpeningStates> CurrentOpeningStateChanged;
        protected void RaiseCurrentOpeningStateChanged(BindingSourcePropertiesPanelOpeningStates refOldValue, BindingSourcePropertiesPanelOpeningStates refNewValue)
        {
            if(CurrentOpeningStateChanged != null)
            {
                CurrentOpeningStateChanged(this, new IFWPropertyChangedEventArgs<BindingSourcePropertiesPanelOpeningStates>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCurrentOpeningStateChange(BindingSourcePropertiesPanelOpeningStates refOldValue, BindingSourcePropertiesPanelOpeningStates refRequestedValue) { return refOldValue != refRequestedValue; }


        /// <summary>
        /// Recomputed by UpdateCurrentHelpCaptionType whenever the source, the target or the
        /// target's existing binding source changes.
        /// </summary>
        public BindingSourcePropertiesPanelHelpCaptionTypes CurrentHelpCaptionType
        {
            get
            {
                return m_refCurrentHelpCaptionType;
            }
            set
            {
                BindingSourcePropertiesPanelHelpCaptionTypes refPreviousValue = m_refCurrentHelpCaptionType;
                if(ValidateCurrentHelpCaptionTypeChange(refPreviousValue, value))
                {
                    m_refCurrentHelpCaptionType = value;
                    HandleCurrentHelpCaptionTypeChanged(refPreviousValue, m_refCurrentHelpCaptionType);
                    NotifyPropertyChanged("CurrentHelpCaptionType");
                    RaiseCurrentHelpCaptionTypeChanged(refPreviousValue, m_refCurrentHelpCaptionType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingSourcePropertiesPanelHelpCaptionTypes> CurrentHelpCaptionTypeChanged;
        protected void RaiseCurrentHelpCaptionTypeChanged(BindingSourcePropertiesPanelHelpCaptionTypes refOldValue, BindingSourcePropertiesPanelHelpCaptionTypes refNewValue)
        {
            if(CurrentHelpCaptionTypeChanged != null)
            {
                CurrentHelpCaptionTypeChanged(this, new IFWPropertyChangedEventArgs<BindingSourcePropertiesPanelHelpCaptionTypes>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCurrentHelpCaptionTypeChange(BindingSourcePropertiesPanelHelpCaptionTypes refOldValue, BindingSourcePropertiesPanelHelpCaptionTypes refRequestedValue) { return refOldValue != refRequestedValue; }



        /// <summary>
        /// Built from the current selection by UpdateSelectionBindingContext. Replacing it disposes
        /// the previous context in the handler.
        /// </summary>
        public BindingPanelContext SelectionBindingContext
        {
            get
            {
                return m_refSelectionBindingContext;
            }
            set
            {
                BindingPanelContext refPreviousValue = m_refSelectionBindingContext;
                if(ValidateSelectionBindingContextChange(refPreviousValue, value))
                {
                    m_refSelectionBindingContext = value;
                    HandleSelectionBindingContextChanged(refPreviousValue, m_refSelectionBindingContext);
                    NotifyPropertyChanged("SelectionBindingContext");
                    RaiseSelectionBindingContextChanged(refPreviousValue, m_refSelectionBindingContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingPanelContext> SelectionBindingContextChanged;
        protected void RaiseSelectionBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if(SelectionBindingContextChanged != null)
            {
                SelectionBindingContextChanged(this, new IFWPropertyChangedEventArgs<BindingPanelContext>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSelectionBindingContextChange(BindingPanelContext refOldValue, BindingPanelContext refRequestedValue) { return refOldValue != refRequestedValue; }


        /// <summary>
        /// Set from the picking client's BindingPickerContext when picking starts, and cleared when
        /// the picker state leaves picking.
        /// </summary>
        public BindingPanelContext PickingBindingContext
        {
            get
            {
                return m_refPickingBindingContext;
            }
            set
            {
                BindingPanelContext refPreviousValue = m_refPickingBindingContext;
                if(ValidatePickingBindingContextChange(refPreviousValue, value))
                {
                    m_refPickingBindingContext = value;
                    HandlePickingBindingContextChanged(refPreviousValue, m_refPickingBindingContext);
                    NotifyPropertyChanged("PickingBindingContext");
                    RaisePickingBindingContextChanged(refPreviousValue, m_refPickingBindingContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingPanelContext> PickingBindingContextChanged;
        protected void RaisePickingBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if(PickingBindingContextChanged != null)
            {
                PickingBindingContextChanged(this, new IFWPropertyChangedEventArgs<BindingPanelContext>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidatePickingBindingContextChange(BindingPanelContext refOldValue, BindingPanelContext refRequestedValue) { return refOldValue != refRequestedValue; }


        /// <summary>
        /// Assigned only by UpdateCurrentBindingContext. Its handler decides whether the selector
        /// must be rebuilt.
        /// </summary>
        public BindingPanelContext CurrentBindingContext
        {
            get
            {
                return m_refCurrentBindingContext;
            }
            set
            {
                BindingPanelContext refPreviousValue = m_refCurrentBindingContext;
                if(ValidateCurrentBindingContextChange(refPreviousValue, value))
                {
                    m_refCurrentBindingContext = value;
                    HandleCurrentBindingContextChanged(refPreviousValue, m_refCurrentBindingContext);
                    NotifyPropertyChanged("CurrentBindingContext");
                    RaiseCurrentBindingContextChanged(refPreviousValue, m_refCurrentBindingContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingPanelContext> CurrentBindingContextChanged;
        protected void RaiseCurrentBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if(CurrentBindingContextChanged != null)
            {
                CurrentBindingContextChanged(this, new IFWPropertyChangedEventArgs<BindingPanelContext>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCurrentBindingContextChange(BindingPanelContext refOldValue, BindingPanelContext refRequestedValue) { return refOldValue != refRequestedValue; }

        /// <summary>
        /// Source property chosen by the user. Unlike the state and context setters, it uses a
        /// direct inequality test with no overridable validation.
        /// </summary>
        public DesignNamedValueVM CurrentBindingSource
        {
            get
            {
                return m_refCurrentBindingSource;
            }
            set
            {
                DesignNamedValueVM refPreviousValue = m_refCurrentBindingSource;
                // A change swaps the tagged reference from the old value to the new one in the
                // handler.
                if(m_refCurrentBindingSource != value)
                {
                    m_refCurrentBindingSource = value;
                    HandleCurrentBindingSourceChanged(refPreviousValue, m_refCurrentBindingSource);
                    NotifyPropertyChanged("CurrentBindingSource");
                    RaiseCurrentBindingSourceChanged(refPreviousValue, m_refCurrentBindingSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingSourceChanged;
        protected void RaiseCurrentBindingSourceChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(CurrentBindingSourceChanged != null)
            {
                CurrentBindingSourceChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Set directly in opened mode, or from the picking request in picking mode.
        /// </summary>
        public DesignNamedValueVM CurrentBindingTarget
        {
            get
            {
                return m_refCurrentBindingTarget;
            }
            set
            {
                DesignNamedValueVM refPreviousValue = m_refCurrentBindingTarget;
                if(m_refCurrentBindingTarget != value)
                {
                    m_refCurrentBindingTarget = value;
                    HandleCurrentBindingTargetChanged(refPreviousValue, m_refCurrentBindingTarget);
                    NotifyPropertyChanged("CurrentBindingTarget");
                    RaiseCurrentBindingTargetChanged(refPreviousValue, m_refCurrentBindingTarget);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingTargetChanged;
        protected void RaiseCurrentBindingTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(CurrentBindingTargetChanged != null)
            {
                CurrentBindingTargetChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Read-only in spirit: it is written by UpdateBindingSourceForCurrentTarget from the
        /// target's binding summary.
        /// </summary>
        public DesignNamedValueVM BindingSourceForCurrentTarget
        {
            get
            {
                return m_refBindingSourceForCurrentTarget;
            }
            set
            {
                DesignNamedValueVM refPreviousValue = m_refBindingSourceForCurrentTarget;
                if(m_refBindingSourceForCurrentTarget != value)
                {
                    m_refBindingSourceForCurrentTarget = value;
                    HandleBindingSourceForCurrentTargetChanged(refPreviousValue, m_refBindingSourceForCurrentTarget);
                    NotifyPropertyChanged("BindingSourceForCurrentTarget");
                    RaiseBindingSourceForCurrentTargetChanged(refPreviousValue, m_refBindingSourceForCurrentTarget);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> BindingSourceForCurrentTargetChanged;
        protected void RaiseBindingSourceForCurrentTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(BindingSourceForCurrentTargetChanged != null)
            {
                BindingSourceForCurrentTargetChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Replacing the selector saves the previous target model, disposes the previous selector
        /// and reconnects OnSelectorTargetModelChanged to the new one.
        /// </summary>
        public PropertiesProviderSelectorVM SourceProviderSelector
        {
            get
            {
                return m_refSourceProviderSelector;
            }
            set
            {
                PropertiesProviderSelectorVM refPreviousValue = m_refSourceProviderSelector;
                if(ValidateSourceProviderSelectorChange(refPreviousValue, value))
                {
                    m_refSourceProviderSelector = value;
                    HandleSourceProviderSelectorChanged(refPreviousValue, m_refSourceProviderSelector);
                    NotifyPropertyChanged("SourceProviderSelector");
                    RaiseSourceProviderSelectorChanged(refPreviousValue, m_refSourceProviderSelector);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertiesProviderSelectorVM> SourceProviderSelectorChanged;
        protected void RaiseSourceProviderSelectorChanged(PropertiesProviderSelectorVM refOldValue, PropertiesProviderSelectorVM refNewValue)
        {
            if(SourceProviderSelectorChanged != null)
            {
                SourceProviderSelectorChanged(this, new IFWPropertyChangedEventArgs<PropertiesProviderSelectorVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSourceProviderSelectorChange(PropertiesProviderSelectorVM refOldValue, PropertiesProviderSelectorVM refRequestedValue) { return refOldValue != refRequestedValue; }

        #endregion

        #region Constructors and initializers

        /// <summary>
        /// Constructs the panel in closed mode. The selector stays null here because
        /// CurrentBindingContext is still null, so UpdateSourceProviderSelector takes its null
        /// branch until a selection or picking context arrives.
        /// </summary>
        public BindingSourcePropertiesPanelContentVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            //Register this binding picker service in the services locator
            if(ServicesLocator.HasService<IBindingPickerService>())
            {
                // Any earlier registration is removed first, so this instance becomes the one
                // resolved for IBindingPickerService.
                ServicesLocator.Remove<IBindingPickerService>();
            }
            ServicesLocator.Add<IBindingPickerService>(this);

            //Meta/other event handlers
            ServicesLocator.Resolve<IPresentationService>().PresentationChanged += OnPresentationChanged;
            // These four subscriptions are undone in Dispose in the same order.
            ServicesLocator.Resolve<IPresentationService>().PresentationRuntimeInstanceClearedEvent += OnPresentationRuntimeInstanceClearedEvent;
            ServicesLocator.Resolve<ISelectionService>().SelectionChanged += OnSelectionServiceSelectionChanged;
            ServicesLocator.Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged += OnSelectionServiceSelectedSequenceOrSpaceChanged;

            //Selection views
            m_lstSelectedActions = ServicesLocator.Resolve<ISelectionService>().CreateSelectionView<DesignActionVM>();
            m_lstSelectedTriggers = ServicesLocator.Resolve<ISelectionService>().CreateSelectionView<DesignTriggerVM>();
            m_lstSelectedComposites = ServicesLocator.Resolve<ISelectionService>().CreateSelectionView<DesignLocalCompositeVM>();
            m_lstSelectedDatasources = ServicesLocator.Resolve<ISelectionService>().CreateSelectionView<DesignCollectionDataSourceVM>();
            // Assigned after the selection views exist. The first state assignment has a null old
            // value, so only the new-value part of HandleCurrentPickerStateChanged runs.
            CurrentPickerState = new ClosedBindingPanelState();

            //Initial binding context, etc
            UpdateSourceProviderSelector();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any selection change may change which composite, trigger or data source is the binding
        /// context.
        /// </summary>
        protected void OnSelectionServiceSelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionBindingContext();
        }

        /// <summary>
        /// Keeps the selector's space in step with the selection service. The target model follows
        /// the new space only when there is no target yet or the target is a visual, so a
        /// non-visual target such as a CMS model or trigger is kept.
        /// </summary>
        protected void OnSelectionServiceSelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs e)
        {
            if(SourceProviderSelector != null)
            {
                SourceProviderSelector.CurrentSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                if(SourceProviderSelector.TargetModel == null || SourceProviderSelector.TargetModel is VisualModel)
                {
                    SourceProviderSelector.TargetModel = SourceProviderSelector.CurrentSpace;
                }
            }
        }

        /// <summary>
        /// A change of the target's value can change or remove the binding it holds, so the
        /// existing binding source is re-read.
        /// </summary>
        protected void OnCurrentBindingTargetValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateBindingSourceForCurrentTarget();
        }

        /// <summary>
        /// The selector's target model decides the provider. A null target leaves no provider
        /// rather than a stale one.
        /// </summary>
        protected void OnSelectorTargetModelChanged(object sender, IFWPropertyChangedEventArgs<AbstractModel> args)
        {
            if(args.NewValue != null)
            {
                UpdatePropertiesProvider(args.NewValue);
            }
            else
            {
                PropertiesProvider = null;
            }
        }

        protected void OnSelectionBindingContextContextChanged(object sender, EventArgs e)
        {
            // Re-evaluating the selection with a pending change replaces and disposes the old
            // context and recomputes the current one before the selector is rebuilt from it.
            m_bBindingContextChangePending = true;
            UpdateSelectionBindingContext();
            UpdateSourceProviderSelector();
        }

        /// <summary>
        /// A new presentation invalidates the provider and the selector, because the selector is
        /// constructed with the presentation instance.
        /// </summary>
        protected void OnPresentationChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalPresentationVM> args)
        {
            PropertiesProvider = null;
            UpdateSourceProviderSelector();
        }

        /// <summary>
        /// Clearing the runtime instance abandons any picking or binding in progress and returns
        /// the panel to closed.
        /// </summary>
        protected void OnPresentationRuntimeInstanceClearedEvent(object sender, EventArgs e)
        {
            CancelAnyPickingOrBinding();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Only opening refreshes the selector's tree expansion. Closing leaves the selector
        /// untouched.
        /// </summary>
        protected virtual void HandleIsOpenedChanged(bool refOldValue, bool refNewValue)
        {
            if(refNewValue)
            {
                if(SourceProviderSelector != null)
                {
                    SourceProviderSelector.RefreshSpaceTreeExpansion();
                }
            }
        }

        /// <summary>
        /// A source belongs to the provider it was picked from, so changing the provider drops the
        /// chosen source.
        /// </summary>
        protected override void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            base.HandlePropertiesProviderChanged(refOldValue, refNewValue);
            CurrentBindingSource = null;
        }

        /// <summary>
        /// Moves the binding-source highlight from the outgoing manager to the incoming one. It is
        /// cleared on the old manager before the base swap and set on the new one after it.
        /// </summary>
        protected override void HandlePropertiesManagerChanged(PropertiesManagerVM refOldValue, PropertiesManagerVM refNewValue)
        {
            if(refOldValue != null)
            {
                (refOldValue as PropertiesManagerForBindingSourceVM).BindingSourceForCurrentTarget = null;
            }
            base.HandlePropertiesManagerChanged(refOldValue, refNewValue);
            if(refNewValue != null)
            {
                (refNewValue as PropertiesManagerForBindingSourceVM).BindingSourceForCurrentTarget = BindingSourceForCurrentTarget;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The tag-named references are released from the old source and taken on the new one,
        /// keeping at most one such reference per source. The caption is updated before
        /// TryBindSourceAndTarget is called with the new pair.
        /// </summary>
        protected virtual void HandleCurrentBindingSourceChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(refOldValue != null) { refOldValue.RemoveReference("BSPP_HCBSC"); }
            if(refNewValue != null) { refNewValue.AddReference("BSPP_HCBSC"); }

            UpdateCurrentHelpCaptionType();
            TryBindSourceAndTarget();
        }

        /// <summary>
        /// Moves the tagged reference and the ValueChanged subscription from the old target to the
        /// new one, so only the current target can trigger a re-read.
        /// </summary>
        protected virtual void HandleCurrentBindingTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference("BSPP_HCBTC");
                refOldValue.ValueChanged -= OnCurrentBindingTargetValueChanged;
            }
            if(refNewValue != null)
            {
                refNewValue.AddReference("BSPP_HCBTC");
                refNewValue.ValueChanged += OnCurrentBindingTargetValueChanged;
            }

            // Must run before the caption update, because the caption depends on
            // BindingSourceForCurrentTarget.
            UpdateBindingSourceForCurrentTarget();
            UpdateCurrentHelpCaptionType();
            TryBindSourceAndTarget();
            //If in binding mode, update the target model
            if(!(CurrentPickerState is ClosedBindingPanelState))
            {
                UpdateSelectedTargetModel();
            }
        }


        /// <summary>
        /// Applies a picker state transition in two phases. Any previous state first resets the
        /// opening state, picking context, source, target and IsOpened; the new state then sets
        /// them again. For example, going from opened to picking sets IsOpened to false and then
        /// back to true, raising two change events.
        /// </summary>
        protected virtual void HandleCurrentPickerStateChanged(BindingPanelState refOldValue, BindingPanelState refNewValue)
        {
            //Cleanup old value state-related params
            if(refOldValue != null)
            {
                CurrentOpeningState = BindingSourcePropertiesPanelOpeningStates.eClosed;
                PickingBindingContext = null;
                CurrentBindingSource = null;
                CurrentBindingTarget = null;
                IsOpened = false;
            }

            //Set new value state-related params
            if(refNewValue != null)
            {
                // Opened and picking states both show the panel. Only the closed state hides it.
                IsOpened = !(refNewValue is ClosedBindingPanelState);
                if(refNewValue is OpenedBindingPanelState)
                {
                    // Opened mode starts with no source, no target and no highlighted binding
                    // source in the manager.
                    CurrentBindingSource = null;
                    CurrentBindingTarget = null;
                    if(PropertiesManager != null)
                    {
                        (PropertiesManager as PropertiesManagerForBindingSourceVM).BindingSourceForCurrentTarget = null;
                    }
                    CurrentOpeningState = BindingSourcePropertiesPanelOpeningStates.eOpened;
                }
                else if(refNewValue is PickingBindingPanelState)
                {
                    // The client's context is assigned first so the current context, and therefore
                    // the selector, is in place before the target is set. Setting the target then
                    // runs UpdateSelectedTargetModel because the picker state is no longer closed.
                    PickingBindingPanelState pickingState = refNewValue as PickingBindingPanelState;
                    PickingBindingContext = pickingState.Client.BindingPickerContext;
                    CurrentBindingTarget = pickingState.Target;
                    CurrentOpeningState = BindingSourcePropertiesPanelOpeningStates.eFetching;
                }
                else
                {
                    // Closed state: clears the manager's highlighted binding source and reports
                    // the closed opening state.
                    if(PropertiesManager != null)
                    {
                        (PropertiesManager as PropertiesManagerForBindingSourceVM).BindingSourceForCurrentTarget = null;
                    }
                    CurrentOpeningState = BindingSourcePropertiesPanelOpeningStates.eClosed;
                }
            }
        }


        /// <summary>
        /// Empty hook that derived panels can override to react to caption changes.
        /// </summary>
        protected virtual void HandleCurrentHelpCaptionTypeChanged(BindingSourcePropertiesPanelHelpCaptionTypes refOldValue, BindingSourcePropertiesPanelHelpCaptionTypes refNewValue) { }


        /// <summary>
        /// Follows the target, its binding summary provider, the summary as
        /// ISummaryWithBindingSourceProperty and its source property reference down to a design
        /// property. Any missing link, or a closed or null picker state, yields null.
        /// </summary>
        protected void UpdateBindingSourceForCurrentTarget()
        {
            if(CurrentPickerState != null && !(CurrentPickerState is ClosedBindingPanelState) && CurrentBindingTarget != null && CurrentBindingTarget.BindingSummaryProvider != null
                && CurrentBindingTarget.BindingSummaryProvider.BindingSummary != null && CurrentBindingTarget.BindingSummaryProvider.BindingSummary is ISummaryWithBindingSourceProperty
                && (CurrentBindingTarget.BindingSummaryProvider.BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference != null)
            {
                IPropertyReferenceNode sourcePropertyReference = (CurrentBindingTarget.BindingSummaryProvider.BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                BindingSourceForCurrentTarget = sourcePropertyReference.DesignProperty;
            }
            else
            {
                BindingSourceForCurrentTarget = null;
            }
        }

        /// <summary>
        /// The outgoing context is unsubscribed and disposed before the current context is
        /// recomputed. Only after that is the incoming context subscribed, so its ContextChanged
        /// cannot fire into a half-updated panel.
        /// </summary>
        protected virtual void HandleSelectionBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.ContextChanged -= OnSelectionBindingContextContextChanged;
                refOldValue.Dispose();
            }
            UpdateCurrentBindingContext();
            if(refNewValue != null)
            {
                refNewValue.ContextChanged += OnSelectionBindingContextContextChanged;
            }
        }

        /// <summary>
        /// The picking context overrides the selection context, so any change to it recomputes the
        /// effective context.
        /// </summary>
        protected virtual void HandlePickingBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            UpdateCurrentBindingContext();
        }

        /// <summary>
        /// Decides between rebuilding the selector and only re-attaching it. It rebuilds when there
        /// is no selector, when the context kind changes, or when the context is of the same kind
        /// but a different one. Otherwise the existing selector keeps its tree and only its
        /// AttachedObject changes. A null context drops both the selector and the provider.
        /// </summary>
        protected virtual void HandleCurrentBindingContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            bool bRefreshProviderSelector = false;
            if(refNewValue != null)
            {
                if(SourceProviderSelector == null)
                {
                    bRefreshProviderSelector = true;
                }
                else if(refOldValue != null)
                {
                    if(refNewValue is CompositeBindingPanelContext)
                    {
                        CompositeBindingPanelContext newCompositeContext = refNewValue as CompositeBindingPanelContext;
                        if(!(refOldValue is CompositeBindingPanelContext))
                        {
                            bRefreshProviderSelector = true;
                        }
                        else if(refOldValue is CompositeBindingPanelContext)
                        {
                            CompositeBindingPanelContext oldCompositeContext = refOldValue as CompositeBindingPanelContext;
                            CompositeModel compositeOldModel = oldCompositeContext.Composite.Model;
                            CompositeModel compositeNewModel = newCompositeContext.Composite.Model;
                            // Only a template visual context counts here. For example, two
                            // composites that are both outside any template both yield null, so no
                            // rebuild happens and only AttachedObject is updated.
                            VisualContext oldVisualContext = compositeOldModel is VisualModel && (compositeOldModel as VisualModel).VisualContext is TemplateContext ? (compositeOldModel as VisualModel).VisualContext : null;
                            VisualContext newVisualContext = compositeNewModel is VisualModel && (compositeNewModel as VisualModel).VisualContext is TemplateContext ? (compositeNewModel as VisualModel).VisualContext : null;
                            if(oldVisualContext != newVisualContext)
                            {
                                bRefreshProviderSelector = true;
                            }
                        }
                    }
                    else if(refNewValue is TriggerBindingPanelContext)
                    {
                        TriggerBindingPanelContext newTriggerContext = refNewValue as TriggerBindingPanelContext;
                        if(!(refOldValue is TriggerBindingPanelContext))
                        {
                            bRefreshProviderSelector = true;
                        }
                        else if(refOldValue is TriggerBindingPanelContext)
                        {
                            TriggerBindingPanelContext oldTriggerContext = refOldValue as TriggerBindingPanelContext;
                            // With two trigger contexts, a rebuild happens only when the trigger
                            // instance differs.
                            bRefreshProviderSelector = oldTriggerContext.Trigger != newTriggerContext.Trigger;
                        }
                    }
                    else if(refNewValue is DataSourceBindingPanelContext)
                    {
                        DataSourceBindingPanelContext newCollectionDSContext = refNewValue as DataSourceBindingPanelContext;
                        if(!(refOldValue is DataSourceBindingPanelContext))
                        {
                            bRefreshProviderSelector = true;
                        }
                        else if(refOldValue is DataSourceBindingPanelContext)
                        {
                            DataSourceBindingPanelContext oldCollectionDSContext = refOldValue as DataSourceBindingPanelContext;
                            // With two data source contexts, a rebuild happens only when the data
                            // source model differs.
                            bRefreshProviderSelector = oldCollectionDSContext.Model != newCollectionDSContext.Model;
                        }
                    }
                }
                // If the old context is null but a selector already exists, no case above applies,
                // so this path only re-attaches the selector.
                if(bRefreshProviderSelector)
                {
                    UpdateSourceProviderSelector();
                }
                else if(refNewValue != null && SourceProviderSelector != null)
                {
                    if(refNewValue is CompositeBindingPanelContext)
                    {
                        // Every context kind attaches its composite's model, which keeps the
                        // selector's anchor current without rebuilding it.
                        SourceProviderSelector.AttachedObject = (refNewValue as CompositeBindingPanelContext).Composite.Model;
                    }
                    else if(refNewValue is TriggerBindingPanelContext)
                    {
                        SourceProviderSelector.AttachedObject = (refNewValue as TriggerBindingPanelContext).Composite.Model;
                    }
                    else if(refNewValue is DataSourceBindingPanelContext)
                    {
                        SourceProviderSelector.AttachedObject = (refNewValue as DataSourceBindingPanelContext).Composite.Model;
                    }
                }
            }
            else
            {
                // Without a context there is nothing to pick from, so the provider is cleared
                // along with the selector.
                SourceProviderSelector = null;
                PropertiesProvider = null;
            }
        }

        /// <summary>
        /// Keeps the manager's highlighted source in step with this property, then refreshes the
        /// caption, which depends on it.
        /// </summary>
        protected void HandleBindingSourceForCurrentTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if(PropertiesManager != null)
            {
                (PropertiesManager as PropertiesManagerForBindingSourceVM).BindingSourceForCurrentTarget = refNewValue;
            }
            UpdateCurrentHelpCaptionType();
        }

        /// <summary>
        /// The checks run in priority order, so a chosen source wins over a target. For example,
        /// with both a source and a target set the caption is eBindingSourcePropertySelected. With
        /// only a target, the caption depends on whether that target already has a binding source.
        /// </summary>
        protected void UpdateCurrentHelpCaptionType()
        {
            if(CurrentBindingSource == null && CurrentBindingTarget == null)
            {
                CurrentHelpCaptionType = BindingSourcePropertiesPanelHelpCaptionTypes.eNoSourceOrTargetSelectedProperty;
            }
            else if(CurrentBindingSource != null)
            {
                CurrentHelpCaptionType = BindingSourcePropertiesPanelHelpCaptionTypes.eBindingSourcePropertySelected;
            }
            else if(CurrentBindingTarget != null && BindingSourceForCurrentTarget == null)
            {
                CurrentHelpCaptionType = BindingSourcePropertiesPanelHelpCaptionTypes.eBindingTargetWithoutBindingPropertySelected;
            }
            else if(CurrentBindingTarget != null && BindingSourceForCurrentTarget != null)
            {
                CurrentHelpCaptionType = BindingSourcePropertiesPanelHelpCaptionTypes.eBindingTargetWithBindingPropertySelected;
            }
        }

        /// <summary>
        /// Saves the outgoing selector's target model and disposes that selector. On a new selector
        /// the saved model is restored only if IsModelInSelector finds it; otherwise it stays saved
        /// for a later selector.
        /// </summary>
        protected virtual void HandleSourceProviderSelectorChanged(PropertiesProviderSelectorVM refOldValue, PropertiesProviderSelectorVM refNewValue)
        {
            if(refOldValue != null)
            {
                // save the target model
                m_refOldSelectedTargetModel = refOldValue.TargetModel;

                refOldValue.TargetModelChanged -= OnSelectorTargetModelChanged;
                refOldValue.Dispose();
            }
            if(refNewValue != null)
            {
                if(m_refOldSelectedTargetModel != null)
                {
                    if(refNewValue.IsModelInSelector(m_refOldSelectedTargetModel))
                    {
                        refNewValue.TargetModel = m_refOldSelectedTargetModel;

                        m_refOldSelectedTargetModel = null;
                    }
                }

                refNewValue.TargetModelChanged += OnSelectorTargetModelChanged;
                // A selector without a target clears the provider. An ExternalAssetModel target,
                // or a missing provider, forces a rebuild. In any other case the current provider
                // is kept.
                if(refNewValue.TargetModel == null)
                {
                    PropertiesProvider = null;
                }
                else if(refNewValue.TargetModel is ExternalAssetModel || PropertiesProvider == null)
                {
                    //Force the provider update when in doubt
                    PropertiesProvider = null;
                    // Clearing first makes the provider change even when the rebuilt provider is
                    // the one already installed.
                    UpdatePropertiesProvider(refNewValue.TargetModel);
                }
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Maps the selection onto a context. Exactly one composite gives a trigger context for a
        /// single action's trigger, or for a single trigger, and otherwise a composite context.
        /// Several composites give a composite context only when they are compatible. No composites
        /// gives a data source context for a single data source. A matching existing context is
        /// kept unless m_bBindingContextChangePending forces a replacement, and the flag is cleared
        /// whenever a new context is assigned.
        /// </summary>
        protected void UpdateSelectionBindingContext()
        {
            if(m_lstSelectedComposites.Count() == 1)
            {
                if(m_lstSelectedActions.Count() == 1)
                {
                    bool bSelectionAlreadySelected = false;
                    DesignLocalCompositeVM selectedOwner = m_lstSelectedComposites.First();
                    // A single selected action takes precedence over a single selected trigger:
                    // the context uses the trigger that owns the action.
                    DesignTriggerVM selectedTrigger = m_lstSelectedActions.First().Trigger;
                    if(SelectionBindingContext != null
                        && SelectionBindingContext is TriggerBindingPanelContext
                        && (SelectionBindingContext as TriggerBindingPanelContext).Composite == selectedOwner
                        && (SelectionBindingContext as TriggerBindingPanelContext).Trigger == selectedTrigger)
                    {
                        bSelectionAlreadySelected = true;
                    }
                    // Either the selection really changed, or the context reported an internal
                    // change and must be rebuilt even for the same composite and trigger.
                    if(!bSelectionAlreadySelected || m_bBindingContextChangePending)
                    {
                        SelectionBindingContext = new TriggerBindingPanelContext(selectedOwner, selectedTrigger);
                        m_bBindingContextChangePending = false;
                    }
                }
                else if(m_lstSelectedTriggers.Count() == 1)
                {
                    bool bSelectionAlreadySelected = false;
                    DesignLocalCompositeVM selectedOwner = m_lstSelectedComposites.First();
                    DesignTriggerVM selectedTrigger = m_lstSelectedTriggers.First();
                    if(SelectionBindingContext != null
                        && SelectionBindingContext is TriggerBindingPanelContext
                        && (SelectionBindingContext as TriggerBindingPanelContext).Composite == selectedOwner
                        && (SelectionBindingContext as TriggerBindingPanelContext).Trigger == selectedTrigger)
                    {
                        bSelectionAlreadySelected = true;
                    }
                    if(!bSelectionAlreadySelected || m_bBindingContextChangePending)
                    {
                        SelectionBindingContext = new TriggerBindingPanelContext(selectedOwner, selectedTrigger);
                        m_bBindingContextChangePending = false;
                    }
                }
                else
                {
                    bool bSelectionAlreadySelected = false;
                    DesignLocalCompositeVM selectedComposite = m_lstSelectedComposites.First();
                    if(SelectionBindingContext != null
                        && SelectionBindingContext is CompositeBindingPanelContext
                        && (SelectionBindingContext as CompositeBindingPanelContext).Composite == selectedComposite)
                    {
                        bSelectionAlreadySelected = true;
                    }
                    if(!bSelectionAlreadySelected || m_bBindingContextChangePending)
                    {
                        SelectionBindingContext = new CompositeBindingPanelContext(selectedComposite);
                        m_bBindingContextChangePending = false;
                    }
                }
            }
            else if(m_lstSelectedComposites.Count() > 1)
            {
                // All containable visuals that have a model must share one visual context, and the
                // loop stops at the first mismatch. Any other composite kind is remembered as a
                // template selection.
                bool bAllSelectionsAreOK = true;
                bool bTemplateSelected = false;
                VisualContext foundContext = null;
                foreach(DesignLocalCompositeVM composite in m_lstSelectedComposites)
                {
                    if(composite is DesignLocalContainableVisualVM)
                    {
                        if(composite.Model != null)
                        {
                            VisualContext itemVisualContext = (composite.Model as ContainableVisualModel).VisualContext;
                            if(foundContext != null && itemVisualContext != foundContext)
                            {
                                bAllSelectionsAreOK = false;
                                break;
                            }
                            foundContext = itemVisualContext;
                        }
                    }
                    else
                    {
                        bTemplateSelected = true;
                    }
                }
                if(foundContext != null)
                {
                    // A template may be combined with visuals only when their shared context is a
                    // PresentationContext. For example, a template with visuals that sit in
                    // another template's context gives no context.
                    if(bTemplateSelected && !(foundContext is PresentationContext))
                    {
                        bAllSelectionsAreOK = false;
                    }
                }
                if(bAllSelectionsAreOK)
                {
                    // Compatible multi-selections always get a new context built around the first
                    // composite, without the already-selected check used for single selections.
                    SelectionBindingContext = new CompositeBindingPanelContext(m_lstSelectedComposites.FirstOrDefault());
                }
                else
                {
                    SelectionBindingContext = null;
                }
                m_bBindingContextChangePending = false;
            }
            else
            {
                // This branch covers both zero composites and more than one data source. Exactly
                // one data source is needed for a data source context; zero or several clear the
                // context.
                if(m_lstSelectedDatasources.Count() == 1)
                {
                    bool bSelectionAlreadySelected = false;
                    DesignCollectionDataSourceVM selectedDatasource = m_lstSelectedDatasources.First();
                    // A single data source without an owner model leaves the current context and
                    // the pending flag unchanged.
                    if(selectedDatasource.OwnerModel != null)
                    {
                        if(SelectionBindingContext != null
                            && SelectionBindingContext is DataSourceBindingPanelContext
                            && (SelectionBindingContext as DataSourceBindingPanelContext).Model == selectedDatasource.Model)
                        {
                            bSelectionAlreadySelected = true;
                        }
                        if(!bSelectionAlreadySelected || m_bBindingContextChangePending)
                        {
                            SelectionBindingContext = new DataSourceBindingPanelContext(selectedDatasource);
                            m_bBindingContextChangePending = false;
                        }
                    }
                }
                else
                {
                    SelectionBindingContext = null;
                    m_bBindingContextChangePending = false;
                }
            }
        }

        /// <summary>
        /// This is the only place where the picking context's precedence over the selection context
        /// is applied.
        /// </summary>
        protected void UpdateCurrentBindingContext()
        {
            CurrentBindingContext = PickingBindingContext != null ? PickingBindingContext : SelectionBindingContext;
        }

        /// <summary>
        /// In opened or picking mode, with a target but no chosen source, points the selector at
        /// the model that feeds the target's existing binding, then navigates the manager to that
        /// source property. Any exception while doing this leaves the selector with no target.
        /// </summary>
        protected void UpdateSelectedTargetModel()
        {
            try
            {
                if(CurrentPickerState != null && !(CurrentPickerState is ClosedBindingPanelState) && CurrentBindingTarget != null)
                {
                    if(CurrentBindingSource == null && SourceProviderSelector != null)
                    {
                        if(CurrentBindingTarget.Value != null && CurrentBindingTarget.Value is DesignBindingValueVM)
                        {
                            // The root of the original bindings chain decides the kind of source:
                            // a composite, a trigger, a context property, a CMS resource or
                            // something else.
                            DesignBindingValueVM chainsRoot = (CurrentBindingTarget.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot();
                            if(chainsRoot is DesignCompositeBindingValueVM)
                            {
                                SourceProviderSelector.TargetModel = (chainsRoot as DesignCompositeBindingValueVM).Source;
                            }
                            else if(chainsRoot is DesignTriggerPropertyFetchingValueVM)
                            {
                                // Trigger property fetching uses the selector's context trigger
                                // item, or no target if the selector has none.
                                SourceProviderSelector.TargetModel = SourceProviderSelector.ContextTriggerItem != null ? SourceProviderSelector.ContextTriggerItem.Model : null;
                            }
                            else if(chainsRoot is DesignContextPropertyFetchingValueVM)
                            {
                                // For context properties, the source is the external asset of the
                                // template that holds the target's visual. A target outside any
                                // template visual leaves the selector's target model unchanged.
                                AbstractModel context = CurrentBindingTarget.GetContextModel();
                                if(context != null)
                                {
                                    ContainableVisualModel visual = context.FindAncestor<ContainableVisualModel>(true);
                                    if(visual != null && visual.VisualContext is TemplateContext)
                                    {
                                        ExternalAssetModel extAsset = null;
                                        DesignPropertyDefinitionVM property = ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("BSPPC_USTM", visual.VisualContext as TemplateContext, out extAsset);
                                        if(property != null)
                                        {
                                            // Removes the reference under the same tag that was
                                            // passed to GetExternalAssetProperty, once the asset
                                            // has been obtained.
                                            property.RemoveReference("BSPPC_USTM");
                                            SourceProviderSelector.TargetModel = extAsset;
                                        }
                                        else
                                        {
                                            SourceProviderSelector.TargetModel = null;
                                        }
                                    }
                                }
                            }
                            else if(chainsRoot is DesignCmsResourceValueVM)
                            {
                                // A CMS resource points the selector at its nearest enclosing
                                // CMSModel.
                                SourceProviderSelector.TargetModel = (chainsRoot as DesignCmsResourceValueVM).Resource.FindAncestor<CMSModel>(true);
                            }
                            else
                            {
                                SourceProviderSelector.TargetModel = null;
                            }
                            // Navigation is attempted only when a manager exists and the target's
                            // summary exposes a source property reference.
                            if(PropertiesManager != null && CurrentBindingTarget.BindingSummaryProvider != null
                                && CurrentBindingTarget.BindingSummaryProvider.BindingSummary != null && CurrentBindingTarget.BindingSummaryProvider.BindingSummary is ISummaryWithBindingSourceProperty)
                            {
                                IPropertyReferenceNode sourcePropertyReference = (CurrentBindingTarget.BindingSummaryProvider.BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                                if(sourcePropertyReference != null)
                                {
                                    DesignPropertyVM propertyToFocus = sourcePropertyReference.DesignProperty;
                                    PropertiesManager.NavigateToProperty(propertyToFocus);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                // On failure the selector is left without a target rather than pointing at a
                // partial result.
                if(SourceProviderSelector != null)
                {
                    SourceProviderSelector.TargetModel = null;
                }
            }
        }


        /// <summary>
        /// Builds a selector anchored on the current context's composite model, and also passes the
        /// trigger for trigger contexts. With no presentation or no recognised context the selector
        /// is null. Each assignment goes through HandleSourceProviderSelectorChanged, which
        /// disposes the previous selector.
        /// </summary>
        protected void UpdateSourceProviderSelector()
        {
            DesignLocalPresentationVM designPresentation = ServicesLocator.Resolve<IPresentationService>().Presentation;
            if(designPresentation != null)
            {
                if(CurrentBindingContext is CompositeBindingPanelContext)
                {
                    SourceProviderSelector = new PropertiesProviderSelectorVM(ServicesLocator, designPresentation, (CurrentBindingContext as CompositeBindingPanelContext).Composite.Model);
                }
                else if(CurrentBindingContext is TriggerBindingPanelContext)
                {
                    SourceProviderSelector = new PropertiesProviderSelectorVM(ServicesLocator, designPresentation, (CurrentBindingContext as TriggerBindingPanelContext).Composite.Model, (CurrentBindingContext as TriggerBindingPanelContext).Trigger);
                }
                else if(CurrentBindingContext is DataSourceBindingPanelContext)
                {
                    SourceProviderSelector = new PropertiesProviderSelectorVM(ServicesLocator, designPresentation, (CurrentBindingContext as DataSourceBindingPanelContext).Composite.Model);
                }
                else
                {
                    SourceProviderSelector = null;
                }
            }
            else
            {
                SourceProviderSelector = null;
            }
        }

        /// <summary>
        /// Picks a provider for the selector's target model. A trigger matching the context's
        /// trigger gets its arguments provider, a CMS model gets the presentation's data store, and
        /// the external asset of the current template composite gets a template context provider.
        /// Any composite not handled by these falls back to its design composite. Other models
        /// leave the provider unchanged.
        /// </summary>
        protected void UpdatePropertiesProvider(AbstractModel refModel)
        {
            bool bPropertiesProviderApplied = false;

            if(refModel != null)
            {
                if(refModel is TriggerModel)
                {
                    if(CurrentBindingContext is TriggerBindingPanelContext)
                    {
                        if((CurrentBindingContext as TriggerBindingPanelContext).Trigger.Model == refModel)
                        {
                            PropertiesProvider = new TriggerArgumentsPropertiesProviderVM(ServicesLocator, (CurrentBindingContext as TriggerBindingPanelContext).Trigger);
                            bPropertiesProviderApplied = true;
                        }
                    }
                }
                else if(refModel is CMSModel)
                {
                    PropertiesProvider = ServicesLocator.Resolve<IPresentationService>().Presentation.GetCmsDataStore(refModel as CMSModel);
                    bPropertiesProviderApplied = true;
                }
                else
                {
                    //Something else
                    CompositeModel currentComposite = CurrentBindingContext.Composite.Model;
                    // Applies only when the context's composite is a visual inside a template. For
                    // other composites this branch does nothing and the common fallback below
                    // decides.
                    if(currentComposite is VisualModel && (currentComposite as VisualModel).VisualContext is TemplateContext)
                    {
                        //Visual template composite
                        TemplateContext visualTemplate = (currentComposite as VisualModel).VisualContext as TemplateContext;
                        ExternalAssetModel extAsset = null;
                        DesignPropertyDefinitionVM errorProperty = ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("BSPP_OSTMC", visualTemplate, out extAsset);
                        // The template provider is chosen only when the asset returned for the
                        // template is the model being targeted. In every case where a property is
                        // returned, its tagged reference is removed.
                        if(errorProperty != null && extAsset == refModel)
                        {
                            PropertiesProvider = new TemplateContextPropertiesProviderVM(ServicesLocator, (currentComposite as VisualModel).VisualContext as TemplateContext);
                            bPropertiesProviderApplied = true;
                            errorProperty.RemoveReference("BSPP_OSTMC");
                        }
                        else if(errorProperty != null)
                        {
                            errorProperty.RemoveReference("BSPP_OSTMC");
                        }
                    }
                }
                //Else something else that can't / doesn't require to be initialized here

                #region Common code

                if(!bPropertiesProviderApplied && refModel is CompositeModel)
                {
                    //This is the last chance to get something non-null: a composite is intended to have a properties provider
                    CompositeModel sourceOrTargetComposite = refModel as CompositeModel;
                    // Fallback for composites left without a provider. The design composite is
                    // looked up under a tag, and that tagged reference is removed right after
                    // assignment.
                    PropertiesProvider = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(sourceOrTargetComposite, "BSPP_OSTMC");
                    PropertiesProvider.RemoveReference("BSPP_OSTMC");
                }
                #endregion

            }
        }

        /// <summary>
        /// Factory the base class uses to create the manager. Without a provider there is no
        /// manager, which is why the manager is null-checked throughout this class.
        /// </summary>
        protected override PropertiesManagerVM CreatePropertiesManager()
        {
            if(PropertiesProvider != null)
            {
                return new PropertiesManagerForBindingSourceVM(ServicesLocator, PropertiesProvider);
            }
            return null;
        }

        #endregion

        #region IBindingPickerService public API
        /// <summary>
        /// Request the properties panel switch to binding mode
        /// </summary>
        /// <param name="zone">Panel zone where to display the panel (first column by default)</param>
        public void SwitchToBindingMode(PanelZone zone = PanelZone.Undefined)
        {
            // Undefined always resolves to the first column.
            if(zone == PanelZone.Undefined)
            {
                zone = PanelZone.FirstColumn;
            }
            // Each call replaces the current state, including an active picking request, with a
            // new opened state. That transition clears the source and the target.
            CurrentPickerState = new OpenedBindingPanelState()
            {
                PanelZone = zone
            };
        }

        /// <summary>
        /// Request the properties panel leaves binding mode. Cancels pending picking requests, if any
        /// </summary>
        public void LeaveBindingMode()
        {
            // Closing runs the cleanup half of the state handler, which clears the picking
            // context, the source and the target.
            CurrentPickerState = new ClosedBindingPanelState();
        }

        /// <summary>
        /// Set a binding source in the binding panel. The panel must be in binding mode to accept it
        /// </summary>
        /// <param name="refSource">Design property the user selected somewhere in the system for binding</param>
        public void SetBindingSource(DesignNamedValueVM refSource)
        {
            // A null source clears the selection. A non-null value is accepted only if it is a
            // DesignPropertyVM whose definition is bindable; anything else is ignored without
            // notice.
            if(refSource == null || (refSource is DesignPropertyVM && (refSource.Definition as DesignPropertyDefinitionVM).IsBindable)) //No note - we are fine with highlighting context properties (allow navigation)
            {
                CurrentBindingSource = refSource;
            }
        }

        /// <summary>
        /// Set a binding target to pick for in the binding panel. The panel must be in 'picking mode' to accept it
        /// </summary>
        /// <param name="refClient">The client requesting the binding (usually owning the design property this binding is designed for)</param>
        /// <param name="refTarget">The design property to get a value for / bind to something else</param>
        /// <param name="ptPosition">A hint on where the 'picked' property answer will be useful, expressed in the visual tree owning the property. If not null, the binding panel might try to navigate to this location directly</param>
        public void SetBindingTarget(BindingServiceClientVM refClient, DesignNamedValueVM refTarget, Point? ptPosition = null)
        {
            // A valid target is set directly in opened mode and starts a picking request in closed
            // mode. While already picking, a new valid target is ignored. An invalid or null
            // target clears the target and ends any picking request.
            if(refTarget != null && refTarget.Definition.CanBeBindingTarget)
            {
                if(CurrentPickerState is OpenedBindingPanelState)
                {
                    CurrentBindingTarget = refTarget;
                }
                else if(CurrentPickerState is ClosedBindingPanelState)
                {
                    CurrentPickerState = new PickingBindingPanelState()
                    {
                        Client = refClient,
                        Target = refTarget
                    };
                }
            }
            else
            {
                CurrentBindingTarget = null;
                if(CurrentPickerState is PickingBindingPanelState)
                {
                    CurrentPickerState = new ClosedBindingPanelState();
                }
            }
        }

        /// <summary>
        /// Cancels the current picking request if requested by the client
        /// </summary>
        /// <param name="refClient">The client that previously created the request with SetBindingTarget()</param>
        public void CancelPicking(BindingServiceClientVM refClient)
        {
            // Only the client that started the current picking request can cancel it. The selector
            // target, source and target are cleared before the state returns to closed.
            if(CurrentPickerState != null 
                && CurrentPickerState is PickingBindingPanelState 
                && (CurrentPickerState as PickingBindingPanelState).Client == refClient)
            {
                SourceProviderSelector.TargetModel = null;
                CurrentBindingSource = null;
                CurrentBindingTarget = null;
                CurrentPickerState = new ClosedBindingPanelState();
            }
        }

        /// <summary>
        /// Cancels the current picking or binding process in progress, whatever it is
        /// </summary>
        public void CancelAnyPickingOrBinding()
        {
            // Does nothing when already closed. The provider and the selector are cleared before
            // the state change, so the closing cleanup runs without a selector.
            if(CurrentPickerState != null && !(CurrentPickerState is ClosedBindingPanelState))
            {
                PropertiesProvider = null;
                SourceProviderSelector = null;
                CurrentBindingSource = null;
                CurrentBindingTarget = null;
                CurrentPickerState = new ClosedBindingPanelState();
            }
        }

        /// <summary>
        /// Not supported by this panel: does nothing
        /// </summary>
        /// <param name="refTarget">The design value under consideration, holding a design binding</param>
        public void HighlightValueBindingSource(DesignNamedValueVM refTarget)
        {
        }

        /// <summary>
        /// Not supported by this panel: does nothing
        /// </summary>
        /// <param name="refValue"></param>
        public void NavigateToSource(DesignBindingValueVM refValue)
        {
        }

        /// <summary>
        /// Asks the binding service to edit a converter, with the current presentation settings. Can create a converter if required
        /// </summary>
        /// <param name="refBindingSourceValue">Source value of the edited binding</param>
        /// <param name="refBindingTargetValue">Target value of the edited binding</param>
        /// <param name="eOriginalBindingType">Can be specified if editing a converter in one of the original bindings, to allow/not some additional edition. Leave at 'None' otherwise</param>
        /// <param name="refSourceComposite">Can be specified if editing a converter in one of the original bindings, to indicate who was the owner of this binding</param>
        /// <param name="strSourcePropertyPath">Can be specified if editing a converter in one of the original bindings to retrieve this original binding node</param>
        public void EditConverter(DesignNamedValueVM refBindingSourceValue, DesignNamedValueVM refBindingTargetValue, OriginalBindingTypes eOriginalBindingType, CompositeModel refSourceComposite, string strSourcePropertyPath)
        {
            // Converter editing is delegated when an IConverterEditionService is registered;
            // otherwise the request does nothing.
            if(ServicesLocator != null && ServicesLocator.HasService<IConverterEditionService>())
            {
                ServicesLocator.Resolve<IConverterEditionService>().RequestConverterEdition(refBindingSourceValue, refBindingTargetValue, eOriginalBindingType, refSourceComposite, strSourcePropertyPath);
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Unsubscribes the four service events that the constructor subscribed. Setting the
        /// selector to null disposes it through HandleSourceProviderSelectorChanged before the base
        /// disposal runs.
        /// </summary>
        public override void Dispose()
        {
            ServicesLocator.Resolve<IPresentationService>().PresentationChanged -= OnPresentationChanged;
            ServicesLocator.Resolve<IPresentationService>().PresentationRuntimeInstanceClearedEvent -= OnPresentationRuntimeInstanceClearedEvent;
            ServicesLocator.Resolve<ISelectionService>().SelectionChanged -= OnSelectionServiceSelectionChanged;
            ServicesLocator.Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged -= OnSelectionServiceSelectedSequenceOrSpaceChanged;

            SourceProviderSelector = null;

            base.Dispose();
        }
        #endregion
    }
}

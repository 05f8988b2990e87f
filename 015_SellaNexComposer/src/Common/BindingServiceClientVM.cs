using System;
using System.Windows.Input;
using System.Windows;
//
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Settings;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A binding service client ViewModel used in CustomTextMenuItemVM.
    /// </summary>
    public class BindingServiceClientVM : IFWTreeViewModel
    {
        #region Fields

        /// <summary>
        /// Reference to the binding service.
        /// </summary>
        protected IBindingPickerService m_refBindingPickerService;

        /// <summary>
        /// Reference to the binding context.
        /// </summary>
        protected BindingPanelContext m_refBindingPickerContext;

        /// <summary>
        /// Is the picker in opening state.
        /// </summary>
        protected bool m_refIsPickerInOpeningState;

        /// <summary>
        /// Is the picker in picking state.
        /// </summary>
        protected bool m_refIsPickerInPickingState;

        /// <summary>
        /// Reference to the current binding source.
        /// </summary>
        protected DesignNamedValueVM m_refCurrentBindingSource;

        /// <summary>
        /// Reference to the current binding target.
        /// </summary>
        protected DesignNamedValueVM m_refCurrentBindingTarget;

        #endregion

        #region Properties

        #region BindingPickerService

        /// <summary>
        /// Get or set the binding service.
        /// </summary>
        public IBindingPickerService BindingPickerService
        {
            get { return m_refBindingPickerService; }
            set
            {
                // The old value is captured before assignment so the handler can unsubscribe from
                // the previous service.
                var refOldValue = m_refBindingPickerService;
                if (m_refBindingPickerService != value)
                {
                    m_refBindingPickerService = value;
                    // Resubscription runs before listeners hear of the change, so by the time
                    // PropertyChanged or BindingPickerServiceChanged fire, this instance already
                    // tracks the new service's events and flags.
                    HandleBindingPickerServiceChanged(refOldValue, m_refBindingPickerService);
                    NotifyPropertyChanged("BindingPickerService");
                    RaiseBindingPickerServiceChanged(refOldValue, m_refBindingPickerService);
                }
            }
        }

        /// <summary>
        /// Event raised when the BindingPickerService changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IBindingPickerService> BindingPickerServiceChanged;

        /// <summary>
        /// Copies nothing from the delegate first, so a handler removed on another thread between
        /// the check and the call could still be invoked; these events are expected on the UI
        /// thread.
        /// </summary>
        protected void RaiseBindingPickerServiceChanged(IBindingPickerService refOldValue, IBindingPickerService refNewValue)
        {
            if (BindingPickerServiceChanged != null)
            {
                BindingPickerServiceChanged(this, new IFWPropertyChangedEventArgs<IBindingPickerService>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region BindingPickerContext

        /// <summary>
        /// Get or set the binding context.
        /// </summary>
        public BindingPanelContext BindingPickerContext
        {
            get { return m_refBindingPickerContext; }
            set
            {
                var refOldValue = m_refBindingPickerContext;
                // Reference comparison: assigning the same context again neither disposes it nor
                // raises events.
                if (m_refBindingPickerContext != value)
                {
                    m_refBindingPickerContext = value;
                    // The handler disposes the old context, so a caller must not keep using a
                    // context after replacing it here.
                    HandleBindingPickerContextChanged(refOldValue, m_refBindingPickerContext);
                    NotifyPropertyChanged("BindingPickerContext");
                    RaiseBindingPickerContextChanged(refOldValue, m_refBindingPickerContext);
                }
            }
        }

        /// <summary>
        /// Event raised when the context changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<BindingPanelContext> BindingPickerContextChanged;

        protected void RaiseBindingPickerContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if (BindingPickerContextChanged != null)
            {
                BindingPickerContextChanged(this, new IFWPropertyChangedEventArgs<BindingPanelContext>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsPickerInOpeningState

        /// <summary>
        /// Indicates if the binding service is in the given state.
        /// </summary>
        public bool IsPickerInOpeningState
        {
            get
            {
                return m_refIsPickerInOpeningState;
            }
            set
            {
                var refOldValue = m_refIsPickerInOpeningState;
                // The validate hook is virtual so a derived class can veto a transition; by
                // default only a real change passes, so setting the same value raises nothing.
                if (ValidateIsPickerInOpeningStateChange(refOldValue, value))
                {
                    m_refIsPickerInOpeningState = value;
                    HandleIsPickerInOpeningStateChanged(refOldValue, m_refIsPickerInOpeningState);
                    NotifyPropertyChanged("IsPickerInOpeningState");
                    RaiseIsPickerInOpeningStateChanged(refOldValue, m_refIsPickerInOpeningState);
                }
            }
        }

        /// <summary>
        /// Event raised just after Is property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsPickerInOpeningStateChanged;

        protected void RaiseIsPickerInOpeningStateChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPickerInOpeningStateChanged != null)
            {
                IsPickerInOpeningStateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the change of the opening state.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>True if the value changes.</returns>
        protected virtual bool ValidateIsPickerInOpeningStateChange(bool refOldValue, bool refRequestedValue)
        {
            // Returning false when the values are equal keeps the setter from firing handlers and
            // events for a no-op assignment.
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region IsPickerInPickingState

        /// <summary>
        /// Indicates if the binding service is in the given state.
        /// </summary>
        public bool IsPickerInPickingState
        {
            get
            {
                return m_refIsPickerInPickingState;
            }
            set
            {
                var refOldValue = m_refIsPickerInPickingState;
                if (ValidateIsPickerInPickingStateChange(refOldValue, value))
                {
                    m_refIsPickerInPickingState = value;
                    HandleIsPickerInPickingStateChanged(refOldValue, m_refIsPickerInPickingState);
                    NotifyPropertyChanged("IsPickerInPickingState");
                    RaiseIsPickerInPickingStateChanged(refOldValue, m_refIsPickerInPickingState);
                }
            }
        }

        /// <summary>
        /// Event raised just after Is property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsPickerInPickingStateChanged;

        protected void RaiseIsPickerInPickingStateChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPickerInPickingStateChanged != null)
            {
                IsPickerInPickingStateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the change of the picking state.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>True if the value changes.</returns>
        protected virtual bool ValidateIsPickerInPickingStateChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region CurrentBindingSource

        /// <summary>
        /// Get the current binding source.
        /// </summary>
        public DesignNamedValueVM CurrentBindingSource
        {
            get { return m_refCurrentBindingSource; }
            // Only this class and derived classes set the source; it mirrors the service through
            // OnBindingPickerCurrentBindingSourceChanged.
            protected set
            {
                var refOldValue = m_refCurrentBindingSource;
                if (m_refCurrentBindingSource != value)
                {
                    m_refCurrentBindingSource = value;
                    // The handler moves the tracked reference from the old value to the new one
                    // before anyone is notified, so listeners see a value this instance already
                    // holds a reference on.
                    HandleCurrentBindingSourceChanged(refOldValue, m_refCurrentBindingSource);
                    NotifyPropertyChanged("CurrentBindingSource");
                    RaiseCurrentBindingSourceChanged(refOldValue, m_refCurrentBindingSource);
                }
            }
        }

        /// <summary>
        /// Event raised when the current binding source changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingSourceChanged;

        protected void RaiseCurrentBindingSourceChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (CurrentBindingSourceChanged != null)
            {
                CurrentBindingSourceChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region CurrentBindingTarget

        /// <summary>
        /// Get the current binding target.
        /// </summary>
        public DesignNamedValueVM CurrentBindingTarget
        {
            get { return m_refCurrentBindingTarget; }
            // Set only from inside, mirroring the service's current target.
            protected set
            {
                var refOldValue = m_refCurrentBindingTarget;
                if (m_refCurrentBindingTarget != value)
                {
                    m_refCurrentBindingTarget = value;
                    HandleCurrentBindingTargetChanged(refOldValue, m_refCurrentBindingTarget);
                    NotifyPropertyChanged("CurrentBindingTarget");
                    RaiseCurrentBindingTargetChanged(refOldValue, m_refCurrentBindingTarget);
                }
            }
        }

        /// <summary>
        /// Event raised when the current binding target changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingTargetChanged;

        protected void RaiseCurrentBindingTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (CurrentBindingTargetChanged != null)
            {
                CurrentBindingTargetChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Get the command to switch the binding mode predefined in the given position.
        /// </summary>
        public ICommand SwitchBindingMode { get; protected set; }

        #endregion

        #endregion

        #region • Construction

        /// <summary>
        /// Order matters: the service is assigned first so its events are hooked and the state
        /// flags computed before the context, which enables the command, is set.
        /// </summary>
        public BindingServiceClientVM(IIFWServicesLocator refServicesLocator, BindingPanelContext refContext)
        {
            // Resolve services.
            BindingPickerService = refServicesLocator.Resolve<IBindingPickerService>();

            // Initialize binding panel context.
            BindingPickerContext = refContext;

            // Define wpf commands.
            SwitchBindingMode = new IFWDelegateCommand(ExecuteSwitchBindingMode, CanExecuteSwitchBindingMode);
        }

        #endregion

        #region • Event handlers

        /// <summary>
        /// Event handler raised when the picker service current state changes.
        /// </summary>
        protected void OnBindingPickerCurrentPickerStateChanged(object sender, IFWPropertyChangedEventArgs<BindingPanelState> args)
        {
            // Both flags are recomputed from the service rather than from the event arguments, so
            // they always reflect the service's current state.
            UpdateIsOpeningOrPicking();
        }

        /// <summary>
        /// Event handler raised when the binding source changes.
        /// </summary>
        protected void OnBindingPickerCurrentBindingSourceChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
        {
            // Reads the service's value instead of the event argument so the mirror matches the
            // service even if the arguments are stale.
            CurrentBindingSource = BindingPickerService.CurrentBindingSource;
        }

        /// <summary>
        /// Event handler raised when the binding target changes.
        /// </summary>
        protected void OnBindingPickerCurrentBindingTargetChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
        {
            CurrentBindingTarget = BindingPickerService.CurrentBindingTarget;
        }

        #endregion

        #region • Commands implementations

        /// <summary>
        /// Enter or leave the binding mode.
        /// </summary>
        /// <param name="param">String containing the panel zone where to switch in binding mode, or the name of the span to bind when in small mode.</param>
        public void ExecuteSwitchBindingMode(object param)
        {
            // Without a context the command does nothing; CanExecuteSwitchBindingMode reports the
            // same condition to the UI.
            if (BindingPickerContext != null) // Check if the binding has started.
            {
                // When the panel is already opened the command acts as a toggle and leaves binding
                // mode instead.
                if (!IsPickerInOpeningState)
                {
                    PanelZone panelZone = PanelZone.Undefined;
                    // A null parameter keeps PanelZone.Undefined; a parameter that cannot convert
                    // to PanelZone also falls back to Undefined rather than throwing.
                    if (param != null)
                    {
                        try
                        {
                            panelZone = (PanelZone)IFWReflection.ConvertToType(typeof(PanelZone), param);
                        }
                        catch (Exception)
                        {
                            panelZone = PanelZone.Undefined;
                        }
                    }
                    BindingPickerService.SwitchToBindingMode(panelZone);
                }
                else
                {
                    BindingPickerService.LeaveBindingMode();
                }
            }
        }

        /// <summary>
        /// Enabled exactly when a binding context is present, matching the guard in
        /// ExecuteSwitchBindingMode.
        /// </summary>
        public bool CanExecuteSwitchBindingMode(object refParam)
        {
            return BindingPickerContext != null;
        }
        #endregion

        #region

        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old binding service.</param>
        /// <param name="refNewValue">Request value for the binding service.</param>
        protected virtual void HandleBindingPickerServiceChanged(IBindingPickerService refOldValue, IBindingPickerService refNewValue)
        {
            // Clearing source and target before unsubscribing releases the references this
            // instance added, so nothing from the old service stays pinned.
            if (refOldValue != null)
            {
                this.CurrentBindingSource = null;
                this.CurrentBindingTarget = null;
                refOldValue.CurrentPickerStateChanged -= OnBindingPickerCurrentPickerStateChanged;
                refOldValue.CurrentBindingSourceChanged -= OnBindingPickerCurrentBindingSourceChanged;
                refOldValue.CurrentBindingTargetChanged -= OnBindingPickerCurrentBindingTargetChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.CurrentPickerStateChanged += OnBindingPickerCurrentPickerStateChanged;
                refNewValue.CurrentBindingSourceChanged += OnBindingPickerCurrentBindingSourceChanged;
                refNewValue.CurrentBindingTargetChanged += OnBindingPickerCurrentBindingTargetChanged;
                // Cleared again after subscribing because the mirrored values only refresh on the
                // next change event from the new service.
                this.CurrentBindingSource = null;
                this.CurrentBindingTarget = null;
            }
            // Runs even when the new service is null; UpdateIsOpeningOrPicking then leaves the
            // flags unchanged.
            UpdateIsOpeningOrPicking();
        }

        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old binding context.</param>
        /// <param name="refNewValue">Request value for the binding context.</param>
        protected virtual void HandleBindingPickerContextChanged(BindingPanelContext refOldValue, BindingPanelContext refNewValue)
        {
            if (refOldValue != null)
            {
                // This instance owns the context: replacing it or setting it to null in Dispose
                // disposes the previous one.
                refOldValue.Dispose();
            }
        }
       
        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old value.</param>
        /// <param name="refNewValue">Request value.</param>
        protected virtual void HandleIsPickerInOpeningStateChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old value.</param>
        /// <param name="refNewValue">Request value.</param>
        protected virtual void HandleIsPickerInPickingStateChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old value.</param>
        /// <param name="refNewValue">Request value.</param>
        protected virtual void HandleCurrentBindingSourceChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            // Every value held in CurrentBindingSource carries one reference tagged with this key;
            // removing it on replacement keeps the count balanced.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("BSC_HCBTC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("BSC_HCBTC");
            }
        }

        /// <summary>
        /// Handle the value with the new given value.
        /// </summary>
        /// <param name="refOldValue">Reference to the old value.</param>
        /// <param name="refNewValue">Request value.</param>
        protected virtual void HandleCurrentBindingTargetChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            // Same reference-counting rule as for the source: one reference per held target,
            // released when it is replaced or cleared.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("BSC_HCBTC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("BSC_HCBTC");
            }
        }

        /// <summary>
        /// Update the two boolean IsPickerInOpeningState and IsPickerInPickingState.
        /// </summary>
        protected void UpdateIsOpeningOrPicking()
        {
            // With no service the flags keep their last values.
            if (BindingPickerService != null)
            {
                BindingPanelState currentState = BindingPickerService.CurrentPickerState;
                IsPickerInOpeningState = currentState is OpenedBindingPanelState;
                // Picking counts only when this very client started it; another client picking
                // leaves this flag false.
                IsPickerInPickingState = currentState is PickingBindingPanelState
                    && ((currentState as PickingBindingPanelState).Client == this);
            }
        }

        /// <summary>
        /// Set the given named value as the binding source. 
        /// Without binding context, the value is given to the binding service.
        /// With a binding context, only a null value is forwarded to clear the source.
        /// </summary>
        /// <param name="refNamedValue">The new given binding source.</param>
        public void SetBindingSource(DesignNamedValueVM refNamedValue)
        {
            // Without a context the value goes straight to the service; with one, only null is
            // forwarded so the source can still be cleared.
            if (BindingPickerContext == null)
            {
                BindingPickerService.SetBindingSource(refNamedValue);
            }
            else
            {
                if (refNamedValue == null)
                {
                    BindingPickerService.SetBindingSource(null);
                }
            }
        }

        /// <summary>
        /// Set the given named value as the binding target when a binding context is defined.
        /// </summary>
        /// <param name="refNamedValue">The new given binding target.</param>
        public void SetBindingTarget(DesignNamedValueVM refNamedValue)
        {
            // Targets are set only with a context present, and this client is passed so the
            // service knows who is picking.
            if (BindingPickerContext != null)
            {
                BindingPickerService.SetBindingTarget(this, refNamedValue, null);
            }
        }

        /// <summary>
        /// Dispose this instance ressources.
        /// </summary>
        public override void Dispose()
        {
            // Picking is cancelled while the service is still attached, because the service is
            // cleared a few lines below.
            if (this.IsPickerInPickingState)
            {
                BindingPickerService.CancelPicking(this);
            }
            // Setting the context to null disposes it through HandleBindingPickerContextChanged.
            BindingPickerContext = null;
            SwitchBindingMode = null;
            // Detaching the service unsubscribes its events and releases the held source and
            // target references.
            BindingPickerService = null;
            base.Dispose();
        }

        #endregion
    }
}

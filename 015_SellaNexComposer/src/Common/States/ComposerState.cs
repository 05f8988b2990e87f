using System;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.MVVM.ViewModel;

using SellaNex.Composer.Common.States.Arguments;

namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// Abstract ComposerState ancestor 
    /// </summary>
    public abstract class ComposerState : IFWViewModel, IIFWServicesClient
    {
        #region Class members

        /// <summary>
        /// Service locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Current composer context
        /// </summary>
        protected ComposerStatesContext m_refContext = null;

        /// <summary>
        /// Arguments to start the composer state
        /// </summary>
        protected ComposerStateArguments m_refArguments = null;

        /// <summary>
        /// Flag telling if thestate is initialized
        /// </summary>
        private bool m_bInitialized = false;

        /// <summary>
        /// Flag telling if the state has been "entered"
        /// </summary>
        private bool m_bIsActivated = false;

        /// <summary>
        /// Flag telling if the state is "exiting"
        /// </summary>
        protected bool m_refIsExiting = false;

        /// <summary>
        /// Flag telling if the state is "idle'
        /// </summary>
        private bool m_bIsIdle = false;

        #endregion

        /// <summary>
        /// Initialize the current state 
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Entering operation
        /// </summary>
        protected abstract void EnterOverride();

        /// <summary>
        /// Exiting operation
        /// </summary>
        protected abstract bool ExitOverride();

        /// <summary>
        /// Runs the state operations
        /// </summary>
        public abstract void ExecuteState();

        /// <summary>
        /// Stops the state operations
        /// </summary>
        protected abstract void IdleOverride();

        #region Properties

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public ComposerStatesContext Context
        {
            get
            {
                return m_refContext;
            }

            set
            {
                ComposerStatesContext refOldValue = m_refContext;

                // The check compares references, so assigning the same context again does nothing;
                // a different context is stored before the handlers run, so they see the new value
                // through the property.
                if (ValidateContextChange(refOldValue, value))
                {
                    m_refContext = value;

                    // Moves the ExitRequestedChanged subscription from the old context to the new
                    // one before listeners hear of the change, so a state never stays subscribed
                    // to a context it no longer holds.
                    HandleContextChanged(refOldValue, m_refContext);

                    NotifyPropertyChanged("Context");

                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public ComposerStateArguments Arguments
        {
            get
            {
                return m_refArguments;
            }

            set
            {
                ComposerStateArguments refOldValue = m_refArguments;

                // Only a different reference passes, so setting the same arguments object again
                // raises no notification.
                if (ValidateArgumentsChange(refOldValue, value))
                {
                    m_refArguments = value;

                    HandleArgumentsChanged(refOldValue, m_refArguments);

                    NotifyPropertyChanged("Arguments");

                    RaiseArgumentsChanged(refOldValue, m_refArguments);
                }
            }
        }

        /// <remarks>
        /// Notified: no (per design)
        /// </remarks>
        public bool IsInitialized
        {
            get
            {
                return m_bInitialized;
            }
        }

        /// <remarks>
        /// Notified: no (per design)
        /// </remarks>
        public bool IsIdle
        {
            get
            {
                return m_bIsIdle;
            }
        }

        /// <remarks>
        /// Notified: no (per design)
        /// </remarks>
        public bool IsActivated
        {
            get
            {
                return m_bIsActivated;
            }
        }

        /// <remarks>
        /// Notified: yes (per contract)
        /// </remarks>
        public bool IsExiting
        {
            get
            {
                return m_refIsExiting;
            }

            protected set
            {
                bool bOldValue = m_refIsExiting;

                // Assigning the current value is a no-op, so IsExiting notifies only on a real
                // transition.
                if (ValidateIsExitingChange(bOldValue, value))
                {
                    m_refIsExiting = value;

                    HandleIsExitingChanged(bOldValue, m_refIsExiting);

                    NotifyPropertyChanged("IsExiting");

                    RaiseIsExitingChanged(bOldValue, m_refIsExiting);
                }
            }
        }

        #endregion

        #region Events

        #region : ContextChanged

        /// <summary>
        /// Occurs when <see cref="ComposerState.Context"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComposerStatesContext> ContextChanged;

        /// <summary>
        /// Raise the <see cref="ComposerState.ContextChanged"/> events.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
            if (ContextChanged != null)
            {
                ContextChanged(this, new IFWPropertyChangedEventArgs<ComposerStatesContext>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Updates the validation status from <see cref="Context"/>.  
        /// </summary>
        /// <remarks>
        /// Does test reference comparison only. 
        /// Override to add additional validation on property value change.
        /// </remarks>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns>True if the value is valid and synchronized to the View.</returns>
        protected virtual bool ValidateContextChange(ComposerStatesContext refOldValue, ComposerStatesContext refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Finalizes change in <see cref="Context"/>.  
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
            // Unsubscribing from the old context first keeps a replaced context from driving exit
            // requests into this state.
            if (refOldValue != null)
            {
                refOldValue.ExitRequestedChanged -= OnExitRequestedChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ExitRequestedChanged += OnExitRequestedChanged;
            }
        }


        private void OnExitRequestedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Exit requests are ignored unless the state has been entered, and only the transition
            // to true counts; a false value or an inactive state never reaches
            // HandleExitRequested.
            if (IsActivated && args.NewValue)
            {
                HandleExitRequested();
            }
        }
        #endregion

        #region : ArgumentsChanged

        /// <summary>
        /// Occurs when <see cref="ComposerState.Arguments"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComposerStateArguments> ArgumentsChanged;

        /// <summary>
        /// Raise the <see cref="ComposerState.ArgumentsChanged"/> events.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseArgumentsChanged(ComposerStateArguments refOldValue, ComposerStateArguments refNewValue)
        {
            if (ArgumentsChanged != null)
            {
                ArgumentsChanged(this, new IFWPropertyChangedEventArgs<ComposerStateArguments>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Updates the validation status from <see cref="Arguments"/>.  
        /// </summary>
        /// <remarks>
        /// Does test reference comparison only. 
        /// Override to add additional validation on property value change.
        /// </remarks>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns>True if the value is valid and synchronized to the View.</returns>
        protected virtual bool ValidateArgumentsChange(ComposerStateArguments refOldValue, ComposerStateArguments refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Finalizes change in <see cref="Arguments"/>.  
        /// Does nothing: for override.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleArgumentsChanged(ComposerStateArguments refOldValue, ComposerStateArguments refNewValue)
        {

        }
        #endregion

        #region : IsExitingChanged

        /// <summary>
        /// Occurs when <see cref="ComposerState.IsExiting"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsExitingChanged;

        /// <summary>
        /// Raise the <see cref="ComposerState.IsExitingChanged"/> events.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsExitingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExitingChanged != null)
            {
                IsExitingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Updates the validation status from <see cref="IsExiting"/>.  
        /// </summary>
        /// <remarks>
        /// Override to add additional validation on property value change.
        /// </remarks>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns>True if the value is valid and synchronized to the View.</returns>
        protected virtual bool ValidateIsExitingChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Finalizes change in <see cref="IsExiting"/>.  
        /// Does nothing: for override.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsExitingChanged(bool refOldValue, bool refNewValue)
        {

        }
        #endregion

        #region : SwitchStateRequested

        /// <summary>
        /// Occurs when a composer state request to go to another state.
        /// </summary>
        public event SwitchStateRequestedEventHandler SwitchStateRequested;

        #endregion
        #endregion

        #region Methods and event handlers

        #region Internal methods

        /// <summary>
        /// Request to go the give state from the Composer
        /// </summary>
        /// <param name="nextState">Type of the next Composer state</param>
        /// <param name="requireIdleMode">Flag to specify if the current state must stop or must "idle"</param>
        protected void RequestSwitchState(Type nextState, bool requireIdleMode = false, ComposerStateArguments args = null, bool exitAllIdleState = false)
        {
            // With no subscriber the request is silently dropped and no state change happens.
            if (SwitchStateRequested != null)
            {
                SwitchStateRequested(this, new SwitchStateRequestedEventArgs()
                {
                    NextState = nextState,
                    IdleModeRequested = requireIdleMode,
                    Arguments = args,
                    ExitAllIdleStates = exitAllIdleState
                });
            }
        }

        /// <summary>
        /// Request to go to the previous state
        /// </summary>
        /// <param name="requireIdleMode">Flag to specify if the current state must stop or must "idle"</param>
        protected void RequestGoToPrevious(bool requireIdleMode = false)
        {
            // GoToPrevious requests carry no arguments and no target type; whoever handles
            // SwitchStateRequested decides the previous state.
            if (SwitchStateRequested != null)
            {
                SwitchStateRequested(this, new SwitchStateRequestedEventArgs()
                {
                    GoToPrevious = true,
                    IdleModeRequested = requireIdleMode
                });
            }
        }
        #endregion

        #region "State flow" methods
        /// <summary>
        /// "Enter" method: launch the current state
        /// </summary>
        public void Enter(ComposerStateArguments args)
        {
            // Arguments are set before Initialize and EnterOverride so both can read them.
            Arguments = args;

            m_bIsActivated = true;
            m_bIsIdle = false;

            // Initialize runs once per instance, on the first Enter only; later Enter calls after
            // Exit skip it.
            if (m_bInitialized == false)
            {
                Initialize();
                m_bInitialized = true;
            }

            EnterOverride();
        }

        /// <summary>
        /// "Exit" methode: stops the current state
        /// </summary>
        public bool Exit()
        {
            // IsExiting stays true for the whole of ExitOverride, and Arguments are cleared while
            // it is still true.
            IsExiting = true;

            bool bExitStatus = ExitOverride();

            // Arguments are cleared even when ExitOverride refuses to exit, so a state that stays
            // active afterwards has null Arguments.
            Arguments = null;

            IsExiting = false;

            // Only a successful exit deactivates the state; on refusal it keeps IsActivated and
            // IsIdle unchanged.
            if (bExitStatus)
            {
                m_bIsActivated = false;
                m_bIsIdle = false;
            }

            return bExitStatus;
        }

        /// <summary>
        /// "Idle" methode: intermediate method for the states that have to keep
        /// running asynchronous operations even when no other state is selected.
        /// </summary>
        public void Idle()
        {
            // IsIdle is set after IdleOverride returns, so the override still sees the state as
            // not idle; Enter and a successful Exit reset it.
            IdleOverride();
            m_bIsIdle = true;
        }

        public virtual void InitializeMenusAndShortcuts() { }

        public virtual void Resume() { }

        protected virtual void HandleExitRequested() { }

        #endregion

        #endregion


    }
}

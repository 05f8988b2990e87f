using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Composer.Common.States.Arguments;

namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// Abstract class to handle states and transitions to other states.
    /// </summary>
    public abstract class AbstractStateMachine : IFWViewModel, IIFWServicesClient
    {
        #region Abstract methods

        /// <summary>
        /// When steteMachine is initialized this method permits to register all necessary states by constructing state.
        /// Note : the last state in the list will be started.
        /// </summary>
        protected abstract void RegisterStates();

        #endregion

        #region Properties & events

        #region ServicesLocator
        /// <summary>
        /// Sure access to ServicesLocator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion  

        #region CurrentState

        /// <summary>
        /// Used to keep track of the current state the state machine is currently at.
        /// </summary>
        protected ComposerState m_refCurrentState;
        /// <summary>
        /// Sure access to CurrentState.
        /// </summary>
        public ComposerState CurrentState
        {
            get { return m_refCurrentState; }
            protected set
            {
                // The old value is captured before assignment so the validator, the hook and the
                // event all see the state being left.
                ComposerState refOldValue = m_refCurrentState;

                // Assigning the same instance again is ignored, so no hook, notification or event
                // fires twice.
                if (ValidateCurrentStateChange(refOldValue, value))
                {
                    m_refCurrentState = value;

                    // The subclass hook runs before PropertyChanged and CurrentStateChanged, so
                    // listeners observe any work it does.
                    HandleCurrentStateChanged(refOldValue, m_refCurrentState);
                    NotifyPropertyChanged("CurrentState");

                    RaiseCurrentStateChanged(refOldValue, m_refCurrentState);
                }
            }
        }

        /// <summary>
        /// Occurs when to CurrentState property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComposerState> CurrentStateChanged;
        protected void RaiseCurrentStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, new IFWPropertyChangedEventArgs<ComposerState>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Provide a mechanism to check if CurrentState change is possible.
        /// </summary>
        /// <param name="refOldValue">Current property value (not yet changed).</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>true if CurrentState assigning is valid, otherwise false.</returns>
        protected virtual bool ValidateCurrentStateChange(ComposerState refOldValue, ComposerState refRequestedValue)
        {
            // Reference comparison only; any distinct instance, including null, is accepted.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Provide a mechanism to take actions after CurrentState changed.
        /// </summary>
        /// <param name="refOldValue">Previous property value.</param>
        /// <param name="refNewValue">Current property value.</param>
        protected virtual void HandleCurrentStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
        }

        #endregion

        #region Context

        /// <summary>
        /// The common interface to links all composer states.
        /// </summary>
        protected ComposerStatesContext m_refContext;
        /// <summary>
        /// Sure access to Context.
        /// </summary>
        public ComposerStatesContext Context
        {
            get { return m_refContext; }
            private set
            {
                ComposerStatesContext refOldValue = m_refContext;

                if (ValidateContextChange(refOldValue, value))
                {
                    m_refContext = value;

                    HandleContextChanged(refOldValue, m_refContext);
                    NotifyPropertyChanged("Context");

                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }

        /// <summary>
        /// Occurs when to Context property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComposerStatesContext> ContextChanged;
        protected void RaiseContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
            if (ContextChanged != null)
            {
                ContextChanged(this, new IFWPropertyChangedEventArgs<ComposerStatesContext>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Provide a mechanism to check if Context change is possible.
        /// </summary>
        /// <param name="refOldValue">Current property value (not yet changed).</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>true if Context assigning is valid, otherwise false.</returns>
        protected virtual bool ValidateContextChange(ComposerStatesContext refOldValue, ComposerStatesContext refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Provide a mechanism to take actions after Context changed.
        /// </summary>
        /// <param name="refOldValue">Previous property value.</param>
        /// <param name="refNewValue">Current property value.</param>
        protected virtual void HandleContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
            // Unsubscribing from the old context keeps a replaced context from still driving
            // transitions on this machine.
            if (refOldValue != null)
            {
                refOldValue.SwitchStateRequested -= OnSwitchStateRequested;
            }

            if (refNewValue != null)
            {
                refNewValue.SwitchStateRequested += OnSwitchStateRequested;
            }
        }
        #endregion

        #endregion

        #region fields

        /// <summary>
        /// Holds one instance per concrete state type; RegisterState rejects duplicates, so lookups
        /// by type find at most one.
        /// </summary>
        protected List<ComposerState> _states = new List<ComposerState>();
        /// <summary>
        /// History of states left behind; may contain null when the first transition starts from no
        /// current state.
        /// </summary>
        protected Stack<ComposerState> _previousStates = new Stack<ComposerState>();
        /// <summary>
        /// Set only for a go-to-previous request so the state being left is not pushed back onto
        /// the history it was just popped from.
        /// </summary>
        protected bool _dontStackPreviousState;

        /// <summary>
        /// Incremented on every transition attempt so a nested switch requested during Exit can be
        /// detected.
        /// </summary>
        protected long _stateTransitionId;

        #endregion

        #region Constructor

        protected AbstractStateMachine()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Called at the beginning to StateMachine execution.
        /// </summary>
        /// <param name="services">The services locator.</param>
        /// <param name="context">The common interface to links all composer states.</param>
        public virtual void Initialize(IIFWServicesLocator services, ComposerStatesContext context)
        {
            ServicesLocator = services;
            // Context must be set before RegisterStates, since each registered state copies the
            // context and locator at registration.
            Context = context;

            RegisterStates();
        }

        /// <summary>
        /// Go to a new state.
        /// </summary>
        /// <param name="stateType">The next state type.</param>
        /// <param name="idleMode">switch to idle mode after exit the current state.</param>
        /// <param name="args">Switch state arguments.</param>
        /// <param name="exitAllIdleStates">Exit all idle states</param>
        public void GoToState(Type stateType, bool idleMode = false, ComposerStateArguments args = null, bool exitAllIdleStates = false)
        {
            // Matches the exact runtime type; a subclass of stateType does not match.
            ComposerState refState = _states.FirstOrDefault(composerState => composerState.GetType() == stateType);

            if (refState == null)
            {
                // Thrown when the type was never registered through RegisterState.
                throw new InvalidOperationException("Can't find state '" + stateType + "'.");
            }

            GoToState(refState, idleMode, args, exitAllIdleStates);
        }

        /// <summary>
        /// To resume the current stat if it is idle.
        /// </summary>
        public void Resume()
        {
            if (CurrentState != null)
            {
                CurrentState.Resume();
            }
        }

        /// <summary>
        /// Wires the state into the machine; must run after Initialize has set ServicesLocator and
        /// Context, or the state gets nulls.
        /// </summary>
        protected virtual void RegisterState(ComposerState state)
        {
            if (_states.Exists(composerState => composerState.GetType() == state.GetType()))
            {
                // Two states of the same type would make GoToState by type ambiguous.
                throw new InvalidOperationException("Can't register to state with the same type.");
            }

            state.ServicesLocator = ServicesLocator;
            state.Context = Context;

            state.InitializeMenusAndShortcuts();

            // Lets a state request switches itself; the machine handles them in
            // OnSwitchStateRequested.
            state.SwitchStateRequested += OnSwitchStateRequested;

            _states.Add(state);
        }

        protected virtual void GoToPreviousState(bool idleMode, ComposerStateArguments args = null, bool exitAllIdleStates = false)
        {
            if (_previousStates.Count > 0)
            {
                // Popped first and pushed back if the transition fails, so a refused exit leaves
                // the history unchanged.
                ComposerState prevState = _previousStates.Pop();

                // A null entry is consumed without any transition taking place.
                if (prevState != null)
                {
                    bool goToStateSucceed = GoToState(prevState, idleMode, args, exitAllIdleStates);

                    if (!goToStateSucceed)
                    {
                        _previousStates.Push(prevState);
                    }
                }
            }
        }

        /// <summary>
        /// When a specified transition occurs. 
        /// Now, the CurrentState is exited and the state specified as a parameter is entered.
        /// </summary>
        /// <param name="state">State to be entered.</param>
        /// <param name="idleMode">switch to idle mode after exit the current state.</param>
        /// <param name="args">Arguments to be passed when entering the state.</param>
        /// <param name="exitAllIdleStates">Exit all idle states.</param>
        protected virtual bool GoToState(ComposerState state, bool idleMode, ComposerStateArguments args = null, bool exitAllIdleStates = false)
        {
            // Any transition started from inside the Exit call below bumps this counter again,
            // which is how re-entrancy is spotted.
            _stateTransitionId++;

            if (exitAllIdleStates)
            {
                List<ComposerState> idleStates = _states.Where(composerState => composerState.IsIdle).ToList();

                bool exit = true;
                // Every idle state is asked to exit even after one refuses, so each failure is
                // logged before the transition is abandoned.
                foreach (ComposerState idleState in idleStates)
                {
                    bool currentExit = idleState.Exit();

                    if (!currentExit)
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Exit all idle states : fail to exit state '" + idleState.GetType() + "'.", IFWLogPriority.High);
                    }

                    // Once any exit fails, exit stays false for the rest of the loop.
                    exit = exit ? currentExit : false;
                }

                if (!exit)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Fail to exit all idle states.'", IFWLogPriority.High);
                    // The current state is left untouched when any idle state refuses to exit.
                    return false;
                }
            }

            ComposerState currentState = CurrentState;
            {
                bool exit = true;
                // A state already exiting is neither idled nor exited again, and still counts as
                // exited.
                if (currentState != null && !currentState.IsExiting)
                {
                    if (idleMode)
                    {
                        // Idling never fails, so the transition always continues in idle mode and
                        // the old state stays available for Resume.
                        currentState.Idle();
                    }
                    else
                    {
                        long stateTransitionIdSavedBeforeExit = _stateTransitionId;
                        exit = currentState.Exit();

                        // A nested transition already changed the current state; continuing would
                        // overwrite its result, so this one is dropped.
                        if (stateTransitionIdSavedBeforeExit != _stateTransitionId)
                        {
                            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Exiting state '" + currentState.GetType() + "' triggers other switch request. We stop the current transition.", IFWLogPriority.High);
                            return false;
                        }
                    }
                }

                if (exit)
                {
                    if (!_dontStackPreviousState)
                    {
                        // The old state is pushed even when it was only idled, so it can be
                        // returned to later.
                        _previousStates.Push(currentState);
                    }

                    // The flag is cleared here, so it affects only the single transition it was
                    // set for.
                    _dontStackPreviousState = false;

                    // Enter runs before CurrentState changes and ExecuteState after, so change
                    // listeners see a state that has already received its arguments.
                    state.Enter(args);
                    CurrentState = state;
                    state.ExecuteState();
                }
                else
                {
                    // A state that refused Exit stays current and nothing is pushed onto the
                    // history.
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Fail to exit state '" + currentState.GetType() + "'.", IFWLogPriority.High);
                    return false;
                }
                return true;
            }
        }

        protected virtual void OnSwitchStateRequested(ComposerState sender, SwitchStateRequestedEventArgs args)
        {
            if (args.GoToPrevious)
            {
                // Cleared again only in GoToState once the exit succeeds; if history is empty or
                // the exit fails it stays set and suppresses the next push.
                _dontStackPreviousState = true;
                GoToPreviousState(args.IdleModeRequested, args.Arguments, args.ExitAllIdleStates);
            }
            else
            {
                GoToState(args.NextState, args.IdleModeRequested, args.Arguments, args.ExitAllIdleStates);
            }
        }

        /// <summary>
        /// Clear all.
        /// </summary>
        public override void Dispose()
        {
            // After this the history is null, so a further transition would throw.
            _previousStates.Clear();
            _previousStates = null;

            if (_states != null)
            {
                foreach (ComposerState state in _states)
                {
                    state.Dispose();
                }

                _states.Clear();
            }
            // Raises the usual change notifications with a null new value.
            CurrentState = null;

            // Routes through HandleContextChanged, which unsubscribes from the old context.
            Context = null;

            base.Dispose();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DefaultAnimationEditorExtensionVM : IFWViewModel, IActionEditorExtension
    {
        #region The editor service locator

        private IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// The editor service locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            private set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                }
            }
        }

        #endregion

        #region ViewType

        protected NamedValueViewTypes m_refViewType;

        /// <summary>
        /// The type of view that every sub editor should display
        /// </summary>
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            set
            {
                var refOldValue = m_refViewType;
                if (m_refViewType != value)
                {
                    m_refViewType = value;
                    HandleViewTypeChanged(refOldValue, m_refViewType);
                    NotifyPropertyChanged("ViewType");
                    RaiseViewTypeChanged(refOldValue, m_refViewType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;

        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            var evtHandler = ViewTypeChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
        }

        #endregion

        #region DesignComposite

        protected AbstractDesignCompositeVM m_refDesignComposite;

        /// <summary>
        /// The design composite holding the edited action
        /// </summary>
        public AbstractDesignCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                var refOldValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    HandleDesignCompositeChanged(refOldValue, value);
                    NotifyPropertyChanged("DesignComposite");
                }
            }
        }

        #endregion

        #region DesignAction

        protected DesignActionVM m_refDesignAction;

        /// <summary>
        /// The design action currently edited by this editor
        /// </summary>
        public DesignActionVM DesignAction
        {
            get { return m_refDesignAction; }
            set
            {
                var refOldValue = m_refDesignAction;
                if (m_refDesignAction != value)
                {
                    m_refDesignAction = value;
                    HandleDesignActionChanged(refOldValue, m_refDesignAction);
                    NotifyPropertyChanged("DesignAction");
                    RaiseDesignActionChanged(refOldValue, m_refDesignAction);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the DesignAction propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionVM> DesignActionChanged;

        /// <summary>
        /// Raise the DesignActionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            var evtHandler = DesignActionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Initializes this editor with its services, design composite and edited action
        /// </summary>
        public virtual void Initialize(IIFWServicesLocator refServicesLocator, AbstractDesignCompositeVM refDesignComposite, DesignActionVM refAction)
        {
            ServicesLocator = refServicesLocator;
            DesignComposite = refDesignComposite;
            DesignAction = refAction;
        }

        #endregion

        #region DelayEdition

        protected NamedValueViewForEditionVM m_refDelayEdition;

        /// <summary>
        /// The value editor of delay action argument
        /// </summary>
        public NamedValueViewForEditionVM DelayEdition
        {
            get { return m_refDelayEdition; }
            set
            {
                var refOldValue = m_refDelayEdition;
                // The base check only rejects assigning the same editor again. Overrides can veto
                // the swap, and when they do no handler runs.
                if (ValidateDelayEditionChange(refOldValue, value))
                {
                    m_refDelayEdition = value;
                    NotifyPropertyChanged("DelayEdition");
                    RaiseDelayEditionChanged(refOldValue, m_refDelayEdition);
                    // Registration with the handler happens after subscribers are notified.
                    // Handlers of DelayEditionChanged therefore see the new editor before it has
                    // the shared binding client and view type.
                    HandleDelayEditionChanged(refOldValue, m_refDelayEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the DelayEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> DelayEditionChanged;

        /// <summary>
        /// Raise the DelayEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseDelayEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = DelayEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateDelayEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region IsAnimatedAction

        protected bool m_refIsAnimatedAction;

        /// <summary>
        /// If this action is considered as an animated action ?
        /// </summary>
        public bool IsAnimatedAction
        {
            get { return m_refIsAnimatedAction; }
            set
            {
                var refOldValue = m_refIsAnimatedAction;
                if (ValidateIsAnimatedActionChange(refOldValue, value))
                {
                    m_refIsAnimatedAction = value;
                    HandleIsAnimatedActionChanged(refOldValue, m_refIsAnimatedAction);
                    NotifyPropertyChanged("IsAnimatedAction");
                    RaiseIsAnimatedActionChanged(refOldValue, m_refIsAnimatedAction);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the IsAnimatedAction property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsAnimatedActionChanged;

        /// <summary>
        /// Raise the IsAnimatedActionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseIsAnimatedActionChanged(bool refOldValue, bool refNewValue)
        {
            var evtHandler = IsAnimatedActionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of IsAnimatedAction property is possible
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The new value</param>
        /// <returns>Returns <see langword="true"/> if the new value is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateIsAnimatedActionChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region HasAnimation

        protected bool m_refHasAnimation;

        /// <summary>
        /// Is this edited action configured with animation syle (display toggle and timeline buttons)
        /// This conception has been added since Composer 5.3
        /// </summary>
        public bool HasAnimation
        {
            get { return m_refHasAnimation; }
            set
            {
                var refOldValue = m_refHasAnimation;
                if (ValidateHasAnimationChange(refOldValue, value))
                {
                    // The field is set before the handler runs, so HandleHasAnimationChanged
                    // already reads the new value.
                    m_refHasAnimation = value;
                    HandleHasAnimationChanged(refOldValue, m_refHasAnimation);
                    NotifyPropertyChanged("HasAnimation");
                    RaiseHasAnimationChanged(refOldValue, m_refHasAnimation);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the HasAnimation property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasAnimationChanged;

        /// <summary>
        /// Raise the HasAnimationChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseHasAnimationChanged(bool refOldValue, bool refNewValue)
        {
            var evtHandler = HasAnimationChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of HasAnimation property is possible
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The new value</param>
        /// <returns>Returns <see langword="true"/> if the new value is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateHasAnimationChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region IsRepeatCapableAction

        protected bool m_refIsRepeatCapableAction;

        /// <summary>
        /// If this action is considered as repeat capable action ? 
        /// </summary>
        public bool IsRepeatCapableAction
        {
            get { return m_refIsRepeatCapableAction; }
            set
            {
                var refOldValue = m_refIsRepeatCapableAction;
                if (ValidateIsRepeatCapableActionChange(refOldValue, value))
                {
                    m_refIsRepeatCapableAction = value;
                    HandleIsRepeatCapableActionChanged(refOldValue, m_refIsRepeatCapableAction);
                    NotifyPropertyChanged("IsRepeatCapableAction");
                    RaiseIsRepeatCapableActionChanged(refOldValue, m_refIsRepeatCapableAction);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the IsRepeatCapableAction property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsRepeatCapableActionChanged;

        /// <summary>
        /// Raise the IsRepeatCapableActionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseIsRepeatCapableActionChanged(bool refOldValue, bool refNewValue)
        {
            var evtHandler = IsRepeatCapableActionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of IsRepeatCapableAction property is possible
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The new value</param>
        /// <returns>Returns <see langword="true"/> if the new value is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateIsRepeatCapableActionChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region DurationEdition

        protected NamedValueViewForEditionVM m_refDurationEdition;

        /// <summary>
        /// The value editor of duration action argument
        /// </summary>
        public NamedValueViewForEditionVM DurationEdition
        {
            get { return m_refDurationEdition; }
            set
            {
                var refOldValue = m_refDurationEdition;
                if (ValidateDurationEditionChange(refOldValue, value))
                {
                    m_refDurationEdition = value;
                    NotifyPropertyChanged("DurationEdition");
                    RaiseDurationEditionChanged(refOldValue, m_refDurationEdition);
                    HandleDurationEditionChanged(refOldValue, m_refDurationEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the DurationEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> DurationEditionChanged;

        /// <summary>
        /// Raise the DurationEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseDurationEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = DurationEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateDurationEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region TweeningTypeEdition

        protected NamedValueViewForEditionVM m_refTweeningTypeEdition;

        /// <summary>
        /// The value editor of tweeningType action argument
        /// </summary>
        public NamedValueViewForEditionVM TweeningTypeEdition
        {
            get { return m_refTweeningTypeEdition; }
            set
            {
                var refOldValue = m_refTweeningTypeEdition;
                if (ValidateTweeningTypeEditionChange(refOldValue, value))
                {
                    m_refTweeningTypeEdition = value;
                    NotifyPropertyChanged("TweeningTypeEdition");
                    RaiseTweeningTypeEditionChanged(refOldValue, m_refTweeningTypeEdition);
                    HandleTweeningTypeEditionChanged(refOldValue, m_refTweeningTypeEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the TweeningTypeEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> TweeningTypeEditionChanged;

        /// <summary>
        /// Raise the TweeningTypeEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseTweeningTypeEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = TweeningTypeEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateTweeningTypeEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region RunningCountEdition

        protected NamedValueViewForEditionVM m_refRunningCountEdition;

        /// <summary>
        /// The value editor of runningCount action argument
        /// </summary>
        public NamedValueViewForEditionVM RunningCountEdition
        {
            get { return m_refRunningCountEdition; }
            set
            {
                var refOldValue = m_refRunningCountEdition;
                if (ValidateRunningCountEditionChange(refOldValue, value))
                {
                    m_refRunningCountEdition = value;
                    NotifyPropertyChanged("RunningCountEdition");
                    RaiseRunningCountEditionChanged(refOldValue, m_refRunningCountEdition);
                    HandleRunningCountEditionChanged(refOldValue, m_refRunningCountEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the RunningCountEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> RunningCountEditionChanged;

        /// <summary>
        /// Raise the RunningCountEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseRunningCountEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = RunningCountEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateRunningCountEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region HasRepeat

        protected bool m_refHasRepeat;

        /// <summary>
        /// Does this animated action has repeat behavior ?
        /// </summary>
        public bool HasRepeat
        {
            get { return m_refHasRepeat; }
            set
            {
                var refOldValue = m_refHasRepeat;
                if (ValidateHasRepeatChange(refOldValue, value))
                {
                    m_refHasRepeat = value;
                    HandleHasRepeatChanged(refOldValue, m_refHasRepeat);
                    NotifyPropertyChanged("HasRepeat");
                    RaiseHasRepeatChanged(refOldValue, m_refHasRepeat);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the HasRepeat property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasRepeatChanged;

        /// <summary>
        /// Raise the HasRepeatChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseHasRepeatChanged(bool refOldValue, bool refNewValue)
        {
            var evtHandler = HasRepeatChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of HasRepeat property is possible
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The new value</param>
        /// <returns>Returns <see langword="true"/> if the new value is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateHasRepeatChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region HasRepeatOrReset

        protected bool m_refHasRepeatOrReset;

        /// <summary>
        /// Shoud we consider this animated action has 'ResetAtEnd' activated or 'isRepeat'
        /// </summary>
        public bool HasRepeatOrReset
        {
            get { return m_refHasRepeatOrReset; }
            set
            {
                var refOldValue = m_refHasRepeatOrReset;
                if (ValidateHasRepeatOrResetChange(refOldValue, value))
                {
                    m_refHasRepeatOrReset = value;
                    HandleHasRepeatOrResetChanged(refOldValue, m_refHasRepeatOrReset);
                    NotifyPropertyChanged("HasRepeatOrReset");
                    RaiseHasRepeatOrResetChanged(refOldValue, m_refHasRepeatOrReset);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the HasRepeatOrReset property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasRepeatOrResetChanged;

        /// <summary>
        /// Raise the HasRepeatOrResetChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseHasRepeatOrResetChanged(bool refOldValue, bool refNewValue)
        {
            var evtHandler = HasRepeatOrResetChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of HasRepeatOrReset property is possible
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The new value</param>
        /// <returns>Returns <see langword="true"/> if the new value is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateHasRepeatOrResetChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region RepeatBehaviorEdition

        protected NamedValueViewForEditionVM m_refRepeatBehaviorEdition;

        /// <summary>
        /// The value editor of repeatBehavior action argument
        /// </summary>
        public NamedValueViewForEditionVM RepeatBehaviorEdition
        {
            get { return m_refRepeatBehaviorEdition; }
            set
            {
                var refOldValue = m_refRepeatBehaviorEdition;
                if (ValidateRepeatBehaviorEditionChange(refOldValue, value))
                {
                    m_refRepeatBehaviorEdition = value;
                    NotifyPropertyChanged("RepeatBehaviorEdition");
                    RaiseRepeatBehaviorEditionChanged(refOldValue, m_refRepeatBehaviorEdition);
                    HandleRepeatBehaviorEditionChanged(refOldValue, m_refRepeatBehaviorEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the RepeatBehaviorEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> RepeatBehaviorEditionChanged;

        /// <summary>
        /// Raise the RepeatBehaviorEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseRepeatBehaviorEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = RepeatBehaviorEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateRepeatBehaviorEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region DelayBeforeRepeatEdition

        protected NamedValueViewForEditionVM m_refDelayBeforeRepeatEdition;

        /// <summary>
        /// The value editor of delayBeforeRepeat action argument
        /// </summary>
        public NamedValueViewForEditionVM DelayBeforeRepeatEdition
        {
            get { return m_refDelayBeforeRepeatEdition; }
            set
            {
                var refOldValue = m_refDelayBeforeRepeatEdition;
                if (ValidateDelayBeforeRepeatEditionChange(refOldValue, value))
                {
                    m_refDelayBeforeRepeatEdition = value;
                    NotifyPropertyChanged("DelayBeforeRepeatEdition");
                    RaiseDelayBeforeRepeatEditionChanged(refOldValue, m_refDelayBeforeRepeatEdition);
                    HandleDelayBeforeRepeatEditionChanged(refOldValue, m_refDelayBeforeRepeatEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the DelayBeforeRepeatEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> DelayBeforeRepeatEditionChanged;

        /// <summary>
        /// Raise the DelayBeforeRepeatEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseDelayBeforeRepeatEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = DelayBeforeRepeatEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateDelayBeforeRepeatEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region ResetAtEndEdition

        protected NamedValueViewForEditionVM m_refResetAtEndEdition;

        /// <summary>
        /// The value editor of resetAtEnd action argument
        /// </summary>
        public NamedValueViewForEditionVM ResetAtEndEdition
        {
            get { return m_refResetAtEndEdition; }
            set
            {
                var refOldValue = m_refResetAtEndEdition;
                if (ValidateResetAtEndEditionChange(refOldValue, value))
                {
                    m_refResetAtEndEdition = value;
                    NotifyPropertyChanged("ResetAtEndEdition");
                    RaiseResetAtEndEditionChanged(refOldValue, m_refResetAtEndEdition);
                    HandleResetAtEndEditionChanged(refOldValue, m_refResetAtEndEdition);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the ResetAtEndEdition propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> ResetAtEndEditionChanged;

        /// <summary>
        /// Raise the ResetAtEndEditionChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseResetAtEndEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            var evtHandler = ResetAtEndEditionChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates that the renewal of a value editor is possible
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refRequestedValue">The new value of editor</param>
        /// <returns>Returns <see langword="true"/> if the new value of editor is different than the previous, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateResetAtEndEditionChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region OtherArgumentEditions

        protected IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>
            m_refOtherArgumentEditions;

        /// <summary>
        /// Other value editors
        /// </summary>
        public IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> OtherArgumentEditions
        {
            get { return m_refOtherArgumentEditions; }
            set
            {
                var refOldValue = m_refOtherArgumentEditions;
                if (m_refOtherArgumentEditions != value)
                {
                    m_refOtherArgumentEditions = value;
                    NotifyPropertyChanged("OtherArgumentEditions");
                    RaiseOtherArgumentEditionsChanged(refOldValue, m_refOtherArgumentEditions);
                    HandleOtherArgumentEditionsChanged(refOldValue, m_refOtherArgumentEditions);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the OtherArgumentEditions propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>> OtherArgumentEditionsChanged;

        /// <summary>
        /// Raise the OtherArgumentEditionsChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void RaiseOtherArgumentEditionsChanged(IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> refOldValue, IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> refNewValue)
        {
            var evtHandler = OtherArgumentEditionsChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Callback mathod to call when a sub editor is added
        /// </summary>
        /// <param name="sender">The object that have raised the event</param>
        /// <param name="e">The event args</param>
        protected void OnOtherArgumentEditionsItemAdded(object sender, Events.IFWGenericEventArgs<object> e)
        {
            RegisterNamedValueViewForEdition(e.Param as NamedValueViewForEditionVM);
        }

        /// <summary>
        /// Callback mathod to call when a sub editor is removed
        /// </summary>
        /// <param name="sender">The object that have raised the event</param>
        /// <param name="e">The event args</param>
        protected void OnOtherArgumentEditionsItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            UnregisterNamedValueViewForEdition(e.Param as NamedValueViewForEditionVM);
        }

        #endregion

        #region BindingServiceClient

        protected BindingServiceClientVM m_refBindingServiceClient;

        /// <summary>
        /// The client binding service. 
        /// This will be set on each sub editor.
        /// </summary>
        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            set
            {
                var refOldValue = m_refBindingServiceClient;
                if (m_refBindingServiceClient != value)
                {
                    m_refBindingServiceClient = value;
                    HandleBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                    NotifyPropertyChanged("BindingServiceClient");
                    RaiseBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the BindingServiceClient propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;

        /// <summary>
        /// Raise the BindingServiceClientChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            var evtHandler = BindingServiceClientChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
        }

        #endregion

        #region ShowTimeline

        protected IFWDelegateCommand m_refShowTimeline;

        /// <summary>
        /// The command to call to change the display mode to Timeline.
        /// </summary>
        public IFWDelegateCommand ShowTimeline
        {
            get { return m_refShowTimeline; }
            set
            {
                var refOldValue = m_refShowTimeline;
                if (m_refShowTimeline != value)
                {
                    m_refShowTimeline = value;
                    NotifyPropertyChanged("ShowTimeline");
                    RaiseShowTimelineChanged(refOldValue, m_refShowTimeline);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the ShowTimeline propertry have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowTimelineChanged;

        /// <summary>
        /// Raise the ShowTimelineChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseShowTimelineChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var evtHandler = ShowTimelineChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion

        #region HideTimeline

        protected IFWDelegateCommand m_refHideTimeline;

        /// <summary>
        /// The command to call to change the display mode from Timeline to Editor.
        /// </summary>
        public IFWDelegateCommand HideTimeline
        {
            get { return m_refHideTimeline; }
            set
            {
                var refOldValue = m_refHideTimeline;
                if (m_refHideTimeline != value)
                {
                    m_refHideTimeline = value;
                    NotifyPropertyChanged("HideTimeline");
                    RaiseHideTimelineChanged(refOldValue, m_refHideTimeline);
                }
            }
        }

        /// <summary>
        /// An event raised when value of the HideTimeline property have changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> HideTimelineChanged;

        /// <summary>
        /// Raise the HideTimelineChanged event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseHideTimelineChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var evtHandler = HideTimelineChanged;
            if (evtHandler != null)
                evtHandler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion

        /// <summary>
        /// The list of sub editors to manage
        /// </summary>
        protected List<NamedValueViewForEditionVM> m_lstNamedValueViews = new List<NamedValueViewForEditionVM>();

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="refServicesLocator">Services to use</param>
        public DefaultAnimationEditorExtensionVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // Both commands come from the trigger action window service. The locator has to
            // resolve ITriggerActionWindowService when the object is constructed.
            ShowTimeline = ServicesLocator.Resolve<ITriggerActionWindowService>().ShowTimeline;
            HideTimeline = ServicesLocator.Resolve<ITriggerActionWindowService>().HideTimeline;
        }

        #region OnDurationValueChanged

        /// <summary>
        /// Set only while HandleHasAnimationChanged writes the duration.
        /// </summary>
        protected bool m_bIgnoreDurationValueChanges;

        /// <summary>
        /// Keeps HasAnimation in step when the duration is edited from outside the toggle. Writes
        /// made by HandleHasAnimationChanged are skipped through the flag.
        /// </summary>
        protected void OnDurationValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (!m_bIgnoreDurationValueChanges)
            {
                UpdateHasAnimation();
            }
        }

        #endregion

        #region OnRunningCountValueChanged

        /// <summary>
        /// This flag is never set within this class.
        /// </summary>
        protected bool m_bIgnoreRunningCountValueChanges;

        protected void OnRunningCountValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (!m_bIgnoreRunningCountValueChanges)
            {
                // UpdateResetAtEndCaption is called here and again through HandleHasRepeatChanged,
                // so the caption stays current even when HasRepeat does not change.
                UpdateResetAtEndCaption();
                UpdateHasRepeat();
                // Must run after UpdateHasRepeat, because it reads HasRepeat first.
                UpdateHasRepeatOrReset();
            }
        }

        #endregion

        #region OnResetAtEndValueChanged

        protected bool m_bIgnoreResetAtEndValueChanges;

        protected void OnResetAtEndValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (!m_bIgnoreResetAtEndValueChanges)
            {
                UpdateHasRepeatOrReset();
            }
        }

        #endregion

        #region Handle events

        /// <summary>
        /// Callback method to call when the ViewType have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            foreach (var refItem in m_lstNamedValueViews)
            {
                // Keeps every registered sub-editor on the same view type as this editor.
                refItem.ViewType = refNewValue;
            }
        }

        /// <summary>
        /// Callback method to call when the DesignComposite have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected void HandleDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // The key passed to RemoveReference must match the one used in AddReference. Each
            // editor slot uses its own key.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DAEdEx_DC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DAEdEx_DC");
            }
        }

        /// <summary>
        /// Callback method to call when the DesignAction have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Every old sub-editor is cleared through its property setter, so each one is
            // unregistered, unsubscribed and dereferenced by its own handler before the old action
            // is released.
            if (refOldValue != null)
            {
                DelayEdition = null;
                DurationEdition = null;
                TweeningTypeEdition = null;
                RunningCountEdition = null;
                RepeatBehaviorEdition = null;
                DelayBeforeRepeatEdition = null;
                ResetAtEndEdition = null;

                if (OtherArgumentEditions != null)
                {
                    // The synchronized collection is disposed before the property is cleared. That
                    // setter then unhooks the item events and unregisters the remaining editors.
                    OtherArgumentEditions.Dispose();
                    OtherArgumentEditions = null;
                }

                // The old action is released only after its editors and argument collection have
                // been torn down.
                refOldValue.RemoveReference("DAEdEx_DA");
            }

            if (refNewValue != null)
            {
                // Each role uses the first argument that carries it. When no argument has the
                // role, CreateEditor returns null and that editor stays null.
                refNewValue.AddReference("DAEdEx_DA");
                DelayEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDelay).FirstOrDefault());
                DurationEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDuration).FirstOrDefault());
                TweeningTypeEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eTweening).FirstOrDefault());
                RunningCountEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRunningCount).FirstOrDefault());
                RepeatBehaviorEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRepeatBehavior).FirstOrDefault());
                DelayBeforeRepeatEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDelayBeforeRepeat).FirstOrDefault());
                ResetAtEndEdition = CreateEditor(refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eResetAtEnd).FirstOrDefault());
                // This collection holds only eAnimationArgument arguments, as filtered by
                // EvaluateOtherEditorCreation. Editors are created with CreateEditor and disposed
                // with FinalizeEditor.
                OtherArgumentEditions = new IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>(refNewValue, "Arguments", EvaluateOtherEditorCreation, CreateEditor, FinalizeEditor);
            }

            // These run for both a new and a null action, so the derived flags read false once the
            // action is cleared. UpdateHasRepeat must come before UpdateHasRepeatOrReset.
            UpdateIsAnimatedAction();
            // Only synchronises HasAnimation. The ignore flag stops the change from writing a
            // duration or recording an undo step.
            UpdateHasAnimation();
            UpdateIsRepeatCapableAction();
            UpdateHasRepeat();
            UpdateHasRepeatOrReset();
        }

        /// <summary>
        /// Callback method to call when the DelayEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleDelayEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                refOldValue.RemoveReference("DAEdEx_DelEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_DelEd");

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the IsAnimatedAction have changed
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleIsAnimatedActionChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Runs only when the user toggles HasAnimation. UpdateHasAnimation sets
        /// m_bIgnoreHasAnimationValueChanges while it syncs HasAnimation from the duration, so a
        /// sync never writes the duration back. Turning animation off stores the current explicit
        /// duration and writes 0.0. Turning it on restores the stored duration, or 1.0 when none
        /// was stored. Both writes go into a single undo step.
        /// </summary>
        protected virtual void HandleHasAnimationChanged(bool refOldValue, bool refNewValue)
        {
            if (!m_bIgnoreHasAnimationValueChanges)
            {
                // Writing the duration raises OnDurationValueChanged. Without this flag that
                // handler would call UpdateHasAnimation while HasAnimation is still being changed.
                m_bIgnoreDurationValueChanges = true;

                // Starts one undo recording so the duration write can be undone as a single
                // "Switch 'With animation' property" step. The stop call below has to run before
                // the flag is cleared, even when DurationEdition is null.
                UndoHelper.TryStartActionRecording(ServicesLocator, "Switch 'With animation' property", null, false);

                if (refNewValue)
                {
                    if (DurationEdition != null)
                    {
                        // Restores the duration that was saved when animation was last turned off.
                        // For example, 2.5 becomes 0.0 when turned off and 2.5 again when turned
                        // on.
                        if (m_refOldDurationValue != null)
                        {
                            DurationEdition.Editor.DesignNamedValue.SetValue(new DesignExplicityValueVM(m_refOldDurationValue));
                        }
                        else
                        {
                            // No duration has been saved yet, for example when the action loaded
                            // with a duration of 0. A duration of 1.0 is used so HasAnimation
                            // reads true again.
                            DurationEdition.Editor.DesignNamedValue.SetValue(new DesignExplicityValueVM(1.0));
                        }
                    }
                }
                else
                {
                    if (DurationEdition != null)
                    {
                        // Only an explicit value is saved. Any other kind of value leaves the
                        // previously saved duration in place, and that value is what turning
                        // animation on restores.
                        if (DurationEdition.Editor != null
                            && DurationEdition.Editor.DesignNamedValue != null
                            && DurationEdition.Editor.DesignNamedValue.Value != null
                            && DurationEdition.Editor.DesignNamedValue.Value is DesignExplicityValueVM)
                        {
                            m_refOldDurationValue = (DurationEdition.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                        }

                        // A duration of exactly 0.0 is what UpdateHasAnimation reads as "no
                        // animation". This is the value that keeps HasAnimation false once the
                        // change has been recorded.
                        DurationEdition.Editor.DesignNamedValue.SetValue(new DesignExplicityValueVM(0.0));
                    }
                }

                UndoHelper.TryStopActionRecording(ServicesLocator, null);

                // Cleared only after the undo recording stops, so the duration writes above never
                // re-enter UpdateHasAnimation.
                m_bIgnoreDurationValueChanges = false;
            }
        }

        /// <summary>
        /// Callback method to call when the IsRepeatCapableAction have changed
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleIsRepeatCapableActionChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Callback method to call when the DurationEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleDurationEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                // Unsubscribes before the editor is released, so an old duration editor can no
                // longer update HasAnimation.
                refOldValue.Editor.DesignNamedValue.ValueChanged -= OnDurationValueChanged;
                refOldValue.RemoveReference("DAEdEx_DurEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_DurEd");
                // Subscribes after registration, so duration edits update HasAnimation.
                refNewValue.Editor.DesignNamedValue.ValueChanged += OnDurationValueChanged;

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the TweeningTypeEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleTweeningTypeEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                refOldValue.RemoveReference("DAEdEx_TTEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_TTEd");

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the RunningCountEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleRunningCountEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                // Mirrors the subscription below. Otherwise an old running-count editor would keep
                // updating the repeat flags.
                refOldValue.Editor.DesignNamedValue.ValueChanged -= OnRunningCountValueChanged;
                refOldValue.RemoveReference("DAEdEx_RCEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_RCEd");
                refNewValue.Editor.DesignNamedValue.ValueChanged += OnRunningCountValueChanged;

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the HasRepeat have changed
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleHasRepeatChanged(bool refOldValue, bool refNewValue)
        {
            UpdateResetAtEndCaption();
        }


        /// <summary>
        /// Callback method to call when the HasRepeatOrReset have changed
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleHasRepeatOrResetChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Callback method to call when the RepeatBehaviorEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleRepeatBehaviorEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                refOldValue.RemoveReference("DAEdEx_RBEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_RBEd");

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the DelayBeforeRepeatEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleDelayBeforeRepeatEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                refOldValue.RemoveReference("DAEdEx_DBREd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_DBREd");

                refNewValue.ShowCaption = false;
            }
        }

        /// <summary>
        /// Callback method to call when the ResetAtEndEdition have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleResetAtEndEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterNamedValueViewForEdition(refOldValue);
                // Mirrors the subscription below, so HasRepeatOrReset follows only the current
                // reset-at-end editor.
                refOldValue.Editor.DesignNamedValue.ValueChanged -= OnResetAtEndValueChanged;
                refOldValue.RemoveReference("DAEdEx_RsAtEnEd");
            }
            if (refNewValue != null)
            {
                RegisterNamedValueViewForEdition(refNewValue);
                refNewValue.AddReference("DAEdEx_RsAtEnEd");
                refNewValue.Editor.DesignNamedValue.ValueChanged += OnResetAtEndValueChanged;

                refNewValue.ShowCaption = false;
            }

            // Runs even when the new editor is null. That call does nothing, but a new editor gets
            // its caption from the current HasRepeat.
            UpdateResetAtEndCaption();
        }

        /// <summary>
        /// Callback method to call when the OtherArgumentEditions have changed
        /// </summary>
        /// <param name="refOldValue">The previous value editor</param>
        /// <param name="refNewValue">The new value of editor</param>
        protected virtual void HandleOtherArgumentEditionsChanged(IFWObservableCollection<NamedValueViewForEditionVM> refOldValue, IFWObservableCollection<NamedValueViewForEditionVM> refNewValue)
        {
            // Item events are unhooked before the old editors are unregistered, so removals during
            // teardown do not unregister an editor twice.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnOtherArgumentEditionsItemAdded;
                refOldValue.ItemRemoved -= OnOtherArgumentEditionsItemRemoved;

                foreach (var item in refOldValue)
                {
                    UnregisterNamedValueViewForEdition(item);
                }
            }
            if (refNewValue != null)
            {
                // Editors already in the collection are registered before the events are hooked.
                // Later additions arrive through ItemAdded.
                foreach (var item in refNewValue)
                {
                    RegisterNamedValueViewForEdition(item);
                }

                refNewValue.ItemAdded += OnOtherArgumentEditionsItemAdded;
                refNewValue.ItemRemoved += OnOtherArgumentEditionsItemRemoved;
            }
        }

        /// <summary>
        /// Callback method to call when the BindingServiceClient have changed
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue,
                                                                 BindingServiceClientVM refNewValue)
        {
            foreach (var refItem in m_lstNamedValueViews)
            {
                refItem.BindingServiceClient = refNewValue;
            }
        }
        #endregion

        /// <summary>
        /// Register a editor and set common properties
        /// </summary>
        /// <param name="refNewValueView">The new editor</param>
        protected void RegisterNamedValueViewForEdition(NamedValueViewForEditionVM refNewValueView)
        {
            // Every registered editor takes the current binding client and view type. The change
            // handlers then push later changes to the whole list.
            refNewValueView.BindingServiceClient = BindingServiceClient;
            refNewValueView.ViewType = ViewType;

            m_lstNamedValueViews.Add(refNewValueView);
        }

        /// <summary>
        /// Unregister a editor and reset some common properties
        /// </summary>
        /// <param name="refNewValueView">The editor to unregister</param>
        protected void UnregisterNamedValueViewForEdition(NamedValueViewForEditionVM refNewValueView)
        {
            // The binding client is cleared so an editor that has been removed no longer holds the
            // shared client.
            m_lstNamedValueViews.Remove(refNewValueView);
            refNewValueView.BindingServiceClient = null;
        }

        #region Items generation

        /// <summary>
        /// Evalutates if a design action argument is a candidate to be a animation argument
        /// </summary>
        /// <param name="refCandidate">The design action argument to check</param>
        /// <returns>Returns <see langword="true"/> if the design action argument is a candidate to be a animation argument, <see langword="false"/> otherwise</returns>
        protected virtual bool EvaluateOtherEditorCreation(DesignActionArgumentVM refCandidate)
        {
            // Assumes every argument definition is a DesignActionArgumentDefinitionVM. A different
            // type would throw at the property access.
            return (refCandidate.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eAnimationArgument;
        }

        /// <summary>
        /// Creates a value editor
        /// </summary>
        /// <param name="refSource">The design action argument which the value editor of action argument will be generated</param>
        /// <returns>Returns the created value editor or <see langword="null"/> if an error is occured</returns>
        protected NamedValueViewForEditionVM CreateEditor(DesignActionArgumentVM refSource)
        {
            if (refSource != null)
            {
                // A null argument gives a null view, which the setters treat as "no editor".
                return new NamedValueViewForEditionVM(ServicesLocator, refSource.CreateActionArgumentEditor(), null) { ShowCaption = false };
            }
            return null;
        }

        /// <summary>
        /// Destroys a value editor
        /// </summary>
        /// <param name="refItem">The value editor to destroy</param>
        protected void FinalizeEditor(NamedValueViewForEditionVM refItem)
        {
            refItem.Dispose();
        }
        #endregion

        #region Data synchronization

        /// <summary>
        /// Updates the IsAnimatedAction property
        /// </summary>
        protected void UpdateIsAnimatedAction()
        {
            // An action counts as animated only when it has a duration argument.
            IsAnimatedAction = DurationEdition != null;
        }

        /// <summary>
        /// Updates the HasAnimation property
        /// </summary>
        protected void UpdateHasAnimation()
        {
            // Guards HandleHasAnimationChanged. Setting HasAnimation from the current duration
            // must not write a new duration or open an undo step.
            m_bIgnoreHasAnimationValueChanges = true;

            if (DurationEdition != null
                && DurationEdition.Editor.DesignNamedValue != null
                && DurationEdition.Editor.DesignNamedValue.Value != null)
            {
                // HasAnimation is false only for an explicit duration of 0. A missing value also
                // gives false. A bound or other non-explicit value counts as animated. For
                // example, 0.0 gives false and 0.5 gives true.
                if (DurationEdition.Editor.DesignNamedValue.Value is DesignExplicityValueVM
                    && Convert.ToDouble((DurationEdition.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue) == 0.0)
                {
                    HasAnimation = false;
                }
                else
                {
                    HasAnimation = true;
                }
            }
            else
            {
                HasAnimation = false;
            }
            // Reset so that later user toggles of HasAnimation write the duration again.
            m_bIgnoreHasAnimationValueChanges = false;
        }

        /// <summary>
        /// Updates the IsRepeatCapableAction property
        /// </summary>
        protected void UpdateIsRepeatCapableAction()
        {
            // Repeat capability depends only on whether a running-count argument exists.
            IsRepeatCapableAction = RunningCountEdition != null;
        }

        /// <summary>
        /// Updates the HasRepeat property
        /// </summary>
        protected void UpdateHasRepeat()
        {
            if (RunningCountEdition != null
                && RunningCountEdition.Editor.DesignNamedValue != null
                && RunningCountEdition.Editor.DesignNamedValue.Value != null)
            {
                // A running count below 2 means the action runs once, so there is no repeat. For
                // example, 1 gives false and 3 gives true. A non-explicit value counts as a
                // repeat.
                if (RunningCountEdition.Editor.DesignNamedValue.Value is DesignExplicityValueVM
                    && Convert.ToInt64((RunningCountEdition.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue) < 2)
                {
                    HasRepeat = false;
                }
                else
                {
                    HasRepeat = true;
                }
            }
            else
            {
                HasRepeat = false;
            }
        }

        /// <summary>
        /// Updates the Caption property of ResetAtEnd value editor
        /// </summary>
        protected void UpdateResetAtEndCaption()
        {
            if (ResetAtEndEdition != null)
            {
                // The caption depends on HasRepeat. Whenever HasRepeat changes, this must run
                // again, which HandleHasRepeatChanged and the running-count handler do.
                ResetAtEndEdition.Caption = HasRepeat ? "Reverse after final" : "Reverse at end";
                // The caption is copied onto the editor only when it is an
                // AnimationResetAtEndArgumentEditor. For other editors only the view caption
                // changes.
                if (ResetAtEndEdition.Editor != null && ResetAtEndEdition.Editor is AnimationResetAtEndArgumentEditor)
                {
                    (ResetAtEndEdition.Editor as AnimationResetAtEndArgumentEditor).Caption = ResetAtEndEdition.Caption;
                }
            }
        }

        /// <summary>
        /// Updates the HasRepeatOrReset property
        /// </summary>
        protected void UpdateHasRepeatOrReset()
        {
            // A repeat is enough to make this true, so the reset-at-end value is not read in that
            // case.
            if (HasRepeat)
            {
                HasRepeatOrReset = true;
                return;
            }
            if (ResetAtEndEdition != null 
                && ResetAtEndEdition.Editor.DesignNamedValue != null
                && ResetAtEndEdition.Editor.DesignNamedValue.Value != null)
            {
                // Only an explicit reset-at-end value that converts to true sets this. A
                // non-explicit or missing value gives false.
                if (ResetAtEndEdition.Editor.DesignNamedValue.Value is DesignExplicityValueVM
                    && Convert.ToBoolean((ResetAtEndEdition.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue))
                {
                    HasRepeatOrReset = true;
                }
                else
                {
                    HasRepeatOrReset = false;
                }
            }
            else
            {
                HasRepeatOrReset = false;
            }
        }
        #endregion

        #region HasAnimation state

        /// <summary>
        /// Holds the last explicit duration from before animation was turned off. It is restored
        /// when animation is turned on, and stays null until the first switch off.
        /// </summary>
        protected object m_refOldDurationValue;

        protected bool m_bIgnoreHasAnimationValueChanges;

        #endregion

        /// <summary>
        /// Setting DesignAction to null tears down all sub-editors and their subscriptions. It runs
        /// before ServicesLocator is cleared. DesignComposite is released through its own reference
        /// key.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the client first means it is not pushed to sub-editors that are about to be
            // released.
            BindingServiceClient = null;
            ShowTimeline = null;
            HideTimeline = null;
            DesignComposite = null;
            DesignAction = null;
            ServicesLocator = null;

            base.Dispose();
        }
    }
}

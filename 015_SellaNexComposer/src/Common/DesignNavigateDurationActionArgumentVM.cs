/*
 * Binds an argument's design value, in seconds, to the Duration of the transition on a navigate
 * action. HandleOwnerChanged finds the owner's NavigateModel, either directly or as the Action
 * inside a RemoteActionModel, and listens for it swapping its transition. UpdateTransitionModel
 * then sets Transition, whose setter moves a DurationChanged subscription to the new transition
 * and refreshes Value. Edits to Value flow back into Transition.Duration through
 * HandleValueChanged unless m_bIgnoreDesignValueChanged marks them as copies from the model.
 * SetValue turns incoming values into non-negative seconds.
 */
using System;
using System.Globalization;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Transitions;

namespace SellaNex.Composer.Common
{
    public class DesignNavigateDurationActionArgumentVM : DesignActionArgumentVM
    {

        #region Properties

        /// <summary>
        /// Transition model of design navigation
        /// </summary>
        protected TransitionModel m_refTransition;
        /// <summary>
        /// Setting a different transition first moves the DurationChanged handler and refreshes
        /// Value in HandleTransitionChanged, then raises PropertyChanged and TransitionChanged, so
        /// listeners see a Value that already matches the new transition. Assigning the same
        /// reference does nothing.
        /// </summary>
        public TransitionModel Transition
        {
            get
            {
                return m_refTransition;
            }
            set
            {
                TransitionModel refOldValue = m_refTransition;
                if (m_refTransition != value)
                {
                    m_refTransition = value;
                    HandleTransitionChanged(refOldValue, m_refTransition);
                    NotifyPropertyChanged("Transition");
                    RaiseTransitionChanged(refOldValue, m_refTransition);
                }
            }
        }

        /// <summary>
        /// Carries the old and new transition of every actual change of Transition.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TransitionModel> TransitionChanged;
        protected void RaiseTransitionChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            if (TransitionChanged != null)
            {
                TransitionChanged(this, new IFWPropertyChangedEventArgs<TransitionModel>(refOldValue, refNewValue));
            }
        }


        #endregion

        #region Members

        /// <summary>
        /// Raised while Value is assigned from the transition; HandleValueChanged skips the
        /// write-back while it is true.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged;
        protected bool m_bIgnoreModelValueChanged;

        #endregion

        public DesignNavigateDurationActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refOwner, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        #region Handle

        /// <summary>
        /// Runs when the owner's NavigateModel replaces its transition; re-resolves Transition so
        /// the Duration subscription follows the new one.
        /// </summary>
        protected void OnNavigateTransitionDurationChanged(object sender, IFWPropertyChangedEventArgs<TransitionModel> args)
        {
            UpdateTransitionModel();
        }

        /// <summary>
        /// Runs when the current transition's Duration changes and copies it into Value.
        /// </summary>
        protected void OnTransitionDurationChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            m_bIgnoreDesignValueChanged = true;
            UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        protected override void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);

            // The handler is removed from the NavigateModel of the previous owner and added to
            // that of the new one, looking inside a RemoteActionModel when the owner's model wraps
            // one.
            if (refOldValue != null)
            {
                NavigateModel oldModel = null;

                if (refOldValue.Model is RemoteActionModel)
                {
                    oldModel = (refOldValue.Model as RemoteActionModel).Action as NavigateModel;
                }
                else
                {
                    oldModel = refOldValue.Model as NavigateModel;
                }

                oldModel.TransitionChanged -= new IFWPropertyChangedEventHandler<TransitionModel>(OnNavigateTransitionDurationChanged);
            }

            if (refNewValue != null)
            {
                NavigateModel newModel = null;

                if (refNewValue.Model is RemoteActionModel)
                {
                    newModel = (refNewValue.Model as RemoteActionModel).Action as NavigateModel;
                }
                else
                {
                    newModel = refNewValue.Model as NavigateModel;
                }

                newModel.TransitionChanged += new IFWPropertyChangedEventHandler<TransitionModel>(OnNavigateTransitionDurationChanged);
            }

            // Re-resolves Transition from the new owner, which also resubscribes to its duration
            // and refreshes Value.
            UpdateTransitionModel();
        }

        protected virtual void HandleTransitionChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DurationChanged -= new IFWPropertyChangedEventHandler<TimeSpan>(OnTransitionDurationChanged);
            }

            if (refNewValue != null)
            {
                refNewValue.DurationChanged += new IFWPropertyChangedEventHandler<TimeSpan>(OnTransitionDurationChanged);
            }

            // Value is refreshed after resubscribing; with a null transition UpdateValueFromModel
            // leaves Value unchanged.
            m_bIgnoreDesignValueChanged = true;
            UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreDesignValueChanged)
            {
                UpdateModelFromValue();
            }
        }

        #endregion

        #region Methods

        protected void UpdateValueFromModel()
        {
            m_bIgnoreDesignValueChanged = true;
            if (Transition != null)
            {
                // E.g. a transition Duration of 750 ms becomes an explicit value of 0.75.
                Value = new DesignExplicityValueVM(Transition.Duration.TotalSeconds);
            }
            m_bIgnoreDesignValueChanged = false;
        }

        protected void UpdateModelFromValue()
        {
            m_bIgnoreModelValueChanged = true;
            if (Transition != null)
            {
                // An explicit value is read as seconds, e.g. 2 becomes TimeSpan.FromSeconds(2);
                // any other kind of value sets the duration to zero. Without a transition nothing
                // is written.
                if (Value is DesignExplicityValueVM)
                {
                    Transition.Duration = TimeSpan.FromSeconds((Double)(Value as DesignExplicityValueVM).ExplicitValue);
                }
                else
                {
                    Transition.Duration = TimeSpan.FromSeconds(0);
                }
            }

            m_bIgnoreModelValueChanged = false;
        }

        private void UpdateTransitionModel()
        {
            // Transition becomes null when there is no owner, no owner model, or when the model,
            // directly or inside a RemoteActionModel, is not a NavigateModel.
            if (Owner != null && Owner.Model != null)
            {
                NavigateModel navigate = null;

                if (Owner.Model is RemoteActionModel)
                {
                    navigate = (Owner.Model as RemoteActionModel).Action as NavigateModel;
                }
                else
                {
                    navigate = Owner.Model as NavigateModel;
                }

                if (navigate != null)
                {
                    Transition = navigate.Transition;
                }
                else
                {
                    Transition = null;
                }
            }
            else
            {
                Transition = null;
            }
        }

        public override void SetValue(DesignValueVM refValue)
        {
            m_bIgnoreModelValueChanged = true;

            if (refValue is DesignExplicityValueVM)
            {
                Double newValue = 0;

                try
                {
                    // Converted with invariant culture, so a string such as "2.5" reads as 2.5
                    // whatever the local decimal separator; if conversion throws, the value stays
                    // 0.
                    newValue = Convert.ToDouble((refValue as DesignExplicityValueVM).ExplicitValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                { }

                // Negative durations are clamped, e.g. -3 becomes 0; the result is stored as a new
                // explicit value holding a double.
                if (newValue < 0) { newValue = 0; }

                Value = new DesignExplicityValueVM(newValue);
            }
            else
            {
                // Non-explicit values, including null, are replaced by the base default value.
                Value = GetDefaultValue();
            }

            m_bIgnoreModelValueChanged = false;
        }

        #endregion

        #region ActionArgumentEditor Members

        public override ActionArgumentEditor CreateActionArgumentEditor()
        {
            return new AnimationDurationArgumentEditor(ServicesLocator, this);
        }

        #endregion

        #region Disposable Members

        public override void Dispose()
        {
            // Clearing Transition runs HandleTransitionChanged, which unhooks the DurationChanged
            // handler from the current transition before the base disposes.
            Transition = null;
            base.Dispose();
        }

        #endregion
    }
}

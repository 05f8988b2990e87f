using System;
using SellaNex.Assets.Contracts;
using SellaNex.Common;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Events;
using SellaNex.Assets.DomainComponents;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.States;
using SellaNex.Assets.Medias;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;

namespace SellaNex.Assets.Medias.DomainComponents
{
    [IFWComposer(DisplayedName = "DefaultGauge", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "DefaultGauge", DefaultContractType = typeof(IIFWLinearGaugeContract))]
    public class IFWLinearGaugeDCVM : IFWDomainComponentVM, IIFWLinearGaugeContract
    {
        #region Attributes

		//
        // RatioGauge
		//

        /// <summary>
        /// Value of linear gauge to represent.
        /// This value is between EmptyValue and FullValue.
        /// </summary>
        protected double m_refRatioValue = 30.0;

		// Value expressed with its real unit
		protected double m_refFullValue = 100.0;


		//
        // Images
		//

        /// <summary>
        /// Pov image corresponding to the empty gauge.
        /// </summary>
        protected Uri m_refSourceEmptyGauge;
        /// <summary>
        /// Pov image corresponding to the full gauge.
        /// </summary>
        protected Uri m_refSourceFullGauge;


		//
        // Value at the border of the Gauge
		//

        /// <summary>
        /// Gauge empty value.
        /// </summary>
        protected double m_refEmptyValue;


		//
		// Loading
		//

        /// <summary>
        /// Indicate if the gauge is loading.
        /// </summary>
        protected bool m_refIsLoading;

        #endregion Attributes


        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWLinearGaugeDCVM()
        {
            // Both image sources are still null here, so the initial desired state is the error
            // state for the missing full image until both URIs are set.
            UpdateState();
        }

        #endregion Constructors


		#region Direct properties
		

        #region RatioValue property
		
        /// <summary>
        /// Value of linear gauge to represent.
        /// This value is between EmptyValue and FullValue.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(
           Description = "sets the value to be represented. This value must be between 'Empty Value' and 'Full Value'",
           DisplayedName = "Value",
           Category = "Linear Gauge",
           IsBrowsable = true
        )]
        public double RatioValue
        {
            get { return m_refRatioValue; }
            set
            {
                // The old value is captured before coercion so the handler and events see the real
                // previous value, not the clamped request.
                double refOldValue = m_refRatioValue;
                double refRequestedValue = CoerceRatioValue(value);
                // The value is coerced before the change check. A request outside the range that
                // clamps to the value already stored is therefore treated as no change, and no
                // event fires. NaN never equals itself, so assigning NaN again counts as a change
                // every time.
                if (ValidateRatioValueChange(refOldValue, refRequestedValue))
                {
                    // Update the property backup field.
                    m_refRatioValue = refRequestedValue;

                    // Handle change.
                    HandleRatioValueChanged(refOldValue, m_refRatioValue);

                    // Notify others object of change.
                    NotifyPropertyChanged("RatioValue");

                    // Raise change event.
                    RaiseRatioValueChanged(m_refRatioValue);
                }
            }
        }

        /// <summary>
        /// Validation of RatioValue change.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns>Return true if value has changed otherwise returns false.</returns>
        protected virtual bool ValidateRatioValueChange(double refOldValue, double refRequestedValue)
        {
            // Validate if value change.
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Handle RatioValue change.
        /// </summary>
        protected virtual void HandleRatioValueChanged(double refOldValue, double refNewValue)
        {
            // Nothings to do.
        }

        /// <summary>
        /// Coerce RatioValue of Gauge.
        /// </summary>
        /// <param name="refCandidateValue">Candidate Value.</param>
        /// <returns>Value</returns>
        protected virtual double CoerceRatioValue(double refCandidateValue)
        {
            // Clamps the candidate into [EmptyValue, FullValue]. For example, with EmptyValue 0
            // and FullValue 100, 150 becomes 100, -5 becomes 0 and 42 stays 42. The bounds are
            // read only here, at set time, so a later change to EmptyValue or FullValue does not
            // re-clamp a RatioValue already stored.
            if ((refCandidateValue >= EmptyValue) && (refCandidateValue <= FullValue))
            {
                return refCandidateValue;
            }
            if ((refCandidateValue < EmptyValue) && (refCandidateValue <= FullValue))
            {
                return EmptyValue;
            }
            else if ((refCandidateValue >= EmptyValue) && (refCandidateValue > FullValue))
            {
                return FullValue;
            }
            else
            {
                // Reached only when no branch above matches. That happens when the candidate is
                // NaN, since every comparison with NaN is false, or when EmptyValue is above
                // FullValue. The bound setters refuse that second case, so in practice NaN passes
                // through unclamped.
                return refCandidateValue;
            }
        }
		#endregion RatioValue property


		#region SourceImages properties
		
        /// <summary>
		/// Gets/sets the Source of Image corresponding to empty Gauge content.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
		[IFWComposer(DisplayedName = "Empty gauge image", Description = "sets the image corresponding to the empty gauge", IsBrowsable = true, Category = "Linear Gauge", Role = IFWComposerResourceRole.Image)]
        public virtual Uri SourceEmptyGauge
        {
            get { return m_refSourceEmptyGauge; }
            set
            {
                Uri refOldValue = m_refSourceEmptyGauge;
                // Uri inequality compares by value, so assigning an equal URI built separately
                // does not re-run UpdateState or raise events.
                if (refOldValue != value)
                {
                    // Update the property backup field.
                    m_refSourceEmptyGauge = value;

                    // Handle change.
                    HandleSourceEmptyGaugeChanged(refOldValue, m_refSourceEmptyGauge);

                    // Notify others object of change.
                    NotifyPropertyChanged("SourceEmptyGauge");

					// Raise change event.
                    RaiseSourceEmptyGaugeChanged();
                }
            }
        }

        /// <summary>
        /// Raised when content has been changed.
        /// </summary>
        public static IFWTreeEvent SourceEmptyGaugeChangedTreeEvent = new IFWTreeEvent("SourceEmptyGaugeChanged", IFWRoutingMode.Direct);
        /// <summary>
        /// Raised when content has been changed.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Content", SubCategory = "", Family = " " , DisplayedName = "Content updated", Description = "Raised when content has been changed.", IsBrowsable = false)]
        public event IFWTreeEventHandler SourceEmptyGaugeChanged
        {
            add { AddTreeEventHandler(SourceEmptyGaugeChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SourceEmptyGaugeChangedTreeEvent, value); }
        }
        /// <summary>
        /// Raise Content change.
        /// </summary>
        protected void RaiseSourceEmptyGaugeChanged()
        {
            RaiseEvent(new IFWTreeEventArgs(SourceEmptyGaugeChangedTreeEvent, this));
        }


		/// <summary>
		/// Gets/sets the Source of Image corresponding to full Gauge content.
		/// </summary>
		[IFWViewModelInterfaceProperty()]
		[IFWComposer(DisplayedName = "Full gauge image", Description = "sets the image corresponding to the full gauge", IsBrowsable = true, Category = "Linear Gauge", Role = IFWComposerResourceRole.Image)]
		public virtual Uri SourceFullGauge
		{
			get { return m_refSourceFullGauge; }
			set
			{
				Uri refOldValue = m_refSourceFullGauge;
				// Same rule as the empty image: only a different URI updates state and raises
				// SourceFullGaugeChanged.
				if (refOldValue != value)
				{
					// Update the property backup field.
					m_refSourceFullGauge = value;

					// Handle change.
					HandleSourceFullGaugeChanged(refOldValue, m_refSourceFullGauge);

					// Notify others object of change.
					NotifyPropertyChanged("SourceFullGauge");

					// Raise change event.
					RaiseSourceFullGaugeChanged();
				}
			}
		}

		/// <summary>
		/// Raised when content has been changed.
		/// </summary>
		public static IFWTreeEvent SourceFullGaugeChangedTreeEvent = new IFWTreeEvent( "SourceFullGaugeChanged", IFWRoutingMode.Direct );
		/// <summary>
		/// Raised when content has been changed.
		/// </summary>
		[IFWViewModelInterfaceEvent()]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		[IFWComposer(Category = "Content", SubCategory = "", Family = " " , DisplayedName = "Content updated", Description = "Raised when content has been changed.", IsBrowsable = false)]
		public event IFWTreeEventHandler SourceFullGaugeChanged
		{
			add { AddTreeEventHandler( SourceFullGaugeChangedTreeEvent, value ); }
			remove { RemoveTreeEventHandler(SourceFullGaugeChangedTreeEvent, value ); }
		}
		/// <summary>
		/// Raise Content change.
		/// </summary>
		protected void RaiseSourceFullGaugeChanged()
		{
			RaiseEvent( new IFWTreeEventArgs( SourceFullGaugeChangedTreeEvent, this ) );
		}
		#endregion SourceImages properties


		#region EmptyValue property

        /// <summary>
        /// Gets/sets the value corresponding to the empty gauge.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
		[IFWComposer(Description = "sets the value corresponding to the empty gauge", DisplayedName = "Empty value", Category = "Linear Gauge", IsBrowsable = true)]
        public double EmptyValue
        {
            get { return m_refEmptyValue; }
            set
            {
                double refOldValue = m_refEmptyValue;
                // The field is written before the handler, notification and event, so subscribers
                // reading EmptyValue get the new value.
                if (ValidateEmptyValueChange(refOldValue, value))
                {
                    // Update the property backup field.
                    m_refEmptyValue = value;

                    // Handle change.
                    HandleEmptyValueChanged(refOldValue, m_refEmptyValue);

                    // Notify others object of change.
                    NotifyPropertyChanged("EmptyValue");

                    // Raise change event.
                    RaiseEmptyValueChanged(refOldValue, m_refEmptyValue);
                }
            }
        }

        /// <summary>
        /// Event being rasied when the EmptyGaugeValue has changed.
        /// </summary>
		public event IFWPropertyChangedEventHandler<double> EmptyValueChanged;
        /// <summary>
        /// Raise EmptyValue change.
        /// </summary>
        protected void RaiseEmptyValueChanged(double refOldValue, double refNewValue)
        {
            // Events fire only after the field is updated and property change is notified, so
            // handlers see a consistent new value.
            if (this.EmptyValueChanged != null)
			    this.EmptyValueChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validation of EmptyGaugeValue change.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns>Return true if value has changed otherwise returns false.</returns>
        protected virtual bool ValidateEmptyValueChange(double refOldValue, double refRequestedValue)
        {
            // EmptyValue must stay strictly below FullValue. A request equal to or above it is
            // dropped silently, with no event. To move the range from 0..100 to 200..300, set
            // FullValue to 300 first, then EmptyValue to 200; the opposite order rejects 200.
            if (refOldValue != refRequestedValue && refRequestedValue < FullValue)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Handle EmptyGaugeValue change.
        /// </summary>
        protected virtual void HandleEmptyValueChanged(double refOldValue, double refNewValue)
        {
            // Nothings to do.
        }
        #endregion EmptyValue property


        #region FullValue property
		
        /// <summary>
        /// Gets/sets the value corresponding to the full Gauge.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
		[IFWComposer(Description = "sets the value corresponding to the full gauge", DisplayedName = "Full value", Category = "Linear Gauge", IsBrowsable = true)]
		public double FullValue
        {
            get { return m_refFullValue; }
            set
            {
				double refOldValue = m_refFullValue;
				// The field is written before the handler runs, so overrides that read FullValue,
				// and the coercion of RatioValue, already see the new bound.
				if (ValidateFullValueChange(refOldValue, value))
                {
                    // Update the property backup field.
                    m_refFullValue = value;

                    // Handle change.
					HandleFullValueChanged(refOldValue, m_refFullValue);

                    // Notify others object of change.
                    NotifyPropertyChanged("FullValue");

                    // Raise change event.
					RaiseFullValueChanged(refOldValue, m_refFullValue);
                }
            }
        }

        /// <summary>
        /// Event being rasied when the FullGaugeValue has changed.
        /// </summary>
		public event IFWPropertyChangedEventHandler<double> FullValueChanged;
        /// <summary>
        /// Raise FullGaugeValue change.
        /// </summary>
		protected void RaiseFullValueChanged(double refOldValue, double refNewValue)
        {
            if (this.FullValueChanged != null)
			    this.FullValueChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
		/// Validation of FullValue change.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns>Return true if value has changed otherwise returns false.</returns>
		protected virtual bool ValidateFullValueChange(double refOldValue, double refRequestedValue)
        {
            // FullValue must stay strictly above EmptyValue. A rejected request leaves the old
            // value with no notification, so the order in which the two bounds are assigned
            // matters.
            if (refOldValue != refRequestedValue && refRequestedValue > EmptyValue)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Handle FullValue change.
        /// </summary>
		protected virtual void HandleFullValueChanged(double refOldValue, double refNewValue)
        {
            // Nothings to do.
        }
        #endregion FullValue property


        #region IsLoading property

        /// <summary>
        /// Indicate if the gauge is loading.
        /// </summary>
        public virtual bool IsLoading
        {
            get { return m_refIsLoading; }
            set
            {
                bool refOldValue = m_refIsLoading;
                if (refOldValue != value)
                {
                    // Update property backup field.
                    m_refIsLoading = value;

                    // Handle change.
                    HandleIsLoadingChanged(refOldValue, m_refIsLoading);

                    // Notify others object of change.
                    NotifyPropertyChanged("IsLoading");

					// Raise change event.
					RaiseIsLoadingChanged();
                }
            }
        }

        /// <summary>
        /// Event being raised when the GaugeIsLoading change.
        /// </summary>
		public static IFWTreeEvent IsLoadingChangedTreeEvent = new IFWTreeEvent("IsLoadingChanged", IFWRoutingMode.Direct);
        /// <summary>
        /// Event being raised when the GaugeIsLoading change.
        /// </summary>
		[IFWViewModelInterfaceEvent()]
		[IFWViewModelInterfaceTreeEvent( RoutingMode = IFWRoutingMode.Direct )]
		[IFWComposer(Category = "Content", SubCategory = "", Family = " " , DisplayedName = "isisLoadingChanged", Description = "", IsBrowsable = false)]
		public event IFWTreeEventHandler IsLoadingChanged
        {
			add { AddTreeEventHandler(IsLoadingChangedTreeEvent, value); }
			remove { RemoveTreeEventHandler(IsLoadingChangedTreeEvent, value); }
        }

        /// <summary>
        /// Raise IsLoadingChanged event.
        /// </summary>
		protected void RaiseIsLoadingChanged()
        {
			RaiseEvent(new IFWTreeEventArgs(IsLoadingChangedTreeEvent, this));
        }

        /// <summary>
        /// Called when IsLoading property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsLoadingChanged(bool refOldValue, bool refNewValue)
        {
            // Loading toggles the loading state only when no error is active; see
            // ComputeDesiredState.
            UpdateState();
        }
        #endregion IsLoading property

		#endregion Direct properties


		#region External properties


		#region Icon property
		public SellaNex.Common.IFWIcon Icon
		{
			get
			{
				return IFWMediaIcons.LinearGauge;
			}
		}
		#endregion Icon property

		#endregion External properties


        #region Methods


        #region Event handling methods

        /// <summary>
        /// Called when SourceEmptyGauge change.
        /// Update State.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSourceEmptyGaugeChanged(Uri refOldValue, Uri refNewValue)
        {
            // A change of either image can move the gauge into or out of the error state, so the
            // state is recomputed every time.
            UpdateState();
        }

        /// <summary>
        /// Called when SourceFullGauge change.
        /// Update State.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSourceFullGaugeChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateState();
        }

        /// <summary>
        /// Called when UpdateRatioWithAnimation change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleUpdateRatioWithAnimationChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion Event handling methods

        #region States

        /// <summary>
        /// Compute desired state.
        /// </summary>
        /// <returns>Desired state.</returns>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            IFWAbstractStateVM refDesiredState = base.ComputeDesiredState();

            // The full image is checked before the empty one, so when both are missing only the
            // full-image error is reported. Either missing image overrides whatever state the base
            // computed.
            if (SourceFullGauge == null)
            {
                // Infos may be null, in which case a placeholder name goes into the message.
                refDesiredState = new IFWErrorStateVM("Source FullGauge not set ! (" + ((this.Infos != null) ? this.Infos.Name : "[Not named]") + ")");
            }
            else if (SourceEmptyGauge == null)
            {
                refDesiredState = new IFWErrorStateVM("Source EmptyGauge not set ! (" + ((this.Infos != null) ? this.Infos.Name : "[Not named]") + ")");
            }
            else if (IsLoading && !(refDesiredState is IFWErrorStateVM))
            {
                refDesiredState = new IFWLoadingStateVM(false);
            }
            return refDesiredState;
        }
        #endregion States

		#region Actions


		#region ChangeEmptyGaugeImage
		/// <summary>
		/// Change content.
		/// </summary>
		[IFWComposer(
		Category = "Linear Gauge",
		SubCategory = "Linear Gauge",
		Family = " ",
		DisplayedName = "Change Empty gauge image",
		Description = "Change Empty gauge image.",
		IsBrowsable = false)]
		[IFWViewModelInterfaceMethod(Description = "Sets the EmptyGauge content of the media.")]
		public virtual void ChangeEmptyGaugeContent
		(
		[IFWComposer(DisplayedName = "URI")]
		[IFWViewModelInterfaceMethodArgument(Description = "URI")]
		Uri refContent
		)
		{
			SourceEmptyGauge = refContent;
		}
		#endregion ChangeEmptyGaugeImage


		#region ChangeFullGaugeImage
		/// <summary>
		/// Change content.
		/// </summary>
		[IFWComposer(
		Category = "Linear Gauge",
		SubCategory = "Linear Gauge",
		Family = " ",
		DisplayedName = "Change Full gauge image",
		Description = "Change Full gauge image.",
		IsBrowsable = false)]
		[IFWViewModelInterfaceMethod(Description = "Sets the FullGauge content of the media.")]
		public virtual void ChangeFullGaugeContent
		(
		[IFWComposer(DisplayedName = "URI")]
		[IFWViewModelInterfaceMethodArgument(Description = "URI")]
		Uri refContent
		)
		{
			SourceFullGauge = refContent;
		}
		#endregion ChangeFullGaugeImage


		#endregion Actions


		#region Events

		/// <summary>
		/// Event being raised when the RatioValue has changed
		/// </summary>
		[IFWViewModelInterfaceEvent(Description = "Event being raised when the RatioValue has changed")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public event RatioValueChangedTreeEventHandler RatioValueChanged
		{
			add { AddTreeEventHandler(IFWGaugeRatioValueChangedTreeEventArgs.RATIO_VALUE_CHANGED, value); }
			remove { RemoveTreeEventHandler(IFWGaugeRatioValueChangedTreeEventArgs.RATIO_VALUE_CHANGED, value); }
		}

		/// <summary>
		/// Raises RatioValueChanged event.
		/// </summary>
		/// <param name="dNewValue">The next value of RatioValue</param>
		public void RaiseRatioValueChanged(double dNewValue)
		{
			// The event carries the already coerced value that was stored, not the value
			// originally requested.
			RaiseEvent(new IFWGaugeRatioValueChangedTreeEventArgs(this, dNewValue));
		}
		#endregion Events


		#region Animated Actions

		/// <summary>
		/// Set Ratio Value with or without animation
		/// </summary>
		/// <param name="dRatioValue">Value to be set for RatioValue</param>
		/// <param name="dDuration">Duration of the animation</param>
		/// <param name="eTweeningTypes">Tweening type of the animation</param>
		/// <param name="nRunningCount">Running count of the animation</param>
		/// <param name="eRepeatBehavior">Repeat behavior of the animation</param>
		/// <param name="dDelayBeforeRepeat">Delay before repeat of the animation</param>
		/// <param name="bResetAtEnd">Whether must reset at end animation</param>
		[IFWComposerAnimatedAction(ImpactedProperties = new string[] { "RatioValue" })]
		[IFWComposer(Category = "Linear Gauge", SubCategory = " ", Family = " ", DisplayedName = "Set value", Description = "Set the value to be represented.", IsBrowsable = true)]
		[IFWViewModelInterfaceMethod(Description = "Set the value to be represented.")]
		public virtual void SetRatioValue
			(
			[IFWComposerRangeConstraint(Min = 0.0, Max = 10000.0, Precision = 1.0)]
			[IFWComposer(DisplayedName = "Value")]
			double dRatioValue,
			[IFWComposer(DisplayedName = "Duration (in seconds)")]
			[IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
			double dDuration,
			[IFWComposer(DisplayedName = "Tweening type")]
			[IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
			IFWTweeningTypes eTweeningTypes,
			[IFWComposer(DisplayedName = "Running count")]
			[IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
			long nRunningCount,
			[IFWComposer(DisplayedName = "Repeat behavior")]
			[IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
			IFWAnimationRepeatBehaviors eRepeatBehavior,
			[IFWComposer(DisplayedName = "Delay before repeat")]
			[IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
			double dDelayBeforeRepeat,
			[IFWComposer(DisplayedName = "Reset at end")]
			[IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
			bool bResetAtEnd)
		{
			// Seconds are turned into TimeSpan ticks of 100 ns. For example, the default 0.5 s
			// duration becomes 5,000,000 ticks. The 0..10000 range constraint on the value is a
			// composer attribute only; this method does not check it.
			var task = new IFWDoubleAnimationTask(0,
																			  this,
																			  "RatioValue",
																			  dRatioValue,
																			  (TimeSpan.FromSeconds(dDuration)).Ticks,
																			  eTweeningTypes,
																			  nRunningCount,
																			  eRepeatBehavior,
																			  null,
																			  (TimeSpan.FromSeconds(dDelayBeforeRepeat)).Ticks,
																			  bResetAtEnd);

			// The task is only queued here, so RatioValue changes later as the scheduler runs it,
			// not when this call returns.
			this.ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(task);
		}
		#endregion Animated Actions


        #endregion Methods
    }
}

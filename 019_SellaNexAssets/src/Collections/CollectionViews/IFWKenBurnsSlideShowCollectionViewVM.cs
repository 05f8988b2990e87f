using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.ComponentModel;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Maths;

namespace SellaNex.Assets.Collections.CollectionViews
{
    #region Definition
    /// <summary>
    /// The collection view ViewModel, applying a Ken-Burns style slideshow to its items
    /// </summary>
    [IFWComposer(DisplayedName = "Slide Show", IsBrowsable = true)]
    [IFWCollectionViewDefinition(Name = "Slide show", ContainerFamilyType = typeof(IIFWKenBurnsContainerFamily))]
    public class IFWKenBurnsSlideShowCollectionViewVM : IFWSlideShowCollectionViewVM
    {
        #region Modes zoom
        /// <summary>
        /// Defines available transitions modes, each with a user-friendly display name
        /// </summary>
        public enum TransitionModes
        {
            /// <summary>
            /// All items are zoomed in
            /// </summary>
            [IFWComposer(DisplayedName = "Zoom in", IsBrowsable = true)]
            FadeZoomInMode,

            /// <summary>
            /// All items are zoomed out
            /// </summary>
            [IFWComposer(DisplayedName = "Zoom out", IsBrowsable = true)]
            FadeZoomOutMode,

            /// <summary>
            /// All items are zoomed randomly
            /// </summary>
            [IFWComposer(DisplayedName = "Randomized for each item", IsBrowsable = true)]
            FadeRandomZoomMode
        }
        #endregion Modes zoom

        #region Properties

        /// <summary>
        /// Overrides base to provide proper icon
        /// </summary>
        public override IFWIcon Icon
        {
            get
            {
                return IFWCollectionIcons.Slideshow;
            }
        }

        #region TotalDuration

        /// <summary>
        /// Attribute for TotalDuration
        /// </summary>
        protected TimeSpan m_refTotalDuration = new TimeSpan(0, 0 , 8);

        /// <summary>
        /// Gets or sets totalDuration
        /// </summary>
        [IFWComposer(DisplayedName = "Display duration",
            Description = "Display duration",
            IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWViewModelInterfaceProperty]
        public TimeSpan TotalDuration
        {
            get { return m_refTotalDuration; }
            set
            {
                TimeSpan refOldValue = m_refTotalDuration;
                // Returning false for an unchanged value is what ends the chain between
                // TotalDuration and FadeDuration. Each one can set the other from its Handle
                // method, and an equal write then stops here without notifying or raising
                // anything.
                if (ValidateTotalDurationChange(refOldValue, value))
                {
                    m_refTotalDuration = value;
                    // This runs before NotifyPropertyChanged, so if FadeDuration has to shrink,
                    // its notification and FadeDurationChanged fire before the ones for
                    // TotalDuration. Listeners reading both values during TotalDurationChanged
                    // therefore already see a consistent pair.
                    HandleTotalDurationChanged(refOldValue, m_refTotalDuration);
                    NotifyPropertyChanged("TotalDuration");
                    RaiseTotalDurationChanged(refOldValue, m_refTotalDuration);
                }
            }
        }

        /// <summary>
        /// Event raised when totalDuration has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> TotalDurationChanged;

        /// <summary>
        /// Method to raise the totalDurationChanged event
        /// </summary>
        protected void RaiseTotalDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (TotalDurationChanged != null)
            {
                TotalDurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method called AFTER totalDuration has been changed
        /// </summary> 
        protected virtual void HandleTotalDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            // This keeps TotalDuration at least twice FadeDuration by shrinking the fade, never by
            // growing the total back. For example, with the default 2 s fade, setting the total to
            // 3 s makes the fade 1.5 s.
            ComputeFadeDuration();
        }

        /// <summary>
        /// Method called BEFORE totalDuration changes to check if we can change its value
        /// </summary>
        protected virtual bool ValidateTotalDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called to compute new value on totalDuration. 
        /// The new value is a function of fadeDuration (it must be greater).
        /// Note that this method may change the value of totalDuration but may be applied to another property as well. 
        /// </summary>
        protected void ComputeTotalDuration()
        {
            // The rule is TotalDuration >= 2 * FadeDuration, so each item has room for a fade in
            // and a fade out. The check is done in milliseconds, and the result goes through the
            // TotalDuration setter, so all its notifications still fire.
            TimeSpan timeTotal = this.TotalDuration;

            // TotalDuration must be at least two times _fadeDuration
            if (timeTotal.TotalMilliseconds < this.FadeDuration.TotalMilliseconds + this.FadeDuration.TotalMilliseconds)
            {
                // With the default 8 s total, setting the fade to 5 s makes the total 10 s. The
                // nested ComputeFadeDuration call then finds 10 >= 2 * 5 and changes nothing, so
                // the mutual setters do not loop.
                TotalDuration = TimeSpan.FromMilliseconds(this.FadeDuration.TotalMilliseconds * 2);
            }
        }

        #endregion totalDuration

        #region FadeDuration

        /// <summary>
        /// Gets or sets fadeDuration
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Transition duration",
            Description = "Transition duration",
            IsBrowsable = true,
            Category = "Collection behavior")]
        public TimeSpan FadeDuration
        {
            get { return m_refFadeDuration; }
            set
            {
                TimeSpan refOldValue = m_refFadeDuration;
                // Returning false for an unchanged value ends the mutual update with
                // TotalDuration. Writing the same fade length again is a no-op and raises no
                // event.
                if (ValidateFadeDurationChange(refOldValue, value))
                {
                    m_refFadeDuration = value;
                    // This runs before NotifyPropertyChanged, so a TotalDuration that has to grow
                    // is updated and announced before the FadeDuration change itself is announced.
                    HandleFadeDurationChanged(refOldValue, m_refFadeDuration);
                    NotifyPropertyChanged("FadeDuration");
                    RaiseFadeDurationChanged(refOldValue, m_refFadeDuration);
                }
            }
        }

        /// <summary>
        /// Attribute for FadeDuration
        /// </summary>
        protected TimeSpan m_refFadeDuration = new TimeSpan(0, 0, 2);

        /// <summary>
        /// Event raised when fadeDuration has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> FadeDurationChanged;

        /// <summary>
        /// Method to raise the fadeDurationChanged event
        /// </summary>
        protected void RaiseFadeDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (FadeDurationChanged != null)
            {
                FadeDurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method called AFTER fadeDuration has been changed
        /// </summary>
        protected virtual void HandleFadeDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            // When the fade grows, the total is pushed up to twice the fade. A user who lengthens
            // the transition keeps the full fade they asked for, and the display time grows to fit
            // it.
            ComputeTotalDuration();
        }

        /// <summary>
        /// Method called BEFORE fadeDuration changes to check if we can change its value
        /// </summary>
        protected virtual bool ValidateFadeDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called to compute new value on fadeDuration. 
        /// The new value is a function of totalDuration/2 (it must be smaller).
        /// Note that this method may change the value of fadeDuration but may be applied to another property as well. 
        /// </summary>
        protected void ComputeFadeDuration()
        {
            // This is the mirror of ComputeTotalDuration. It is called after TotalDuration
            // changes, and it halves the total only when the current fade no longer fits twice
            // into it.
            TimeSpan timeTotal = this.TotalDuration;

            // A total exactly twice the fade is accepted as it is. For example, 4 s with a 2 s
            // fade leaves the fade untouched, which gives a zero-length hold between the two
            // fades.
            if (timeTotal.TotalMilliseconds < this.FadeDuration.TotalMilliseconds + this.FadeDuration.TotalMilliseconds)
            {
                // The result goes through the FadeDuration setter, whose Handle method calls
                // ComputeTotalDuration. That finds total == 2 * fade and does not write back.
                FadeDuration = TimeSpan.FromMilliseconds(this.TotalDuration.TotalMilliseconds / 2);
            }
        }

        #endregion fadeDuration

        #region transition modes

        /// <summary>Event raised when transitionMode has changed</summary>
        public event IFWPropertyChangedEventHandler<TransitionModes> TransitionModeChanged;

        /// <summary>
        /// Gets and sets the transition mode
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [System.ComponentModel.Browsable(true)]
        [IFWComposer(DisplayedName = "Type of zoom",
            Description = "Type of zoom",
            IsBrowsable = true,
            Category = "Display Animation")]
        public virtual TransitionModes TransitionMode
        {
            // The backing field has no initializer, so an instance starts in FadeZoomInMode, the
            // first enum value.
            get { return this.m_refTransitionMode; }
            set
            {
                TransitionModes refOldValue = this.m_refTransitionMode;
                if (ValidateTransitionModeChange(refOldValue, value))
                {
                    m_refTransitionMode = value;
                    // HandleTransitionModeChanged is empty here and exists only as an override
                    // point. Subclasses reacting to the mode should do it there, before the
                    // notification goes out.
                    HandleTransitionModeChanged(refOldValue, m_refTransitionMode);
                    NotifyPropertyChanged("TransitionMode");
                    RaiseTransitionModeChanged(refOldValue, m_refTransitionMode);
                }
            }
        }

        /// <summary>
        /// RaiseTransitionModeChanged
        /// </summary>
        protected void RaiseTransitionModeChanged(TransitionModes refOldValue, TransitionModes refNewValue)
        {
            if (TransitionModeChanged != null)
            {
                TransitionModeChanged(this, new IFWPropertyChangedEventArgs<TransitionModes>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// TransitionMode could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateTransitionModeChange(TransitionModes refOldValue, TransitionModes refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles transition mode change
        /// </summary>
        protected virtual void HandleTransitionModeChanged(TransitionModes refOldValue, TransitionModes refNewValue)
        {

        }

        /// <summary>
        /// Attribute for transition mode
        /// </summary>
        protected TransitionModes m_refTransitionMode;

        #endregion transition modes

        #region min max zoom factor

        /// <summary>Event raised minZoomFactor has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MinZoomFactorChanged;

        /// <summary>
        /// Gets or sets the MinZoomFactor
        /// </summary>
        [IFWComposer(DisplayedName = "Min possible zoom",
            Description = "Min possible zoom",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 1.0, Max = 5.0, Precision = 0.1)]
        public double MinZoomFactor
        {
            get
            {
                return this.m_refMinZoomFactor;
            }
            set
            {
                double refOldValue = this.m_refMinZoomFactor;
                // IFWMathHelper.Equal is used instead of == so that tiny floating point
                // differences do not count as a change. This also ends the Min/Max zoom chain once
                // both sides agree.
                if (ValidateMinZoomFactorChange(refOldValue, value))
                {
                    this.m_refMinZoomFactor = value;

                    // This runs before the notification, so if Max has to be raised to match,
                    // MaxZoomFactorChanged is raised before MinZoomFactorChanged.
                    HandleMinZoomFactorChanged(refOldValue, this.m_refMinZoomFactor);
                    NotifyPropertyChanged("MinZoomFactor");
                    RaiseMinZoomFactorChanged(refOldValue, this.m_refMinZoomFactor);
                }
            }
        }

        /// <summary>
        /// RaiseMinZoomFactorChanged
        /// </summary>
        protected void RaiseMinZoomFactorChanged(double refOldValue, double refNewValue)
        {
            if (this.MinZoomFactorChanged != null)
            {
                this.MinZoomFactorChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MinZoomFactor change
        /// </summary>
        protected virtual void HandleMinZoomFactorChanged(double refOldValue, double refNewValue)
        {
            // The invariant is MinZoomFactor <= MaxZoomFactor, and raising Min drags Max up with
            // it. For example, with both at the default 1.3, setting Min to 2.0 makes Max 2.0.
            ComputeMaxZoomFactor();
        }

        /// <summary>
        /// MinZoomFactor could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMinZoomFactorChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MinZoomFactor, result of maxZoomFactor
        /// </summary>
        protected void ComputeMinZoomFactor()
        {
            // The range constraint of 1.0 to 5.0 is applied by the authoring side only. This
            // comparison does not clamp, so values written in code outside that range are kept as
            // they are.
            if (MaxZoomFactor < MinZoomFactor)
            {
                // This goes through the MinZoomFactor setter, whose Handle method calls
                // ComputeMaxZoomFactor. That finds Min == Max and stops.
                MinZoomFactor = MaxZoomFactor;
            }
        }

        /// <summary>Event raised maxZoomFactor has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MaxZoomFactorChanged;

        /// <summary>
        /// Gets or sets the MaxZoomFactor
        /// </summary>
        [IFWComposer(DisplayedName = "Max possible zoom",
            Description = "Max possible zoom",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWComposerRangeConstraint(Min = 1.0, Max = 5.0, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public double MaxZoomFactor
        {
            get
            {
                return this.m_refMaxZoomFactor;
            }
            set
            {
                double refOldValue = this.m_refMaxZoomFactor;
                // An equal value, compared with IFWMathHelper.Equal, is ignored, and that is what
                // stops the mutual clamping with MinZoomFactor.
                if (ValidateMaxZoomFactorChange(refOldValue, value))
                {
                    this.m_refMaxZoomFactor = value;

                    HandleMaxZoomFactorChanged(refOldValue, this.m_refMaxZoomFactor);
                    NotifyPropertyChanged("MaxZoomFactor");
                    RaiseMaxZoomFactorChanged(refOldValue, this.m_refMaxZoomFactor);
                }
            }
        }

        /// <summary>
        /// RaiseMaxZoomFactorChanged
        /// </summary>
        protected void RaiseMaxZoomFactorChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxZoomFactorChanged != null)
            {
                this.MaxZoomFactorChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MaxZoomFactor change
        /// </summary>
        protected virtual void HandleMaxZoomFactorChanged(double refOldValue, double refNewValue)
        {
            // Lowering Max pulls Min down with it. For example, with both at the default 1.3,
            // setting Max to 1.1 makes Min 1.1. Min and Max may end up equal, which gives a fixed
            // zoom.
            ComputeMinZoomFactor();
        }

        /// <summary>
        /// MaxZoomFactor could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMaxZoomFactorChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MaxZoomFactor, result of minZoomFactor
        /// </summary>
        protected void ComputeMaxZoomFactor()
        {
            if (MinZoomFactor > MaxZoomFactor)
            {
                // The assignment goes through the MaxZoomFactor setter. The reverse check in
                // ComputeMinZoomFactor then sees Max == Min and does nothing.
                MaxZoomFactor = MinZoomFactor;
            }
        }

        /// <summary>
        /// Attribute for minZoomFactor
        /// </summary>
        protected double m_refMinZoomFactor = 1.3;

        /// <summary>
        /// Attribute for maxZoomFactor
        /// </summary>
        protected double m_refMaxZoomFactor = 1.3;

        #endregion min max zoom factor

        #region min max translation
        /// <summary>Event raised minTranslation has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MinTranslationChanged;

        /// <summary>
        /// Gets or sets the minTranslation
        /// </summary>
        [IFWComposer(DisplayedName = "Min possible translation",
            Description = "Min possible translation",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWComposerRangeConstraint(Min = 0.0, Max = 1.0, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public double MinTranslation
        {
            get
            {
                return this.m_refMinTranslation;
            }
            set
            {
                double refOldValue = this.m_refMinTranslation;
                // An equal value, compared with IFWMathHelper.Equal, is ignored. This ends the
                // mutual clamping with MaxTranslation.
                if (ValidateMinTranslationChange(refOldValue, value))
                {
                    this.m_refMinTranslation = value;

                    HandleMinTranslationChanged(refOldValue, this.m_refMinTranslation);
                    NotifyPropertyChanged("MinTranslation");
                    RaiseMinTranslationChanged(refOldValue, this.m_refMinTranslation);
                }
            }
        }

        /// <summary>
        /// RaiseMinTranslationChanged
        /// </summary>
        protected void RaiseMinTranslationChanged(double refOldValue, double refNewValue)
        {
            if (this.MinTranslationChanged != null)
            {
                this.MinTranslationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MinTranslation change
        /// </summary>
        protected virtual void HandleMinTranslationChanged(double refOldValue, double refNewValue)
        {
            // The invariant is MinTranslation <= MaxTranslation, and raising Min pushes Max up.
            // With the defaults 0.2 and 1, only a Min above 1 would move Max, and the authoring
            // range of 0.0 to 1.0 does not allow that.
            ComputeMaxTranslation();
        }

        /// <summary>
        /// MinTranslation could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMinTranslationChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MinTranslation, result of maxTranslation
        /// </summary>
        protected void ComputeMinTranslation()
        {
            if (MaxTranslation < MinTranslation)
            {
                // This goes through the MinTranslation setter, so MinTranslationChanged fires
                // before MaxTranslationChanged finishes notifying.
                MinTranslation = MaxTranslation;
            }
        }

        /// <summary>Event raised maxTranslation has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MaxTranslationChanged;

        /// <summary>
        /// Gets or sets the maxTranslation
        /// </summary>
        [IFWComposer(DisplayedName = "Max possible translation",
            Description = "Max possible translation",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWComposerRangeConstraint(Min = 0.0, Max = 1.0, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public double MaxTranslation
        {
            get
            {
                return this.m_refMaxTranslation;
            }
            set
            {
                double refOldValue = this.m_refMaxTranslation;
                // An equal value, compared with IFWMathHelper.Equal, is ignored, which stops the
                // mutual clamping with MinTranslation.
                if (ValidateMaxTranslationChange(refOldValue, value))
                {
                    this.m_refMaxTranslation = value;

                    HandleMaxTranslationChanged(refOldValue, this.m_refMaxTranslation);
                    NotifyPropertyChanged("MaxTranslation");
                    RaiseMaxTranslationChanged(refOldValue, this.m_refMaxTranslation);
                }
            }
        }

        /// <summary>
        /// RaiseMaxTranslationChanged
        /// </summary>
        protected void RaiseMaxTranslationChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxTranslationChanged != null)
            {
                this.MaxTranslationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MaxTranslation change
        /// </summary>
        protected virtual void HandleMaxTranslationChanged(double refOldValue, double refNewValue)
        {
            // Lowering Max pulls Min down with it. For example, from the defaults 0.2 and 1,
            // setting Max to 0.1 makes Min 0.1.
            ComputeMinTranslation();
        }

        /// <summary>
        /// MaxTranslation could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMaxTranslationChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MaxTranslation, result of minTranslation
        /// </summary>
        protected void ComputeMaxTranslation()
        {
            if (MinTranslation > MaxTranslation)
            {
                // The assignment goes through the setter, and the reverse check then finds the
                // pair already ordered.
                MaxTranslation = MinTranslation;
            }
        }

        /// <summary>
        /// Attribute for minTranslation
        /// </summary>
        protected double m_refMinTranslation = 0.2;

        /// <summary>
        /// Attribute for maxTranslation
        /// </summary>
        protected double m_refMaxTranslation = 1;

        #endregion min max translation

        #region min max angle
        /// <summary>Event raised minAngle has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MinAngleChanged;

        /// <summary>
        /// Gets or sets the minAngle
        /// </summary>
        [IFWComposer(DisplayedName = "Min possible angle",
            Description = "Min possible angle",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 10)]
        [IFWViewModelInterfaceProperty]
        public double MinAngle
        {
            get
            {
                return this.m_refMinAngle;
            }
            set
            {
                double refOldValue = this.m_refMinAngle;
                // An equal value, compared with IFWMathHelper.Equal, is ignored, which ends the
                // mutual clamping with MaxAngle.
                if (ValidateMinAngleChange(refOldValue, value))
                {
                    this.m_refMinAngle = value;

                    HandleMinAngleChanged(refOldValue, this.m_refMinAngle);
                    NotifyPropertyChanged("MinAngle");
                    RaiseMinAngleChanged(refOldValue, this.m_refMinAngle);
                }
            }
        }

        /// <summary>
        /// RaiseMinAngleChanged
        /// </summary>
        protected void RaiseMinAngleChanged(double refOldValue, double refNewValue)
        {
            if (this.MinAngleChanged != null)
            {
                this.MinAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MinAngle change
        /// </summary>
        protected virtual void HandleMinAngleChanged(double refOldValue, double refNewValue)
        {
            // The invariant is MinAngle <= MaxAngle. The defaults of -180 and 180 span the whole
            // authoring range, so at first only raising Min above Max, or lowering Max below Min,
            // triggers a clamp. For example, setting Max to -90 makes Min -90.
            ComputeMaxAngle();
        }

        /// <summary>
        /// MinAngle could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMinAngleChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MinAngle, result of maxAngle
        /// </summary>
        protected void ComputeMinAngle()
        {
            if (MaxAngle < MinAngle)
            {
                // This goes through the MinAngle setter, whose Handle method calls
                // ComputeMaxAngle, and that finds the values equal.
                MinAngle = MaxAngle;
            }
        }

        /// <summary>Event raised maxAngle has changed</summary>
        public event IFWPropertyChangedEventHandler<double> MaxAngleChanged;

        /// <summary>
        /// Gets or sets the maxAngle
        /// </summary>
        [IFWComposer(DisplayedName = "Max possible angle",
            Description = "Max possible angle",
            IsBrowsable = true,
            Category = "Display Animation")]
        [IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 10)]
        [IFWViewModelInterfaceProperty]
        public double MaxAngle
        {
            get
            {
                return this.m_refMaxAngle;
            }
            set
            {
                double refOldValue = this.m_refMaxAngle;
                // An equal value, compared with IFWMathHelper.Equal, is ignored. This ends the
                // mutual clamping with MinAngle.
                if (ValidateMaxAngleChange(refOldValue, value))
                {
                    this.m_refMaxAngle = value;

                    HandleMaxAngleChanged(refOldValue, this.m_refMaxAngle);
                    NotifyPropertyChanged("MaxAngle");
                    RaiseMaxAngleChanged(refOldValue, this.m_refMaxAngle);
                }
            }
        }

        /// <summary>
        /// RaiseMaxAngleChanged
        /// </summary>
        protected void RaiseMaxAngleChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxAngleChanged != null)
            {
                this.MaxAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles MaxAngle change
        /// </summary>
        protected virtual void HandleMaxAngleChanged(double refOldValue, double refNewValue)
        {
            // Lowering Max pulls Min down. Equal values give a single fixed rotation for every
            // item.
            ComputeMinAngle();
        }

        /// <summary>
        /// MaxAngle could be changed if new value parameter refRequestedValue is different
        /// </summary>
        protected virtual bool ValidateMaxAngleChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Computes a new value of the MaxAngle, result of minAngle
        /// </summary>
        protected void ComputeMaxAngle()
        {
            if (MinAngle > MaxAngle)
            {
                // The assignment goes through the MaxAngle setter, and the reverse check there
                // finds Min == Max.
                MaxAngle = MinAngle;
            }
        }

        /// <summary>
        /// Attribute for minAngle
        /// </summary>
        protected double m_refMinAngle = -180;

        /// <summary>
        /// Attribute for maxAngle
        /// </summary>
        protected double m_refMaxAngle = 180;

        #endregion min max angle

        #region Display Controls properties
        #region ShowControls

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool ShowControls
        {
            // The new keyword only hides the base member when the object is accessed through this
            // type, and here it carries IsBrowsable = false for authors. Code holding a base-class
            // reference still reaches the base property directly.
            get { return base.ShowControls; }
            set { base.ShowControls = value; }
        }
        #endregion show

        #region ShowCurtainShadows

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool ShowCurtainShadows
        {
            // This hides the base member only to mark it IsBrowsable = false. Reads and writes are
            // passed through to the base unchanged.
            get { return base.ShowCurtainShadows; }
            set { base.ShowCurtainShadows = value; }
        }
        #endregion

        #region IsDragDropEnabled

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool IsDragDropEnabled
        {
            get
            {
                // This is a pass-through that exists only to carry IsBrowsable = false, and the
                // base member stays in effect.
                return base.IsDragDropEnabled;
            }
            set
            {
                base.IsDragDropEnabled = value;
            }
        }
        #endregion isDragDropEnabled

        #region IsTapEnabled
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool IsTapEnabled
        {
            get
            {
                // This is a pass-through that exists only to carry IsBrowsable = false, and the
                // base member stays in effect.
                return base.IsTapEnabled;
            }
            set
            {
                base.IsTapEnabled = value;
            }
        }
        #endregion isTapEnabled

        #region ShowIcons
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool ShowIcons
        {
            // This hides the base member only to mark it IsBrowsable = false. The value is stored
            // by the base.
            get { return base.ShowIcons; }
            set { base.ShowIcons = value; }
        }
        #endregion showIcons

        #region IsItemsInteractionEnabled
        /// <summary>
        /// Gets or sets the IsItemsInteractionEnabled
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool IsItemsInteractionEnabled
        {
            get
            {
                // This is a pass-through that exists only to carry IsBrowsable = false, and the
                // value is stored by the base.
                return base.IsItemsInteractionEnabled;
            }
            set
            {
                base.IsItemsInteractionEnabled = value;
            }
        }
        #endregion IsInteractable
        #endregion Display Controls properties

        #region Value displaying properties

        #region ScrollBy

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new int ScrollBy
        {
            // This is a pass-through that exists only to carry IsBrowsable = false. The base
            // member still holds the value.
            get { return base.ScrollBy; }
            set { base.ScrollBy = value; }
        }
        #endregion scrollBy

        #region InitialScrollEffect

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool InitialScrollEffect
        {
            get { return base.InitialScrollEffect; }
            set { base.InitialScrollEffect = value; }
        }
        #endregion initialScrollEffect

        #region SoftMoveSpeed

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new double SoftMoveSpeed
        {
            get { return base.SoftMoveSpeed; }
            set { base.SoftMoveSpeed = value; }
        }
        #endregion softMoveSpeed

        #region Elasticity

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new double Elasticity
        {
            get { return base.Elasticity; }
            set { base.Elasticity = value; }
        }
        #endregion elasticity

        #region ResizeRatioForOpenedItem

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public double ResizeRatioForOpenedItem { get; set; }
        #endregion resizeRatioForOpenedItem
        #endregion Value displaying properties

        #region Control displaying properties

        #region DisplayThumbnails

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override bool DisplayThumbnails
        {
            // Unlike the hiding members above, this is a real override, so it also applies when
            // the object is reached through a base reference. The base behaviour is kept, and only
            // the browsable flag differs.
            get { return base.DisplayThumbnails; }
            set { base.DisplayThumbnails = value; }
        }
        #endregion displayThumbnails

        #region ShowFeedback
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override bool ShowFeedback
        {
            // This is an override, so the IsBrowsable = false attribute applies here while get and
            // set still defer entirely to the base.
            get { return base.ShowFeedback; }
            set { base.ShowFeedback = value; }
        }
        #endregion showFeedback
        #endregion Control displaying properties

        #region Graphic properties

        #region Controls style

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool ControlsFlat
        {
            get { return base.ControlsFlat; }
            set { base.ControlsFlat = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool ControlsShadow
        {
            get { return base.ControlsShadow; }
            set { base.ControlsShadow = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new double ControlsRadius
        {
            get { return base.ControlsRadius; }
            set { base.ControlsRadius = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new IFWColor ControlsFillColor
        {
            get { return base.ControlsFillColor; }
            set { base.ControlsFillColor = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new IFWColor ControlsOutlineColor
        {
            get { return base.ControlsOutlineColor; }
            set { base.ControlsOutlineColor = value; }
        }
        #endregion Controls style

        #region BackgroundColorString
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new bool BackgroundFlat
        {
            get { return base.BackgroundFlat; }
            set { base.BackgroundFlat = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new double BackgroundRadius
        {
            get { return base.BackgroundRadius; }
            set { base.BackgroundRadius = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new IFWColor BackgroundColor
        {
            get { return base.BackgroundColor; }
            set { base.BackgroundColor = value; }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public new IFWColor BackgroundOutlineColor
        {
            get { return base.BackgroundOutlineColor; }
            set { base.BackgroundOutlineColor = value; }
        }
        #endregion backgroundColorString
        #endregion Graphic properties

        #region SelectedIndex
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override int SelectedIndex
        {
            // This is an override that keeps the base getter and setter. It is hidden from authors
            // only through the attribute.
            get { return base.SelectedIndex; }
            set { base.SelectedIndex = value; }
        }
        #endregion SelectedIndex

        #region TreeEvents
        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override event IFWTreeEventHandler MovedToNext;

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override event IFWTreeEventHandler MovedToPrevious;

        /// <summary>
        /// IFWKenBurnsSlideShowCollectionViewVM specific ReachedIndex event
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Slide Show", SubCategory = " ", Family = " ", DisplayedName = "Reached index",
                 Description = "Raised when the index in parameter has been reached.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the index in parameter has been reached.")]
        public override event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            add
            {
                // Handlers are stored in the tree-event table under REACHED_INDEX rather than in a
                // delegate field. Whatever raises or routes that tree event reaches them directly,
                // matching RoutingMode Direct.
                AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }

            remove
            {
                // Removal uses the same key as add. A handler added under a different key would
                // not be removed here.
                RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
        }

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override event IFWTreeEventHandler Scrolled;

        /// <summary>
        /// This property does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override event IFWTreeEventHandler LastItemReached;
        #endregion TreeEvents
        #endregion
        #region Constructor
        /// <summary>
        /// IFWKenBurnsSlideShowCollectionViewVM default constructor
        /// </summary>
        public IFWKenBurnsSlideShowCollectionViewVM()
            : base()
        {
            // This goes through the hiding property above, which writes straight to
            // base.ShowControls, so controls start hidden for the slideshow.
            this.ShowControls = false;
            // All four colours are set to an all-zero ARGB value, which is fully transparent, so
            // no background or control chrome shows behind the slides even though these properties
            // are hidden from authors.
            this.BackgroundOutlineColor = new IFWColor("#00000000");
            this.BackgroundColor = new IFWColor("#00000000");
            this.ControlsOutlineColor = new IFWColor("#00000000");
            this.ControlsFillColor = new IFWColor("#00000000");
            // These setters run after base() has finished, so they override any defaults the base
            // constructor set.
            this.ControlsShadow = false;
        }
        #endregion

        #region Events handling
        /// <summary>
        /// Method called AFTER collection has been changed
        /// </summary>
        protected override void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            // This only passes through to the base, and is kept as an override point for reacting
            // to a new collection.
            base.HandleCollectionChanged(refOldValue, refNewValue);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override void OpenItem(
            [IFWComposer(DisplayedName = "Index")]
            [IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]int nIndex,
            [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "X")]
            double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Y")]
            double dY,
            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Orientation"),
            IFWComposerRangeConstraint(Min = 0.0, Max = 360.0, Precision = 1.0)]
            double dOrientation)
        {
            // This passes the call straight to the base with the same arguments. The attribute
            // hides it from authors but does not block calls made from code.
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }

        /// <summary>
        /// Does nothing in SlideShow
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override void CloseAllOpenedCollectionItems()
        {
            // This passes through to the base unchanged and is hidden from authors by the
            // attribute only.
            base.CloseAllOpenedCollectionItems();
        }

        #endregion
    }
    #endregion
}

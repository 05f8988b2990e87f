/*
 * Keeps the position, orientation, stacking order and background colour of a container that can be
 * freely placed and rotated, and exposes these values and a set of animated actions to the
 * attribute-driven composer and view-model interface. Each value setter runs the same sequence: a
 * virtual validation hook, the store, a virtual handle hook, NotifyPropertyChanged, then a typed
 * changed event carrying the old and new values. The animated actions build IFWDoubleAnimationTask
 * objects that target these properties by name and hand them to the task scheduler service
 * resolved through ServicesLocator. Position changes first raise StopInertiaRequested so that any
 * ongoing inertia stops before new values are written. The desired state also depends on the
 * nested view: the container reports a loading state while that view is missing or still loading,
 * and it re-evaluates its state whenever the view or the view's state changes.
 */
using System;
using SellaNex.Assets.Common;
using SellaNex.Assets.States;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.Containers.Containers.Events;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maths;
using SellaNex.Animations.Tweening;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Abstract base for scatter-style containers; subclasses adjust the behaviour by overriding
    /// the Validate*Change and Handle*Changed hooks rather than the property setters, and the
    /// public actions below form the interface family that this class implements.
    /// </summary>
    public abstract class IFWAbstractScatterViewContainerVM : IFWSizedContainerVM, ContainerFamilies.IIFWScatterViewContainerFamily
    {
        #region Position properties

        /// <summary>
        /// X position of the container.
        /// </summary>

        [IFWComposer(DisplayedName = "X", Category = "Position, size & orientation", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double X
        {
            get { return m_refX; }

            set
            {
                // The old value is captured before the field is overwritten so that both the hook
                // and the event get the true previous value.
                double refOldValue = m_refX;
                // ValidateXChange both filters and gates the update: by default it rejects a value
                // approximately equal to the current one, so setting X to the value it already
                // holds fires no notification and no event.
                if (ValidateXChange(refOldValue, value))
                {
                    m_refX = value;
                    // The hook runs before anyone is notified, so a subclass can react to the new
                    // X while outside observers still see nothing; the field already holds the new
                    // value at this point.
                    HandleXChanged(refOldValue, m_refX);
                    // The untyped notification comes first and the typed XChanged event follows
                    // it, so binding listeners are updated before handlers that need the old value
                    // as well.
                    NotifyPropertyChanged("X");
                    RaiseXChanged(refOldValue, m_refX);
                }
            }
        }

        /// <summary>
        /// Handlers receive both the previous and the new X; the event only fires for changes that
        /// passed ValidateXChange.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> XChanged;

        /// <summary>
        /// Kept protected so subclasses can raise XChanged themselves, for example after writing
        /// m_refX directly; when no handler is subscribed it does nothing.
        /// </summary>
        protected void RaiseXChanged(double refOldValue, double refNewValue)
        {
            if (XChanged != null)
            {
                XChanged.Invoke(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Y position of the container.
        /// </summary>

        [IFWShowHeader(true)]
        [Browsable(true)]
        [IFWComposer(DisplayedName = "Y", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        public virtual double Y
        {
            get { return m_refY; }
            set
            {
                // Same validate, store, hook, notify, raise sequence as X; a subclass overriding
                // ValidateYChange can reject or allow a change without touching this setter.
                double refOldValue = m_refY;
                if (ValidateYChange(refOldValue, value))
                {
                    m_refY = value;
                    HandleYChanged(refOldValue, m_refY);
                    NotifyPropertyChanged("Y");
                    RaiseYChanged(refOldValue, m_refY);
                }
            }
        }

        /// <summary>
        /// Carries the previous and the new Y for every change that ValidateYChange accepted.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> YChanged;

        /// <summary>
        /// Protected so subclasses can raise YChanged directly; it returns without doing anything
        /// when no handler is attached.
        /// </summary>
        protected void RaiseYChanged(double refOldValue, double refNewValue)
        {
            if (YChanged != null)
            {
                YChanged.Invoke(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Width of the container.
        /// </summary>

        [IFWComposer(DisplayedName = "Width", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public override double Width
        {
            // This override adds no behaviour beyond the base property; the code only uses it to
            // attach this class's composer and interface attributes, so any size rules stay in the
            // base class, including the minimum and maximum set in the constructor.
            get { return base.Width; }
            set
            {
                // The value goes through unchanged, so validation and clamping, if any, happen in
                // the base setter.
                base.Width = value;
            }
        }

        /// <summary>
        /// Height of the container.
        /// </summary>

        [IFWComposer(DisplayedName = "Height", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public override double Height
        {
            // Like Width, this only forwards to the base property so that the attributes above can
            // be attached to it here.
            get { return base.Height; }
            set
            {
                // The value is passed to the base setter unchanged.
                base.Height = value;
            }
        }

        /// <summary>
        /// Orientation of the container.
        /// </summary>

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Orientation", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double Orientation
        {
            get { return m_refOrientation; }
            set
            {
                // Orientation follows the same pattern as X and Y, and its default equality check
                // is approximate through IFWMathHelper.Equal.
                double refOldValue = m_refOrientation;
                // The setter does not wrap the angle to a range; RotateTo's composer range of -720
                // to 720 is metadata only, so a stored value such as 450 stays 450.
                if (ValidateOrientationChange(refOldValue, value))
                {
                    m_refOrientation = value;
                    HandleOrientationChanged(refOldValue, m_refOrientation);
                    NotifyPropertyChanged("Orientation");
                    RaiseOrientationChanged(refOldValue, m_refOrientation);
                }
            }
        }

        /// <summary>
        /// Handlers get the previous and the new angle for each accepted change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> OrientationChanged;

        /// <summary>
        /// Protected raiser for OrientationChanged; does nothing when no handler is subscribed.
        /// </summary>
        protected void RaiseOrientationChanged(double refOldValue, double refNewValue)
        {
            if (OrientationChanged != null)
            {
                OrientationChanged.Invoke(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #region Optional proerties (If not needed, it is not a problem)

        /// <summary>
        /// Unlike the properties above it, ZIndex carries none of the composer or view-model
        /// interface attributes.
        /// </summary>
        public int ZIndex
        {
            get { return m_nZIndex; }
            set
            {
                int refOldValue = m_nZIndex;
                // For an int the default validation is plain inequality, so assigning the current
                // index is a no-op.
                if (ValidateZIndexChange(refOldValue, value))
                {
                    m_nZIndex = value;
                    HandleZIndexChanged(refOldValue, m_nZIndex);
                    NotifyPropertyChanged("ZIndex");
                    RaiseZIndexChanged(refOldValue, m_nZIndex);
                }
            }
        }

        /// <summary>
        /// Carries the previous and the new stacking index for every accepted change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ZIndexChanged;

        /// <summary>
        /// Protected so subclasses can raise ZIndexChanged directly; it is silent when no handler
        /// is attached.
        /// </summary>
        protected void RaiseZIndexChanged(int refOldValue, int refNewValue)
        {
            if (ZIndexChanged != null)
            {
                ZIndexChanged.Invoke(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The composer entry is marked IsBrowsable=false while the standard Browsable attribute is
        /// true, so the value stays editable as a property but is not offered as a composer item.
        /// </summary>
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWComposer(DisplayedName = "Relative Z-Index", Category = "Position, size & orientation", IsBrowsable=false)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public IFWRelativeZIndex RelativeZIndex
        {
            get { return m_refRelativeZIndex; }
            set
            {
                IFWRelativeZIndex refOldValue = m_refRelativeZIndex;
                // RelativeZIndex has no virtual validation hook; only the inequality test here
                // decides whether to update, so a subclass cannot veto a change the way it can for
                // X or ZIndex.
                if (m_refRelativeZIndex != value)
                {
                    m_refRelativeZIndex = value;
                    HandleRelativeZIndexChanged(refOldValue, m_refRelativeZIndex);
                    NotifyPropertyChanged("RelativeZIndex");
                    RaiseRelativeZIndexChanged(refOldValue, m_refRelativeZIndex);
                }
            }
        }

        /// <summary>
        /// Raised with the previous and the new relative stacking value after the handle hook and
        /// the property notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWRelativeZIndex> RelativeZIndexChanged;

        /// <summary>
        /// Protected raiser; it returns without doing anything when no handler is subscribed.
        /// </summary>
        protected void RaiseRelativeZIndexChanged(IFWRelativeZIndex refOldValue, IFWRelativeZIndex refNewValue)
        {
            if (RelativeZIndexChanged != null)
            {
                RelativeZIndexChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWRelativeZIndex>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; override it to react to a new RelativeZIndex before listeners are
        /// notified.
        /// </summary>
        protected virtual void HandleRelativeZIndexChanged(IFWRelativeZIndex refOldValue, IFWRelativeZIndex refNewValue)
        {
        }

        /// <summary>
        /// Hidden from the composer through IsBrowsable=false but still exposed through the
        /// view-model interface attribute.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Background color", Category = "Appearance", IsBrowsable = false)]
        public IFWColor BackgroundColor
        {
            get { return m_refBackgroundColor; }
            set
            {
                IFWColor refOldValue = m_refBackgroundColor;
                // Change detection relies on the != operator of IFWColor, and there is no virtual
                // validation hook for this property.
                if (m_refBackgroundColor != value)
                {
                    m_refBackgroundColor = value;
                    HandleBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Handlers receive the previous and the new colour for each change that passed the
        /// inequality check.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; a subclass can override it to apply the new colour before observers
        /// are notified.
        /// </summary>
        protected virtual void HandleBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        protected IFWAbstractScatterViewContainerVM()
        {
            // The 50 by 50 minimum and the 4000 by 4000 maximum are written to the size limits
            // inherited from the sized base class.
            MinWidth = 50;
            MinHeight = 50;
            MaxWidth = 4000;
            MaxHeight = 4000;
        }

        #endregion

        #region Event properties

        /// <summary>
        /// Raised when the asset is shown.
        /// </summary>
        [IFWComposer(Category = "Visibility", Family = " ", SubCategory = "", DisplayedName = "Is shown", Description = "Raised when this asset has been shown.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset becomes visible.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public override event IFWTreeEventHandler Shown
        {
            // The handler is stored against ShownTreeEvent in the tree-event mechanism rather than
            // in a field, so it takes part in the Cascading routing declared in the attributes.
            add { AddTreeEventHandler(ShownTreeEvent, value); }
            remove { RemoveTreeEventHandler(ShownTreeEvent, value); }
        }

        /// <summary>
        /// Raised when the asset is hidden.
        /// </summary>
        [IFWComposer(Category = "Visibility", Family = " ", SubCategory = "", DisplayedName = "Is hidden", Description = "Raised when this asset has been hidden.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset is hidden.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public override event IFWTreeEventHandler Hidden
        {
            // Like Shown, Hidden handlers are stored against HiddenTreeEvent and routed through
            // the tree with cascading routing.
            add { AddTreeEventHandler(HiddenTreeEvent, value); }
            remove { RemoveTreeEventHandler(HiddenTreeEvent, value); }
        }

        /// <summary>
        /// Fired at the start of MoveTo, MoveRotateResize, AnimatedMoveTo and AnimatedMoveBy so
        /// that a listener can halt the container's inertia before new positions are applied.
        /// </summary>
        public event EventHandler StopInertiaRequested;
        protected void RaiseStopInertiaRequested()
        {
            if (StopInertiaRequested != null)
            {
                // The event arguments are passed as null, so handlers must not read properties
                // from the args parameter.
                StopInertiaRequested(this, null);
            }
        }

        /// <summary>
        /// Carries a target X, Y and duration in IFWMoveToRequestedEventArgs to whoever handles the
        /// movement.
        /// </summary>
        public event IFWMoveToRequestedEventHandler MoveToRequested;

        /// <summary>
        /// Protected raiser; dDuration is forwarded as given, with no conversion to ticks, and
        /// nothing happens when no handler is subscribed.
        /// </summary>
        protected void RaiseMoveToRequested(double dX, double dY, double dDuration)
        {
            if (MoveToRequested != null)
            {
                MoveToRequested(this, new IFWMoveToRequestedEventArgs(dX, dY, dDuration));
            }
        }

        #endregion


        #region Private and protected members

        /// <summary>
        /// X and Y start as NaN rather than 0, so a container whose position was never assigned can
        /// be told apart from one placed at the origin, for example with double.IsNaN(X).
        /// </summary>
        protected double m_refX = double.NaN;
        protected double m_refY = double.NaN;
        /// <summary>
        /// Orientation starts at 0 because it has no explicit initializer.
        /// </summary>
        protected double m_refOrientation;
        protected int m_nZIndex;
        /// <summary>
        /// New containers default to AboveInactiveItems unless a subclass or caller assigns another
        /// value.
        /// </summary>
        protected IFWRelativeZIndex m_refRelativeZIndex = IFWRelativeZIndex.AboveInactiveItems;
        /// <summary>
        /// Starts as the default of IFWColor, so no background colour is set until one is assigned.
        /// </summary>
        protected IFWColor m_refBackgroundColor;

        /// <summary>
        /// Subscribed to the nested view's StateChanged by HandleNestedViewChanged; each state
        /// change of that view makes this container recompute its own state.
        /// </summary>
        protected void OnNestedViewStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            UpdateState();
        }

        /// <summary>
        /// Keeps exactly one subscription to the current nested view, so the container's state
        /// follows that view and nothing else.
        /// </summary>
        protected override void HandleNestedViewChanged(IFWAbstractContainableViewVM refOldValue, IFWAbstractContainableViewVM refNewValue)
        {
            // The base handling runs first, before the state subscriptions are swapped and before
            // UpdateState is called.
            base.HandleNestedViewChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                // Detaching from the old view stops its later state changes from driving this
                // container; if the same view is passed as old and new, the -= then += still
                // leaves a single subscription.
                refOldValue.StateChanged -= OnNestedViewStateChanged;
            }

            if (refNewValue != null)
            {
                // The new view is not subscribed when it is null; ComputeDesiredState then reports
                // loading because NestedView is null.
                refNewValue.StateChanged += OnNestedViewStateChanged;
            }
            // The state is recomputed at once, so replacing the nested view takes effect without
            // waiting for that view to raise StateChanged.
            UpdateState();
        }

        /// <summary>
        /// Turns the base state into a loading state when the content is not ready; the container
        /// never reports nominal while its nested view is absent or loading.
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            IFWAbstractStateVM stateVM = base.ComputeDesiredState();

            // Only a nominal base state is overridden; any other state from the base, such as
            // loading, is returned as it is.
            if (stateVM is IFWNominalStateVM)
            {
                // Example: the base says nominal and the nested view is null, so the result is
                // loading; the base says nominal and the nested view is nominal, so the result
                // stays nominal.
                if (NestedView == null || NestedView.State is IFWLoadingStateVM)
                {
                    // A new loading state object is created on each call that meets this
                    // condition.
                    stateVM = new IFWLoadingStateVM(true);
                }
            }
            return stateVM;
        }

        /// <summary>
        /// Empty by default; runs after m_refX holds the new value and before
        /// NotifyPropertyChanged.
        /// </summary>
        protected virtual void HandleXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Return false to reject a requested X; the setter then leaves the field, hooks and events
        /// untouched.
        /// </summary>
        protected virtual bool ValidateXChange(double refOldValue, double refRequestedValue)
        {
            // The default accepts any value that IFWMathHelper.Equal does not consider equal to
            // the current one, so tiny floating-point differences are not reported as changes.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty by default; runs after m_refY is updated and before listeners are notified.
        /// </summary>
        protected virtual void HandleYChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Override point for vetoing Y changes; returning false makes the Y setter do nothing.
        /// </summary>
        protected virtual bool ValidateYChange(double refOldValue, double refRequestedValue)
        {
            // Same approximate-equality test as for X.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty by default; called with the old and new angle after the field is updated.
        /// </summary>
        protected virtual void HandleOrientationChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Return false to refuse a requested orientation; the default rejects only values
        /// approximately equal to the current one.
        /// </summary>
        protected virtual bool ValidateOrientationChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty by default; called with the old and new index after m_nZIndex is updated.
        /// </summary>
        protected virtual void HandleZIndexChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Override point for vetoing stacking index changes.
        /// </summary>
        protected virtual bool ValidateZIndexChange(int refOldValue, int refRequestedValue)
        {
            // Exact comparison is enough for integers, so only a different index passes.
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region IIFWScatterViewContainerFamily Members


        /// <summary>
        /// Immediate move with no animation, and it is hidden from the composer list through
        /// IsBrowsable=false; ShowAtLocation uses it to position the container.
        /// </summary>
        [IFWComposer(Category = "Container", Family = " ", SubCategory = " ", DisplayedName = "Move to", Description = "Move this asset to a specified location.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        public void MoveTo(
            [IFWComposer(DisplayedName = "X")]
                [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0d)]
                            double dX,
               [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0d)][IFWComposer(DisplayedName = "Y")]
                            double dY)
        {
            // Inertia is stopped before the writes, so a running inertia cannot overwrite the new
            // coordinates afterwards.
            RaiseStopInertiaRequested();
            // X and Y are set one after the other, each with its own validation and events, so an
            // XChanged handler sees the new X paired with the old Y.
            X = dX;
            Y = dY;
        }

        /// <summary>
        /// Animates position, size and angle together, each with the same duration, tweening and
        /// repeat settings; the ImpactedProperties list names the five properties the tasks target.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y", "Orientation", "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = " ", DisplayedName = "Move, resize & rotate", Description = "Move, resize and rotate this asset to a specified position, size and orientation.", IsBrowsable = true)]
        public void MoveRotateResize(
                    [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0d)]
                        [IFWComposer(DisplayedName = "X")]
                            double dX,
                    [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0d)]
                    [IFWComposer(DisplayedName = "Y")]
                            double dY,
                    [IFWViewModelInterfaceMethodArgument(Description = "Specified angle", DefaultValue = 0.0d)]
                        [IFWComposerRangeConstraint(Min = -720, Max = 720, Precision = 1.0)]
                        [IFWComposer(DisplayedName = "Angle")]
                            double dAngle,
                    [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Width")]
                            double dWidth,
                    [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Height")]
                            double dHeight,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // Inertia is stopped first so that it does not fight the animation over X and Y.
            RaiseStopInertiaRequested();
            // All tasks are added between StartBatchTasksRegistrations and
            // StopBatchTasksRegistrations, so the scheduler receives the five animations as one
            // batch; the stop call must follow the last AddTask.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The property is named as a string and the combiner is null, so dX is the absolute
            // end value; the duration becomes ticks, where 0.5 seconds is 5,000,000 ticks of 100
            // nanoseconds, and the delay before repeat is converted the same way.
            IFWDoubleAnimationTask animatedMoveXTask = new IFWDoubleAnimationTask(0, this, "X", dX, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            IFWDoubleAnimationTask animatedMoveYTask = new IFWDoubleAnimationTask(0, this, "Y", dY, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            // Width and Height are animated through their property names as well, so each step
            // goes through the base setters and any size limits they apply.
            IFWDoubleAnimationTask animatedResizeWidthTask = new IFWDoubleAnimationTask(0, this, "Width", dWidth, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            IFWDoubleAnimationTask animatedResizeHeightTask = new IFWDoubleAnimationTask(0, this, "Height", dHeight, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            // The angle target is absolute, so animating from 30 to 390 covers the full 360
            // degrees rather than taking the shorter path.
            IFWDoubleAnimationTask animatedRotateTask = new IFWDoubleAnimationTask(0, this, "Orientation", dAngle, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);

            // The scheduler service is resolved again for each call; all calls must reach the same
            // scheduler for the batch bracketing to group the tasks.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveXTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveYTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedResizeWidthTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedResizeHeightTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedRotateTask);

            // Closes the batch opened above; leaving it out would keep the scheduler in
            // batch-registration mode.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        /// <summary>
        /// Animated counterpart of MoveTo: it stops inertia and schedules one X task and one Y task
        /// in a single batch, both with absolute targets.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Position", DisplayedName = "Move to", Description = "Move this asset to a specified location.", IsBrowsable = true)]
        public void AnimatedMoveTo(
                    [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0d)]
                        [IFWComposer(DisplayedName = "X")]
                        double dX,
                    [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0d)]
                    [IFWComposer(DisplayedName = "Y")]
                        double dY,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        bool bResetAtEnd)
        {
            RaiseStopInertiaRequested();
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // A null combiner makes dX and dY the final coordinates; with the default 0.5 second
            // duration both tasks run for 5,000,000 ticks.
            IFWDoubleAnimationTask animatedMoveXTask = new IFWDoubleAnimationTask(0, this, "X", dX, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            IFWDoubleAnimationTask animatedMoveYTask = new IFWDoubleAnimationTask(0, this, "Y", dY, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);

            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveXTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveYTask);

            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        /// <summary>
        /// Relative move: dX and dY are offsets that the tasks add to the current position instead
        /// of absolute targets.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Move this asset by a given offset.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Position", DisplayedName = "Move by", Description = "Move this asset by a given offset.", IsBrowsable = true)]
        public void AnimatedMoveBy(
                    [IFWViewModelInterfaceMethodArgument(Description = "X offset", DefaultValue = 0d)]
                        [IFWComposer(DisplayedName = "X offset")]
                        double dX,
                   [IFWViewModelInterfaceMethodArgument(Description = "Y offset", DefaultValue = 0d)]
                        [IFWComposer(DisplayedName = "Y offset")]
                        double dY,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        bool bResetAtEnd)
        {
            RaiseStopInertiaRequested();
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The combiner returns start plus offset; for a task whose start value is X equal to
            // 100 and an offset of 30, it yields an end value of 130.
            IFWDoubleAnimationTask animatedMoveXTask = new IFWDoubleAnimationTask(0, this, "X", dX, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (double dStartValue, double dOffset) => dStartValue + dOffset, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            IFWDoubleAnimationTask animatedMoveYTask = new IFWDoubleAnimationTask(0, this, "Y", dY, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (double dStartValue, double dOffset) => dStartValue + dOffset, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);

            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveXTask);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedMoveYTask);

            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        /// <summary>
        /// Unlike the move actions, it raises no StopInertiaRequested and does not open a task
        /// batch; a single Orientation task is added directly.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Rotate this asset to a specified orientation.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Orientation" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Orientation", DisplayedName = "Rotate to", Description = "Rotate this asset to a specified orientation.", IsBrowsable = true)]
        public void RotateTo(
                    [IFWViewModelInterfaceMethodArgument(Description = "Specified angle", DefaultValue = 0.0d)]
                        [IFWComposerRangeConstraint(Min = -720, Max = 720, Precision = 1.0)]
                        [IFWComposer(DisplayedName = "Angle")]
                            double dAngle,
                   [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // Absolute angle target with a null combiner; the -720 to 720 range in the attribute
            // is composer metadata and is not checked here.
            IFWDoubleAnimationTask animatedRotateTask = new IFWDoubleAnimationTask(0, this, "Orientation", dAngle, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedRotateTask);
        }

        /// <summary>
        /// Relative rotation: dAngle is added to the current orientation, and, as in RotateTo,
        /// there is no inertia stop and no batch.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Rotate this asset by a given angle.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Orientation" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Orientation", DisplayedName = "Rotate by", Description = "Rotate this asset by a given angle.", IsBrowsable = true)]
        public void RotateBy(
                    [IFWViewModelInterfaceMethodArgument(Description = "Specified angle offset", DefaultValue = 0.0d)]
                        [IFWComposerRangeConstraint(Min = -360, Max = 360, Precision = 1.0)]
                        [IFWComposer(DisplayedName = "Angle offset")]
                            double dAngle,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // The combiner adds the offset to the start value, so an orientation of 45 with an
            // offset of 90 yields an end value of 135.
            IFWDoubleAnimationTask animatedRotateTask = new IFWDoubleAnimationTask(0, this, "Orientation", dAngle, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (double dStartValue, double dOffset) => dStartValue + dOffset, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animatedRotateTask);
        }

        /// <summary>
        /// Places the container at a point and then makes it visible, with the visibility animation
        /// chosen by animationType.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Show this asset centered at a specified location with or without animation.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y", "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", Family = " ", SubCategory = "Visibility", DisplayedName = "Show at location", Description = "Show this asset centered at a specified location with or without animation.", IsBrowsable = true)]
        public void ShowAtLocation(
                        [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0d)]
                            [IFWComposer(DisplayedName = "X")]
                            double dX,
                        [IFWComposer(DisplayedName = "Y")]
                        [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0d)]
                            double dY,
                        [IFWComposer(DisplayedName = "Animation type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
                            IFWVisibilityAnimationType animationType,
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                            double dDuration,
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                            IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                            long nRunningCount,
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                            double dDelayBeforeRepeat,
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                            bool bResetAtEnd)
        {
            // The closing step is skipped when both coordinates are already within 0.1 of the
            // target as IFWMathHelper.Equal measures it; for example X of 100 and dX of 100.05
            // count as the same place, while dX of 101 triggers it.
            if (!IFWMathHelper.Equal(dX, X, 0.1) || !IFWMathHelper.Equal(dY, Y, 0.1))
            {
                // OpeningState becomes Closed before the move, so the container does not appear to
                // travel open to the new location.
                OpeningState = IFWClosableState.Closed;
            }
            // MoveTo stops inertia and sets X and Y immediately, so the position is final before
            // Show starts.
            MoveTo(dX, dY);
            // The caller's bResetAtEnd is not forwarded; the show animation is always started with
            // false.
            Show(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, false);
        }

        /// <summary>
        /// Only forwards to the base ScaleBy; the override exists here to carry the composer and
        /// interface attributes, and the 0.5 to 10 factor range is metadata, not a check.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scale this asset by a specified factor.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Size", DisplayedName = "Resize by factor", Description = "Resize this asset by a specified factor.", IsBrowsable = true)]
        public override void ScaleBy(
                    [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0.5, Max = 10.0, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Scale factor")]
                            double dScaleFactor,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // All parameters are passed through unchanged to the sized base class.
            base.ScaleBy(dScaleFactor, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Forwarding override of ScaleTo that attaches this class's attributes; the factor range
        /// in the attribute is not enforced by this code.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scale this asset to a specified factor.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Size", DisplayedName = "Resize to factor", Description = "Resize this asset to a specified factor.", IsBrowsable = true)]
        public override void ScaleTo(
                    [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0.5, Max = 10.0, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Scale factor")]
                            double dScaleFactor,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // Parameters reach the base implementation unchanged.
            base.ScaleTo(dScaleFactor, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Forwarding override of Resize; the 0 to 10000 range attributes describe the composer
        /// inputs only, while any clamping happens in the base setters, using the minimum and
        /// maximum set in the constructor.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Resize this asset.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", Family = " ", SubCategory = "Size", DisplayedName = "Set size", Description = "Set the size of this asset.", IsBrowsable = true)]
        public override void Resize(
                    [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Width")]
                            double dWidth,
                    [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 1d)]
                        [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
                        [IFWComposer(DisplayedName = "Height")]
                            double dHeight,
                    [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                            double dDuration,
                    [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            IFWTweeningTypes eTweeningTypes,
                    [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                            long nRunningCount,
                    [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                    [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                            double dDelayBeforeRepeat,
                    [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                            bool bResetAtEnd)
        {
            // Width and height, timing and repeat settings are handed to the base Resize as
            // received.
            base.Resize(dWidth, dHeight, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Forwarding override of Show that exposes it under the Visibility subcategory;
        /// ShowAtLocation calls this method after positioning the container.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Show this asset with or without animation.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", Family = " ", SubCategory = "Visibility", DisplayedName = "Show", Description = "Show this asset with or without animation.", IsBrowsable = true)]
        public override void Show(
                        [IFWComposer(DisplayedName = "Animation type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
                            IFWVisibilityAnimationType animationType,
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                            double dDuration,
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                            IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                            long nRunningCount,
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                            double dDelayBeforeRepeat,
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                            bool bResetAtEnd)
        {
            // Everything, including bResetAtEnd, goes to the base Show unchanged.
            base.Show(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Forwarding override of ToggleVisibility; deciding whether to show or hide is left to the
        /// base class.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Show this asset if hidden, hide it if shown.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", Family = " ", SubCategory = "Visibility", DisplayedName = "Toggle Visibility", Description = "Show this asset if hidden, hide it if shown.", IsBrowsable = true)]
        public override void ToggleVisibility(
                        [IFWComposer(DisplayedName = "Animation type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
                            IFWVisibilityAnimationType animationType,
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                            double dDuration,
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                            IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                            long nRunningCount,
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                            double dDelayBeforeRepeat,
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                            bool bResetAtEnd)
        {
            // Parameters are passed through to the base implementation without changes.
            base.ToggleVisibility(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Forwarding override of Hide that attaches this class's composer and interface
        /// attributes.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Hide this asset with or without animation.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", Family = " ", SubCategory = "Visibility", DisplayedName = "Hide", Description = "Hide this asset with or without animation.", IsBrowsable = true)]
        public override void Hide(
                        [IFWComposer(DisplayedName = "Animation type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
                            IFWVisibilityAnimationType animationType,
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                            double dDuration,
                        [IFWComposer(DisplayedName = "Tweening type")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                            IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                            long nRunningCount,
                        [IFWComposer(DisplayedName = "Repeat behavior")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                            IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWComposer(DisplayedName = "Delay before repeat")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                            double dDelayBeforeRepeat,
                        [IFWComposer(DisplayedName = "Reset at end")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                            bool bResetAtEnd)
        {
            // The base Hide receives all arguments as given.
            base.Hide(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }
        #endregion
    }
}

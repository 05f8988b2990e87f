/*
 * Turns one design action's timing arguments (delay, duration, running count, delay before repeat,
 * repeat behavior, reset at end) into timeline values: a time position, a duration, a total
 * duration and a list of repeated segments, one for each run after the first. When the timeline
 * edits the time position or the duration, the change is written back into the delay or duration
 * argument inside an undo recording. Argument value changes in turn call UpdateActionArguments,
 * which rebuilds the timeline values. The inherited ignore flags stop this loop from running back
 * on itself. Selection is mirrored from the action and pushed to the repeated segments, and a
 * vertical margin is derived from Order and VerticalOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility;
using SellaNex.Animations;
using SellaNex.SystemCore;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// TimePosition, Duration, TotalDuration, RunningCount, RepeatDelay and the two ignore flags
    /// are not declared here, so they come from AbstractActionTimelineVM, whose change handlers
    /// this class overrides.
    /// </summary>
    public class ActionTimelineVM : AbstractActionTimelineVM
    {
        /// <summary>
        /// Layout constants for UpdateMargin in WPF layout units: each row takes one thumb height
        /// plus one margin, so 30 units of vertical pitch.
        /// </summary>
        private const double THUMB_HEIGHT = 21;
        private const double TOP_MARGIN = 0;
        private const double THUMB_MARGIN = 9; // default margin between two thumbs

        /// <summary>
        /// Arguments of the current action, looked up by role in HandleActionChanged. Each one that
        /// exists has OnArgumentValueChanged hooked to it, and a null field means the action has no
        /// argument with that role.
        /// </summary>
        private DesignActionArgumentVM m_refResetAtEndArgument;
        private DesignActionArgumentVM m_refDurationArgument;
        private DesignActionArgumentVM m_reDelayArgument;
        private DesignActionArgumentVM m_reRunningCountArgument;
        private DesignActionArgumentVM m_refRepeatDelayArgument;
        private DesignActionArgumentVM m_refRepeatBehaviorArgument;

        #region properties

        protected DesignActionVM m_refAction;
        /// <summary>
        /// The setter stores the value first, then runs HandleActionChanged, which reads
        /// this.Action, then notifies, and only then raises ActionChanged. Listeners therefore see
        /// fully rebuilt argument state.
        /// </summary>
        public DesignActionVM Action
        {
            get { return this.m_refAction; }
            set
            {
                var refOldValue = this.m_refAction;
                if (this.m_refAction != value)
                {
                    this.m_refAction = value;
                    HandleActionChanged(refOldValue, this.m_refAction);
                    this.NotifyPropertyChanged("Action");

                    RaiseActionChanged(refOldValue, this.m_refAction);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (this.ActionChanged != null)
            {
                this.ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }

        private bool m_refHasActionInfo;
        /// <summary>
        /// Set only by UpdateDesignInfos. It is true when the action and its definition exist and
        /// the action's Infos is not null.
        /// </summary>
        public bool HasActionInfo
        {
            get { return this.m_refHasActionInfo; }
            protected set { this.m_refHasActionInfo = value; this.NotifyPropertyChanged("HasActionInfo"); }
        }

        private string m_refActionInfo;
        public string ActionInfo
        {
            get { return this.m_refActionInfo; }
            protected set { this.m_refActionInfo = value; this.NotifyPropertyChanged("ActionInfo"); }
        }

        private string m_refActionIcon;
        public string ActionIcon
        {
            get { return this.m_refActionIcon; }
            protected set { this.m_refActionIcon = value; this.NotifyPropertyChanged("ActionIcon"); }
        }

        private string m_refTargetIcon;
        public string TargetIcon
        {
            get { return this.m_refTargetIcon; }
            protected set { this.m_refTargetIcon = value; this.NotifyPropertyChanged("TargetIcon"); }
        }

        protected int m_refOrder = -1;
        /// <summary>
        /// Starts at -1, which is not a real row. Each change recomputes Margin through
        /// HandleOrderChanged.
        /// </summary>
        public int Order
        {
            get { return this.m_refOrder; }
            set
            {
                var refOldValue = this.m_refOrder;
                if (this.m_refOrder != value)
                {
                    this.m_refOrder = value;
                    HandleOrderChanged(refOldValue, this.m_refOrder);
                    this.NotifyPropertyChanged("Order");
                }
            }
        }
        protected virtual void HandleOrderChanged(int refOldValue, int refNewValue)
        {
            UpdateMargin();
        }

        protected double m_refVerticalOffset;
        /// <summary>
        /// Scroll offset subtracted from the computed top margin, so a change moves the row without
        /// changing Order.
        /// </summary>
        public double VerticalOffset
        {
            get { return this.m_refVerticalOffset; }
            set
            {
                var refOldValue = this.m_refVerticalOffset;
                if (this.m_refVerticalOffset != value)
                {
                    this.m_refVerticalOffset = value;
                    HandleVerticalOffsetChanged(refOldValue, this.m_refVerticalOffset);
                    this.NotifyPropertyChanged("VerticalOffset");
                }
            }
        }
        protected virtual void HandleVerticalOffsetChanged(double refOldValue, double refNewValue)
        {
            UpdateMargin();
        }

        protected Thickness m_refMargin;
        /// <summary>
        /// Computed by UpdateMargin. Only the top component is ever non-zero.
        /// </summary>
        public Thickness Margin
        {
            get { return this.m_refMargin; }
            set
            {
                if (this.m_refMargin != value)
                {
                    this.m_refMargin = value;
                    this.NotifyPropertyChanged("Margin");
                }
            }
        }

        protected IFWObservableCollection<RepeatedAction> m_refRepeatedActions;
        /// <summary>
        /// One item for each run after the first, so a RunningCount of 4 gives 3 items.
        /// UpdateActionArguments sets it to null when RunningCount is 1 or less.
        /// </summary>
        public IFWObservableCollection<RepeatedAction> RepeatedActions
        {
            get { return this.m_refRepeatedActions; }
            set { if (this.m_refRepeatedActions != value) { this.m_refRepeatedActions = value; this.NotifyPropertyChanged("RepeatedActions"); } }
        }

        protected bool m_refIsAutoReverse;
        public bool IsAutoReverse
        {
            get { return this.m_refIsAutoReverse; }
            set
            {
                if (this.m_refIsAutoReverse != value)
                {
                    this.m_refIsAutoReverse = value;
                    this.NotifyPropertyChanged("IsAutoReverse");
                }
            }
        }

        protected bool m_refIsSelected;
        /// <summary>
        /// Usually driven by the action's own IsSelectedChanged through OnActionIsSelectedChanged.
        /// The repeated segments are updated before the notification and the event fire.
        /// </summary>
        public bool IsSelected
        {
            get { return this.m_refIsSelected; }
            set
            {
                var refOldValue = this.m_refIsSelected;
                if (this.m_refIsSelected != value)
                {
                    this.m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, this.m_refIsSelected);
                    this.NotifyPropertyChanged("IsSelected");
                    

                    RaiseIsSelectedChanged(refOldValue, this.m_refIsSelected);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsSelectedChanged != null)
            {
                this.IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Keeps every repeated segment's selection equal to this row's, so the whole run of an
        /// action highlights together.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.RepeatedActions != null)
            {
                foreach (var refRepeated in this.RepeatedActions)
                {
                    refRepeated.IsSelected = refNewValue;
                }
            }

        }

        protected bool m_refIsPonctual;
        /// <summary>
        /// True when the action has no duration argument, or when its explicit duration is zero or
        /// less. In that case TotalDuration is forced to one second.
        /// </summary>
        public bool IsPonctual
        {
            get { return this.m_refIsPonctual; }
            set
            {
                if (this.m_refIsPonctual != value)
                {
                    this.m_refIsPonctual = value;
                    this.NotifyPropertyChanged("IsPonctual");
                }
            }
        }

        protected bool m_refResetAtEnd;
        public bool ResetAtEnd
        {
            get { return this.m_refResetAtEnd; }
            set
            {
                if (this.m_refResetAtEnd != value)
                {
                    this.m_refResetAtEnd = value;
                    this.NotifyPropertyChanged("ResetAtEnd");                    
                }
            }
        }

        protected bool m_refResetAtEndAndAutoReverse;
        /// <summary>
        /// Despite its name, this is true only when ResetAtEnd is set and IsAutoReverse is not. It
        /// is recomputed on every UpdateActionArguments.
        /// </summary>
        public bool ResetAtEndAndAutoReverse
        {
            get { return this.m_refResetAtEndAndAutoReverse; }
            set
            {
                if (this.m_refResetAtEndAndAutoReverse != value)
                {
                    this.m_refResetAtEndAndAutoReverse = value;
                    this.NotifyPropertyChanged("ResetAtEndAndAutoReverse");                    
                }
            }
        }

        protected IFWDelegateCommand m_refSelectActionCommand;
        public IFWDelegateCommand SelectActionCommand
        {
            get { return this.m_refSelectActionCommand; }
            set { if (this.m_refSelectActionCommand != value) { this.m_refSelectActionCommand = value; this.NotifyPropertyChanged("SelectActionCommand"); } }
        }

        #endregion

        #region events

        /// <summary>
        /// Raised only by SelectActionCommand. The row does not change IsSelected itself, so the
        /// listener decides what selecting means.
        /// </summary>
        public event EventHandler SelectionRequested;
        protected void RaiseSelectionRequested()
        {
            if (this.SelectionRequested != null)
            {
                this.SelectionRequested(this, new EventArgs());
            }
        }

        public event EventHandler Changed;
        protected void RaiseChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this, new EventArgs());
            }
        }

        #endregion

        #region ctors

        /// <summary>
        /// The command has no CanExecute handler here, so it only forwards to SelectionRequested.
        /// </summary>
        public ActionTimelineVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refModel)
            : base(refServicesLocator, refModel)
        {
            this.SelectActionCommand = new IFWDelegateCommand(ExecuteSelectAction);
        }

        #endregion

        #region methods

        protected void ExecuteSelectAction(object objParam)
        {
            RaiseSelectionRequested();
        }

        /// <summary>
        /// Runs when the timeline moves the row. It is skipped while UpdateActionArguments writes
        /// TimePosition itself, which would otherwise write the delay straight back and fire
        /// ValueChanged again.
        /// </summary>
        protected override void HandleTimePositionChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if (!m_bIgnoreTimePositionChanges)
            {
                // The delay is the offset from the timeline reference date in seconds; a position
                // 2.5 s after the reference stores a delay of 2.5.
                var diff = refNewValue.Subtract(ActionsTimelineEditionVM.TIMELINE_DATE_REFERENCE);
                double newDelay = diff.TotalSeconds;

                // If a recording is already open, as during a drag that spans several changes,
                // this edit joins it instead of starting a separate undo step.
                bool bHasStartMove = UndoHelper.IsRecordingAction(ServicesLocator);

                if (!bHasStartMove)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Update action delay");
                }

                // Setting the value raises the argument's ValueChanged, so UpdateActionArguments
                // runs and rebuilds TotalDuration and the repeated segments from the new delay.
                this.m_reDelayArgument.SetValue(new DesignExplicityValueVM(newDelay));

                // The recording is stopped only if this handler opened it; one that was already
                // running is left to its owner.
                if (!bHasStartMove && UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
     
            }
        }
        
        /// <summary>
        /// Mirrors HandleTimePositionChanged for the duration argument. UpdateActionArguments
        /// raises m_bIgnoreDurationChanges while it assigns Duration, so this handler ignores those
        /// assignments.
        /// </summary>
        protected override void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (!m_bIgnoreDurationChanges)
            {
                var newDuration = refNewValue.TotalSeconds;

                bool bHasStartMove = UndoHelper.IsRecordingAction(ServicesLocator);

                if (!bHasStartMove)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Update action animation duration");
                }

                // Writing the argument triggers OnArgumentValueChanged, which recomputes
                // TotalDuration, IsPonctual and the repeated segments from the new duration.
                this.m_refDurationArgument.SetValue(new DesignExplicityValueVM(newDuration));

                if (!bHasStartMove && UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// The icons and info text come from the action, so they are refreshed whenever the
        /// composite changes, after the base class has handled the switch.
        /// </summary>
        protected override void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            base.HandleDesignCompositeChanged(refOldValue, refNewValue);

            UpdateDesignInfos();
        }


        /// <summary>
        /// Swaps the cached argument fields and their ValueChanged hooks from the old action to the
        /// new one, then rebuilds every timing value. When the new action is null, the fields still
        /// reference the old arguments, but their handlers have been removed.
        /// </summary>
        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Runs first because the field already holds the new action, so the icons and info
            // reflect refNewValue even when it is null.
            UpdateDesignInfos();

            // Handlers of the old action are unhooked whenever the action changes, including a
            // switch straight to another action.
            if (refOldValue != null)
            {
                // unregister arguments
                if (this.m_refResetAtEndArgument != null)
                {
                    this.m_refResetAtEndArgument.ValueChanged -= OnArgumentValueChanged;
                }
                if (this.m_refDurationArgument != null)
                {
                    this.m_refDurationArgument.ValueChanged -= OnArgumentValueChanged;
                }
                if (this.m_reDelayArgument != null)
                {
                    this.m_reDelayArgument.ValueChanged -= OnArgumentValueChanged;
                }
                if (this.m_reRunningCountArgument != null)
                {
                    this.m_reRunningCountArgument.ValueChanged -= OnArgumentValueChanged;
                }
                if (this.m_refRepeatDelayArgument != null)
                {
                    this.m_refRepeatDelayArgument.ValueChanged -= OnArgumentValueChanged;
                }
                if (this.m_refRepeatBehaviorArgument != null)
                {
                    this.m_refRepeatBehaviorArgument.ValueChanged -= OnArgumentValueChanged;
                }

                refOldValue.IsSelectedChanged -= OnActionIsSelectedChanged;
            }

            if (refNewValue != null)
            {
                // Each role is matched with FirstOrDefault, so if an action has two arguments with
                // the same role, only the first is tracked.
                this.m_refResetAtEndArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eResetAtEnd).FirstOrDefault();
                if (this.m_refResetAtEndArgument != null)
                {
                    this.m_refResetAtEndArgument.ValueChanged += OnArgumentValueChanged;
                }

                this.m_refDurationArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDuration).FirstOrDefault();
                // A first guess at IsPonctual from whether a duration argument exists.
                // UpdateActionArguments may still override it from the actual duration value.
                if (this.m_refDurationArgument != null)
                {
                    this.m_refDurationArgument.ValueChanged += OnArgumentValueChanged;
                    this.IsPonctual = false;                       
                }
                else
                {                    
                    this.IsPonctual = true;
                }                

                this.m_reDelayArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDelay).FirstOrDefault();
                if (this.m_reDelayArgument != null)
                {
                    this.m_reDelayArgument.ValueChanged += OnArgumentValueChanged;
                }

                this.m_reRunningCountArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRunningCount).FirstOrDefault();
                if (this.m_reRunningCountArgument != null)
                {
                    this.m_reRunningCountArgument.ValueChanged += OnArgumentValueChanged;
                }

                this.m_refRepeatDelayArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDelayBeforeRepeat).FirstOrDefault();
                if (this.m_refRepeatDelayArgument != null)
                {
                    this.m_refRepeatDelayArgument.ValueChanged += OnArgumentValueChanged;
                }

                this.m_refRepeatBehaviorArgument = refNewValue.Arguments.Where(item => (item.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRepeatBehavior).FirstOrDefault();
                if (this.m_refRepeatBehaviorArgument != null)
                {
                    this.m_refRepeatBehaviorArgument.ValueChanged += OnArgumentValueChanged;
                }

                // Runs after all six fields are assigned, because it reads several of them
                // together; RunningCount, for example, only matters when a positive duration
                // exists.
                UpdateActionArguments();

                // Taken from the action before subscribing, so the row starts in step with the
                // action. This also updates the repeated segments through HandleIsSelectedChanged.
                IsSelected = refNewValue.IsSelected;
                refNewValue.IsSelectedChanged += OnActionIsSelectedChanged;
            }
        }

        /// <summary>
        /// Keeps IsSelected equal to the action's selection. Because the setter compares values, a
        /// repeated value does not raise IsSelectedChanged again.
        /// </summary>
        private void OnActionIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsSelected = args.NewValue;
        }

        /// <summary>
        /// Any timing argument change triggers a full recompute, since TotalDuration and the
        /// repeated segments depend on several arguments at once.
        /// </summary>
        private void OnArgumentValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateActionArguments();
        }

        /// <summary>
        /// The row's top is Order times 30 minus VerticalOffset. Order 2 with VerticalOffset 10
        /// gives (1 × 30) + 21 + 0 + 9 − 10 = 50, and Order 0 gives −VerticalOffset. The initial
        /// Order of −1 takes the second branch and gives −30 − VerticalOffset.
        /// </summary>
        private void UpdateMargin()
        {
            if (this.Order == 0)
            {
                this.Margin = new Thickness(0, TOP_MARGIN - this.VerticalOffset, 0, 0);
            }
            else
            {
                this.Margin = new Thickness(0,
                                            ((this.Order - 1) * (THUMB_HEIGHT + THUMB_MARGIN) +
                                            THUMB_HEIGHT +
                                            TOP_MARGIN +
                                            THUMB_MARGIN) - this.VerticalOffset,
                                            0, 0);
            }
        }

        /// <summary>
        /// Reads each tracked argument that holds an explicit value and derives IsAutoReverse,
        /// ResetAtEnd, RepeatDelay, Duration, RunningCount, TotalDuration, IsPonctual, TimePosition
        /// and the repeated segments. Arguments that are missing or not explicit leave the matching
        /// property at its previous value, except RepeatDelay, which falls back to zero.
        /// </summary>
        protected void UpdateActionArguments()
        {
            // Raised before Duration is assigned below, so HandleDurationChanged does not write
            // the value back into the argument. It is lowered again only inside the
            // duration-argument branch.
            this.m_bIgnoreDurationChanges = true;

            double delay = 0;
            double loopDelay = 0;
            double duration = 0;

            if (this.m_refRepeatBehaviorArgument != null)
            {
                if (this.m_refRepeatBehaviorArgument.Value is DesignExplicityValueVM)
                {
                    // The explicit value is cast straight to the repeat behavior enum; only
                    // eAutoReverse turns IsAutoReverse on.
                    IFWAnimationRepeatBehaviors repeatBehavior = (IFWAnimationRepeatBehaviors)(this.m_refRepeatBehaviorArgument.Value as DesignExplicityValueVM).ExplicitValue;

                    if(repeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse)
                        this.IsAutoReverse = true;
                    else
                        this.IsAutoReverse = false;                        
                }
            }

            if (this.m_refResetAtEndArgument != null)
            {
                if (this.m_refResetAtEndArgument.Value is DesignExplicityValueVM)
                {
                    // The value goes through ToString and Boolean.Parse, so it must read as "True"
                    // or "False" in any letter case, or parsing throws.
                    bool resetAtEnd = Boolean.Parse((this.m_refResetAtEndArgument.Value as DesignExplicityValueVM).ExplicitValue.ToString());

                    this.ResetAtEnd  = resetAtEnd;
                }
            }

            // Uses ResetAtEnd and IsAutoReverse as just computed, or their previous values when
            // the arguments were absent.
            this.ResetAtEndAndAutoReverse = this.ResetAtEnd && !this.IsAutoReverse;

            if (this.m_refRepeatDelayArgument != null)
            {
                if (this.m_refRepeatDelayArgument.Value is DesignExplicityValueVM)
                {
                    loopDelay = Convert.ToDouble((this.m_refRepeatDelayArgument.Value as DesignExplicityValueVM).ExplicitValue);
                }

                // Assigned even when the argument is not explicit, which resets RepeatDelay to
                // zero. loopDelay keeps that value for the total-duration and segment math below.
                this.RepeatDelay = TimeSpan.FromSeconds(loopDelay);
            }

            if (this.m_refDurationArgument != null)
            {
                if (this.m_refDurationArgument.Value is DesignExplicityValueVM)
                {
                    duration = Double.Parse((this.m_refDurationArgument.Value as DesignExplicityValueVM).ExplicitValue.ToString());

                    this.Duration = TimeSpan.FromSeconds(duration);

                    if (duration > 0)
                    {
                        if (this.m_reRunningCountArgument != null)
                        {
                            if (this.m_reRunningCountArgument.Value is DesignExplicityValueVM)
                            {
                                // The running count is clamped to at least 1, so zero or negative
                                // counts behave as a single run.
                                this.RunningCount = Math.Max(1, Int64.Parse((this.m_reRunningCountArgument.Value as DesignExplicityValueVM).ExplicitValue.ToString()));
                            }

                            // Counts 2 through 99 get the full formula. Over 100, the count is
                            // clamped to 100 and the total becomes a flat 100 s. A count of
                            // exactly 100, or of 1, falls to the last branch and gets a single
                            // duration.
                            if (RunningCount > 1 && RunningCount < 100)
                            {
                                if (!this.IsAutoReverse)
                                {
                                    // One run plus (RunningCount − 1) repeats and as many repeat
                                    // delays. Duration 2 s, count 3 and repeat delay 0.5 s give 2
                                    // + 4 + 1 = 7 s.
                                    this.TotalDuration = TimeSpan.FromSeconds((duration) + ((RunningCount - 1) * duration) + loopDelay * (RunningCount - 1));
                                }
                                else
                                {
                                    // With auto-reverse, the same inputs of duration 2 s, count 3
                                    // and repeat delay 0.5 s give 2 × 2 + 2 × 2 + 1 × 2 + 0.5 × 2
                                    // = 11 s.
                                    this.TotalDuration = TimeSpan.FromSeconds(duration * 2 + ((RunningCount - 1) * duration) + ((RunningCount - 2) * duration) + loopDelay * (RunningCount - 1));
                                }

                            }
                            else if (RunningCount > 100)
                            {
                                // The 100 s total here does not depend on duration or repeat
                                // delay.
                                this.RunningCount = 100;
                                this.TotalDuration = TimeSpan.FromSeconds(100);
                            }
                            else
                            {
                                // Reached for a count of 1 or exactly 100, where the total is one
                                // duration.
                                this.TotalDuration = TimeSpan.FromSeconds(duration);
                            }
                        }
                        else
                        {
                            this.TotalDuration = TimeSpan.FromSeconds(duration);
                        }

                        // Reset at end adds one second to the total, after the repeat math and
                        // whatever branch was taken.
                        if (this.ResetAtEnd)
                            this.TotalDuration = this.TotalDuration.Add(TimeSpan.FromSeconds(1));

                        this.IsPonctual = false;
                    }
                    else
                    {
                        // A duration of zero or less is shown as a point in time with a fixed
                        // one-second total, and the running count is not read.
                        this.IsPonctual = true;
                        this.TotalDuration = TimeSpan.FromSeconds(1);
                    }
                }

                // Lowered even when the duration argument was not explicit, because the flag was
                // raised before any branch.
                this.m_bIgnoreDurationChanges = false;
            }

            if (this.m_reDelayArgument != null)
            {
                // Blocks HandleTimePositionChanged while TimePosition is set from the delay
                // argument, so the argument is not rewritten with its own value.
                this.m_bIgnoreTimePositionChanges = true;

                if (this.m_reDelayArgument.Value is DesignExplicityValueVM)
                {
                    // A direct unboxing cast, so the explicit value must already be a boxed
                    // double.
                    delay = (double)(this.m_reDelayArgument.Value as DesignExplicityValueVM).ExplicitValue;
                }

                // TimePosition is the reference date plus the delay in seconds; a delay of 3
                // places the row 3 s after the reference.
                this.TimePosition = ActionsTimelineEditionVM.TIMELINE_DATE_REFERENCE + TimeSpan.FromSeconds(delay);

                this.m_bIgnoreTimePositionChanges = false;
            }

            // RunningCount may still hold a value set earlier by this method or the base class
            // when the current action has no running count argument.
            if (this.RunningCount > 1)
            {
                if (this.RepeatedActions == null)
                {
                    this.RepeatedActions = new IFWObservableCollection<RepeatedAction>();
                }

                // Existing segments are updated in place and only the missing ones are created, so
                // bound views keep their items when only the timing changes.
                for (int i = 0; i < this.RunningCount - 1; i++)
                {
                    if (i < this.RepeatedActions.Count)
                    {
                        RepeatedAction refAction = this.RepeatedActions[i];
                        refAction.Duration = this.Duration;
                        refAction.Delay = TimeSpan.FromSeconds(loopDelay);
                        refAction.IsAutoReverse = IsAutoReverse;
                        refAction.IsSelected = this.IsSelected;
                    }
                    else
                    {
                        RepeatedAction refAction = new RepeatedAction() { Duration = this.Duration, Delay = TimeSpan.FromSeconds(loopDelay), IsAutoReverse = IsAutoReverse, IsSelected = this.IsSelected };
                        this.RepeatedActions.Add(refAction);
                    }
                }

                // Removes surplus segments from the end and disposes each. For example, 5 segments
                // and a RunningCount of 3 give i = 2, 3, 4, so three are removed and two remain.
                for (int i = (int)(this.RunningCount - 1), c = this.RepeatedActions.Count; i < c; ++i)
                {
                    RepeatedAction refAction = this.RepeatedActions[this.RepeatedActions.Count - 1];
                    this.RepeatedActions.Remove(refAction);
                    refAction.Dispose();
                }
            }
            else
            {
                // With one run or fewer there are no repeats, so every segment is disposed and the
                // collection is dropped.
                if (this.RepeatedActions != null)
                {
                    this.RepeatedActions.ClearDisposingItems();
                    this.RepeatedActions = null;
                }
            }
        }


        
        
        /// <summary>
        /// Copies the display data from the action; the else branch blanks it when there is no
        /// action or no definition.
        /// </summary>
        protected void UpdateDesignInfos()
        {
            if (this.Action != null && this.Action.Definition != null)
            {
                this.ActionIcon = this.Action.Definition.Icon;
                this.ActionInfo = this.Action.Infos;
                this.TargetIcon = this.Action.TargetIcon;
                this.HasActionInfo = this.ActionInfo != null;
            }
            else
            {
                this.ActionIcon = null;
                // Set to an empty string, not null, while HasActionInfo is forced to false
                // directly.
                this.ActionInfo = "";
                this.TargetIcon = null;
                this.HasActionInfo = false;
            }
        }

        

        /// <summary>
        /// Setting Action to null runs HandleActionChanged, which removes the argument and
        /// selection handlers from the current action before the segments are disposed and the base
        /// class cleans up.
        /// </summary>
        public override void Dispose()
        {
            this.Action = null;
            if (this.RepeatedActions != null)
            {
                this.RepeatedActions.ClearDisposingItems();
            }

            base.Dispose();
        }
        #endregion
    }
}

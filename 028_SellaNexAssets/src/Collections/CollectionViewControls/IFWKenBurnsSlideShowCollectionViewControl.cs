/*
 * Presents a collection as a Ken Burns slideshow: each slide fades in while zooming and panning,
 * and a dispatcher timer advances to the next slide. The inner transition presenter is taken from
 * the base class's list part in GetTemplateParts. SetKenBurnsTransition writes random timing, zoom
 * and pan values onto it before the first slide and before every timer-driven step. Selection
 * changes on the presenter become view-model events only after Next or ScrollTo has set the
 * user-action flag, and each such change restarts the timer while the control is synchronized. The
 * realized-item window starts at three items and grows by one per tick, up to the item count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Collections.CollectionViewControls.Controls;

using SellaNex.Helpers;
using SellaNex.Maths;

using SellaNex.Styles.Strato.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// A view control for <see cref="IFWKenBurnsSlideShowCollectionViewVM"/>
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWKenBurnsSlideShowCollectionViewVM))]
    [TemplatePart(Name = "PART_ScrollIndicatorContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_Background", Type = typeof(IFWStratoFrame))]
    [TemplatePart(Name = "PART_List", Type = typeof(IFWTransitionKenBurnsPresenter))]
    public class IFWKenBurnsSlideShowCollectionViewControl : IFWAbstractFocusCollectionViewControl<IFWKenBurnsSlideShowCollectionViewVM>
    {
        #region Static fields

        /// <summary>
        /// The initial interval, in milliseconds, of the idle animation timer.
        /// </summary>
        public static int s_nIDLE_ANIMATION_INTERVAL = 100;

        /// <summary>
        /// The random generator shared by all the transitions.
        /// </summary>
        private static readonly Random s_refRandom = new Random();

        #endregion //Static fields

        #region Non-static fields

        /// <summary>
        /// Used to remember the old selected index of the internal presenter in order to know if there 
        /// has been a change to determine if there are multiple items in the collection.
        /// </summary>
        protected int m_refOldSelectedIndex = -1;

        /// <summary>
        /// The "Next" DispatchTimer.
        /// </summary>
        protected DispatcherTimer m_refIdleAnimationTimer;

        /// <summary>
        /// Indicates if the user action is enabled. If true, the corresponding event will be raised.
        /// </summary>
        protected bool m_bUserActionEnabled = false;

        #region Internal controls

        /// <summary>
        /// The inner "Transitions KenBurns presenter" control.
        /// </summary>
        protected IFWTransitionKenBurnsPresenter m_refPARTTransitionKenBurnsPresenter;

        /// <summary>
        /// The inner "Background" frame.
        /// </summary>
        protected IFWStratoFrame m_refPARTBackground;

        /// <summary>
        /// The inner "Scroll Indicator Container" control.
        /// </summary>
        protected Panel m_refPARTScrollIndicatorContainer;

        #endregion Internal controls

        #endregion Non-static fields

        #region Properties

        /// <summary>
        /// Determines if the control is looping (current position + n) or not.
        /// </summary>
        public override bool IsLoop
        {
            get
            {
                // The slideshow always reports itself as looping; the wrap-around index checks in
                // OnPARTListSelectionChanged treat the first and last items as neighbours.
                return true;
            }
        }

        #endregion Properties

        #region Constructors & Destructors

        /// <summary>
        /// Initializes the static members of the class <see cref="IFWKenBurnsSlideShowCollectionViewControl"/>.
        /// </summary>
        static IFWKenBurnsSlideShowCollectionViewControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWKenBurnsSlideShowCollectionViewControl), new FrameworkPropertyMetadata(typeof(IFWKenBurnsSlideShowCollectionViewControl)));
        }

        /// <summary>
        /// Initialize a new instance of the class <see cref="IFWKenBurnsSlideShowCollectionViewControl"/>.
        /// </summary>
        public IFWKenBurnsSlideShowCollectionViewControl()
            : base()
        {
            // Every start in this class goes through StartIdleAnimationTimer, which overwrites
            // this default interval with the view model's durations.
            m_refIdleAnimationTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(s_nIDLE_ANIMATION_INTERVAL)
                };

            // The timer is created stopped; it runs only after StartIdleAnimationTimer is called.
            m_refIdleAnimationTimer.Tick += OnIdleAnimationTimerTick;
        }

        #endregion //Constructors & Destructors

        #region Methods
        
        protected override void InitializeCollectionVirtualizationProperties()
        {
            if (this.Collection != null)
            {
                // Realization starts at index 0 with a window of three items;
                // OnIdleAnimationTimerTick widens it by one item per slide.
                this.Collection.FirstRealizedItemIndex = 0;
                this.Collection.MaxRealizedItemsCount = 3;
                this.Collection.HasBeenInitializedByView = true;
            }
        }

        protected override void InitializeInternalPanel()
        {
        }

        protected override void UpdateCaptureThiefProperties()
        {
        }

        protected override void UpdateManipulation(IFWKenBurnsSlideShowCollectionViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // Scrolling is disabled whenever a view model is present, so slides change only
                // through Next, ScrollTo and the timer.
                this.SetIsScrollingEnabled(false);
            }
        }

        private double RandomDouble(double min, double max)
        {
            Random rnd = s_refRandom;

            // Bounds are scaled by 1000 and truncated to int, so the result has three-decimal
            // steps, includes the lower bound and excludes the upper one, and the argument order
            // does not matter: (1.5, 1.2) becomes Next(1200, 1500), which may yield 1357 and
            // return 1.357; equal bounds return that bound.
            return (min <= max) ? rnd.Next((int)(min * 1000), (int)(max * 1000)) / 1000.0 : rnd.Next((int)(max * 1000), (int)(min * 1000)) / 1000.0;
        }

        protected void StartIdleAnimationTimer()
        {
            if (m_refIdleAnimationTimer != null && this.TypedInterface != null)
            {
                // The interval equals TotalDuration minus FadeDuration, which is the t_C value
                // given to the presenter; for example, 8 s total with a 2 s fade ticks after 6 s.
                m_refIdleAnimationTimer.Interval = TimeSpan.FromMilliseconds(this.TypedInterface.TotalDuration.TotalMilliseconds - this.TypedInterface.FadeDuration.TotalMilliseconds);
                m_refIdleAnimationTimer.Start();
            }
        }

        private void OnIdleAnimationTimerTick(object sender, EventArgs e)
        {
            if (m_refPARTTransitionKenBurnsPresenter == null)
            {
                return;
            }

            DispatcherTimer refTimer = sender as DispatcherTimer;
            if (refTimer == null)
            {
                return;
            }

            // The timer is disabled so each tick fires once; it is started again below with the
            // current durations.
            refTimer.IsEnabled = false;

            // New random motion is set before Next, so the incoming slide uses fresh parameters.
            SetKenBurnsTransition();
            this.Next();
            StartIdleAnimationTimer();

            if (this.Collection != null)
            {
                // The window grows by one per tick and is capped at the item count: with 10 items
                // it goes 3, 4, ... 10, and with 2 items it drops to 2.
                this.Collection.MaxRealizedItemsCount = Math.Min(this.Collection.MaxRealizedItemsCount + 1, this.Collection.ItemsCount);
            }
        }

        protected void SetKenBurnsTransition()
        {
            // The four time keys, in seconds, are 0, the fade duration, total minus fade, and
            // total; for 8 s total with a 2 s fade they are 0, 2, 6 and 8.
            m_refPARTTransitionKenBurnsPresenter.t_A = 0;
            m_refPARTTransitionKenBurnsPresenter.t_B = this.TypedInterface.FadeDuration.TotalSeconds;
            m_refPARTTransitionKenBurnsPresenter.t_C = this.TypedInterface.TotalDuration.TotalSeconds - this.TypedInterface.FadeDuration.TotalSeconds;
            m_refPARTTransitionKenBurnsPresenter.t_D = this.TypedInterface.TotalDuration.TotalSeconds;

            double dWidth = 0.0, dHeight = 0.0;

            // The presenter's actual size is used only when both dimensions are non-zero;
            // otherwise, for example before layout, a 1920 by 1080 reference size is used.
            if (!IFWMathHelper.Equal(m_refPARTTransitionKenBurnsPresenter.ActualWidth, 0.0) && !IFWMathHelper.Equal(m_refPARTTransitionKenBurnsPresenter.ActualHeight, 0.0))
            {
                dWidth = m_refPARTTransitionKenBurnsPresenter.ActualWidth;
                dHeight = m_refPARTTransitionKenBurnsPresenter.ActualHeight;
            }

            if (IFWMathHelper.Equal(dWidth, 0.0) || IFWMathHelper.Equal(dHeight, 0.0))
            {
                dWidth = 1920.0;
                dHeight = 1080.0;
            }

            // The angle, in degrees, sets the pan direction; AbsAlpha becomes its absolute value
            // through the sign multiplication below.
            double dAlpha = RandomDouble(this.TypedInterface.MinAngle, this.TypedInterface.MaxAngle);
            double AbsAlpha = dAlpha;

            double dSign = Math.Sign(dAlpha);
            double dAbsSign = dSign;

            AbsAlpha = dSign * AbsAlpha;

            double dExtraSign = 1.0;

            // Angles beyond 90 degrees are mirrored into 0 to 90, and the X sign is flipped. After
            // the final negation, X pans negative for absolute angles up to 90 and positive beyond
            // them, and Y follows the angle's sign. An angle of 120 gives AbsAlpha 60 with X and Y
            // both positive; an angle of 30 gives negative X and positive Y.
            if (Math.Abs(dAlpha) > 90)
            {
                dExtraSign = -1.0;
                AbsAlpha = 180 - AbsAlpha;
            }

            dExtraSign = -dExtraSign;

            double dZoomFactor = RandomDouble(this.TypedInterface.MinZoomFactor, this.TypedInterface.MaxZoomFactor);
            double dNewWidth = dWidth * dZoomFactor;
            double dNewHeight = dHeight * dZoomFactor;

            // Each difference is half the extra size created by zooming: 1920 by 1080 at zoom 1.2
            // gives 192 and 108, which is how far the image can move before an edge shows.
            double dWidthDif = dNewWidth / 2 - dWidth / 2;
            double dHeightDif = dNewHeight / 2 - dHeight / 2;

            // MaxTranslation scales that margin; at 0.5 the example gives tX 96 and tY 54.
            double tX = dWidthDif * this.TypedInterface.MaxTranslation;
            double tY = dHeightDif * this.TypedInterface.MaxTranslation;

            double tX1 = tX;
            double tX2;
            if (IFWMathHelper.Equal(AbsAlpha, 0))
            {
                tX2 = tX;
            }
            else
            {
                // tX2 is the X travel at which the pan along the angle reaches the vertical limit
                // tY: at 30 degrees, 54 / tan 30 is about 93.5. It is 0 near 90 degrees, which
                // forces a purely vertical pan.
                if (Math.Abs(AbsAlpha) - 90 < -0.01)
                    tX2 = tY / Math.Tan(Math.PI * AbsAlpha / 180);
                else
                    tX2 = 0;
            }


            double tY1 = tY;
            double tY2;
            if (IFWMathHelper.Equal(AbsAlpha, 90))
            {
                tY2 = tY;
            }
            else
            {
                // tY2 is the Y travel that the angle produces at full X travel: at 30 degrees, 96
                // × tan 30 is about 55.4.
                tY2 = tX * Math.Tan(Math.PI * AbsAlpha / 180);
            }

            // Taking the minimum keeps the pan inside the zoom margin on both axes; in the
            // example, tXMax is 93.5 and tYMax is 54.
            double tXMax = Math.Min(Math.Abs(tX1), Math.Abs(tX2));
            double tYMax = Math.Min(Math.Abs(tY1), Math.Abs(tY2));

            // The X pan is at least the MinTranslation fraction of the maximum; with 0.2 in the
            // example, it lies between about 18.7 and 93.5.
            double tXRandom = RandomDouble(tXMax * this.TypedInterface.MinTranslation, tXMax);
            double tYRandom;

            if (IFWMathHelper.Equal(AbsAlpha, 0))
            {
                tYRandom = 0;
            }
            else
            {
                // Below 90 degrees, Y is derived from X so that the motion follows the angle
                // exactly, and it stays within tYMax because tXRandom never exceeds tX2. Near 90
                // degrees, tXMax is 0, so X is 0 and Y is drawn on its own.
                if (Math.Abs(AbsAlpha) - 90 < -0.01)
                    tYRandom = tXRandom * Math.Tan(Math.PI * AbsAlpha / 180);
                else
                    tYRandom = RandomDouble(tYMax * this.TypedInterface.MinTranslation, tYMax);
            }

            tXRandom = dExtraSign * tXRandom;
            tYRandom = dAbsSign * tYRandom;

            bool bZoomIn;
            if (this.TypedInterface.TransitionMode == IFWKenBurnsSlideShowCollectionViewVM.TransitionModes.FadeZoomInMode)
            {
                bZoomIn = true;
            }
            else if (this.TypedInterface.TransitionMode == IFWKenBurnsSlideShowCollectionViewVM.TransitionModes.FadeZoomOutMode)
            {
                bZoomIn = false;
            }
            else
            {
                // Outside the two fixed modes the zoom direction is random; because values lie in
                // steps of 0.001 from 0 up to 10, the chance of zooming in is slightly under one
                // half.
                bZoomIn = RandomDouble(0, 10) > 5;
            }

            if (bZoomIn)
            {
                // Zooming in starts centred at natural size and ends zoomed and offset; the
                // zoom-out branch plays the same values in reverse.
                m_refPARTTransitionKenBurnsPresenter.v_Start_Zoom = 1;
                m_refPARTTransitionKenBurnsPresenter.v_End_Zoom = dZoomFactor;
                m_refPARTTransitionKenBurnsPresenter.v_Start_X = 0;
                m_refPARTTransitionKenBurnsPresenter.v_End_X = tXRandom;
                m_refPARTTransitionKenBurnsPresenter.v_Start_Y = 0;
                m_refPARTTransitionKenBurnsPresenter.v_End_Y = tYRandom;
            }
            else
            {
                m_refPARTTransitionKenBurnsPresenter.v_Start_Zoom = dZoomFactor;
                m_refPARTTransitionKenBurnsPresenter.v_End_Zoom = 1;
                m_refPARTTransitionKenBurnsPresenter.v_Start_X = tXRandom;
                m_refPARTTransitionKenBurnsPresenter.v_End_X = 0;
                m_refPARTTransitionKenBurnsPresenter.v_Start_Y = tYRandom;
                m_refPARTTransitionKenBurnsPresenter.v_End_Y = 0;
            }
        }

        /// <summary>
        /// Unbinds the inner "Transitions KenBurns presenter" control.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            if (m_refPARTTransitionKenBurnsPresenter != null)
            {
                // The Loaded handler is removed so a presenter from an old template no longer
                // calls back into this control.
                m_refPARTTransitionKenBurnsPresenter.Loaded -= OnPARTTransitionKenBurnsPresenterLoaded;
            }
        }

        /// <summary>
        /// Gets the inner "Transitions KenBurns presenter" control.
        /// </summary>
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // The presenter is the base class's list part cast to the Ken Burns type; if that cast
            // fails, the field stays null and most methods here do nothing.
            m_refPARTTransitionKenBurnsPresenter = this.m_refPARTList as IFWTransitionKenBurnsPresenter;

            if (m_refPARTTransitionKenBurnsPresenter != null && this.TypedInterface != null)
            {
                // Parameters are set as soon as the part and the view model exist, so the first
                // slide moves before any timer tick.
                SetKenBurnsTransition();
            }

            m_refPARTScrollIndicatorContainer = GetTemplateChild("PART_ScrollIndicatorContainer") as Panel;
            m_refPARTBackground = GetTemplateChild("PART_Background") as IFWStratoFrame;
        }

        /// <summary>
        /// Clears the inner "Transitions KenBurns presenter" control.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTTransitionKenBurnsPresenter != null)
            {
                // The style and item source are cleared before the reference is dropped, and the
                // base cleanup runs last.
                m_refPARTTransitionKenBurnsPresenter.ItemContainerStyle = null;
                m_refPARTTransitionKenBurnsPresenter.ItemsSource = null;
                m_refPARTTransitionKenBurnsPresenter = null;
            }

            m_refPARTBackground = null;
            m_refPARTScrollIndicatorContainer = null;

            base.ClearTemplateParts();
        }

        /// <summary>
        /// Binds the inner "Transitions KenBurns presenter" control.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();           

            // A transparent brush, unlike a null one, makes the whole control area hit-testable in
            // WPF.
            this.Background = Brushes.Transparent;

            if (m_refPARTTransitionKenBurnsPresenter != null)
            {
                //note: this is mandatory in order to have the exact item N on screen and associated to selected index
                m_refPARTTransitionKenBurnsPresenter.ItemContainerStyle = null;
                m_refPARTTransitionKenBurnsPresenter.UpdateSelectedIndexWhenItemsChange = false;

                // An already-loaded presenter gets its first step right away when synchronized;
                // otherwise the selection waits for its Loaded event.
                if (m_refPARTTransitionKenBurnsPresenter.IsLoaded)
                {
                    if (IsSynchronized)
                        m_refPARTTransitionKenBurnsPresenter.SelectNextStep(true);

                    this.InvalidateMeasure();
                }
                else
                    m_refPARTTransitionKenBurnsPresenter.Loaded += OnPARTTransitionKenBurnsPresenterLoaded;
            }
        }

        public override System.Windows.Controls.Control CreateControlForLoadingItem()
        {
            IFWKenBurnsContainerControl loadingCtrl = new IFWKenBurnsContainerControl();
            // Hidden, unlike Collapsed, keeps the placeholder's layout space while it is not
            // shown.
            loadingCtrl.Visibility = System.Windows.Visibility.Hidden;

            return loadingCtrl;
        }

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsVisibleChanged(sender, e);

            if ((bool)e.NewValue)
            {
                // If the presenter is missing or the control is not yet synchronized, the
                // selection is recorded as pending, and OnIsSynchronizedChanged consumes that
                // flag.
                if (m_refPARTTransitionKenBurnsPresenter != null && this.IsSynchronized)
                {
                    m_refPARTTransitionKenBurnsPresenter.SelectNextStep(true);
                }
                else
                {
                    m_bInnerPresenterSelectionPending = true;
                }

                this.InvalidateMeasure();                
            }
        }

        protected bool m_bInnerPresenterSelectionPending;

        /// <summary>
        /// Called when the inner "Transitions KenBurns presenter" control is loaded.
        /// </summary>
        protected void OnPARTTransitionKenBurnsPresenterLoaded(object sender, RoutedEventArgs e)
        {
            if (m_refPARTTransitionKenBurnsPresenter == null)
            {
                return;
            }

            // The handler removes itself, so it runs once per binding.
            m_refPARTTransitionKenBurnsPresenter.Loaded -= OnPARTTransitionKenBurnsPresenterLoaded;
                        
            if (IsSynchronized)
                m_refPARTTransitionKenBurnsPresenter.SelectNextStep(true);

            this.InvalidateMeasure();
        }

        protected override void UpdateNavigationButtonStates()
        {
        }

        protected void OnContainerSelectPreviousRequested(object sender, EventArgs e)
        {
        }

        protected void OnContainerSelectNextRequested(object sender, EventArgs e)
        {
            // This forwards to Next, so a container request raises the same view-model events as a
            // timer step.
            this.Next();
        }

        protected override void OnPARTListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // to avoid to spread (bubble) the event handling to other controls. 
            e.Handled = true;

            if (m_refPARTTransitionKenBurnsPresenter == null)
            {
                // the selection changed event occurs during the first call to "ArrangeOverride" during LoadTemplate (because selection has changed from -1 to 0)
                // but the null control has not been set yet, so we prevent it to go here.
                return;
            }

            if (TypedInterface != null && this.IsLoaded)
            {
                // Events are skipped for the first selection, when the old index is -1, and for
                // changes not caused by Next or ScrollTo. Because each timer tick calls Next,
                // timer-driven steps raise events too.
                if (m_refOldSelectedIndex != -1 && m_bUserActionEnabled)
                {
                    // raises the corresponding events
                    TypedInterface.RaiseReachedIndex(m_refPARTTransitionKenBurnsPresenter.SelectedIndex + 1);

                    // The reached index is 1-based: SelectedIndex 4 reports 5, and it counts as
                    // the last item when it equals ItemsCount.
                    if (m_refPARTTransitionKenBurnsPresenter.SelectedIndex + 1 == this.Collection.ItemsCount)
                    {
                        TypedInterface.RaiseLastItemReached();
                    }

                    if (m_refPARTTransitionKenBurnsPresenter.Items != null && m_refPARTTransitionKenBurnsPresenter.Items.Count > 0)
                    {
                        // Previous and next indices wrap around. With 5 items and an old index of
                        // 0, previous is 4 and next is 1. With 2 items, both are 1, so both events
                        // are raised.
                        int nPreviousIndex = m_refOldSelectedIndex - 1;

                        if (nPreviousIndex < 0)
                        {
                            nPreviousIndex = m_refPARTTransitionKenBurnsPresenter.Items.Count - 1;
                        }

                        if (nPreviousIndex == m_refPARTTransitionKenBurnsPresenter.SelectedIndex)
                        {
                            TypedInterface.RaiseMovedToPrevious();
                        }

                        int nNextIndex = (m_refOldSelectedIndex + 1) % m_refPARTTransitionKenBurnsPresenter.Items.Count;

                        if (nNextIndex == m_refPARTTransitionKenBurnsPresenter.SelectedIndex)
                        {
                            TypedInterface.RaiseMovedToNext();
                        }
                    }

                    // The flag is cleared so later selection changes that do not come through Next
                    // or ScrollTo stay silent.
                    m_bUserActionEnabled = false;
                }
            }

            // The index is stored after the event checks, because those checks compare against the
            // previous value.
            m_refOldSelectedIndex = m_refPARTTransitionKenBurnsPresenter.SelectedIndex;

            if (this.IsSynchronized && m_refPARTTransitionKenBurnsPresenter != null && m_refPARTTransitionKenBurnsPresenter.SelectedIndex != -1)
            {
                // Every valid selection change while synchronized restarts the slide timer with
                // the current durations.
                StartIdleAnimationTimer();
            }

            base.OnPARTListSelectionChanged(sender, e);
        }

        protected override void OnIsSynchronizedChanged(bool oldIsSynchronized, bool newIsSynchronized)
        {
            base.OnIsSynchronizedChanged(oldIsSynchronized, newIsSynchronized);

            if (newIsSynchronized)
            {
                if (m_refPARTTransitionKenBurnsPresenter != null)
                {
                    // A presenter with no selection, or one whose selection was deferred by
                    // OnIsVisibleChanged, is advanced once here.
                    if (m_refPARTTransitionKenBurnsPresenter.SelectedIndex == -1 || m_bInnerPresenterSelectionPending)
                    {
                        m_bInnerPresenterSelectionPending = false;

                        m_refPARTTransitionKenBurnsPresenter.SelectNextStep(true);
                    }
                }

                // The timer is started only if it is not already running, so resynchronizing does
                // not reset a running slide.
                if (m_refIdleAnimationTimer != null && m_refPARTTransitionKenBurnsPresenter != null && !m_refIdleAnimationTimer.IsEnabled)
                {
                    StartIdleAnimationTimer();
                }
            }
        }

        /// <summary>
        /// Scrolls to next item
        /// </summary>        
        public override void Next()
        {
            if (m_refPARTTransitionKenBurnsPresenter != null)
            {
                // The flag is set before selecting, so the resulting selection change raises
                // view-model events.
                m_bUserActionEnabled = true;
                m_refPARTTransitionKenBurnsPresenter.SelectNextStep(true);
            }
        }

        /// <summary>
        /// Scrolls to the index
        /// </summary>
        /// <param name="nIndex">The item's index to scroll to.</param>
        public override void ScrollTo(int nIndex)
        {
            // nIndex is 1-based: values from 1 to the item count map to SelectedIndex nIndex - 1,
            // and 0 or values above the count are logged as errors.
            if (m_refPARTTransitionKenBurnsPresenter != null && m_refPARTTransitionKenBurnsPresenter.Items != null && nIndex > 0 && nIndex <= m_refPARTTransitionKenBurnsPresenter.Items.Count)
            {
                // Scrolling to the slide already shown changes nothing and leaves the user-action
                // flag unset.
                if (m_refPARTTransitionKenBurnsPresenter.SelectedIndex != nIndex - 1)
                {
                    m_bUserActionEnabled = true;
                    m_refPARTTransitionKenBurnsPresenter.SelectedIndex = nIndex - 1;                    
                }                
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, @"ScrollTo (Ken Burns Slideshow): the index '" + nIndex + "' is invalid !");
            }
        }

        /// <summary>
        /// IFWDisposable implementation
        /// </summary>
        public override void Dispose()
        {
            if (m_refIdleAnimationTimer != null)
            {
                // After the timer is detached, stopped and nulled, the null check in
                // StartIdleAnimationTimer turns later start calls into no-ops.
                m_refIdleAnimationTimer.Tick -= OnIdleAnimationTimerTick;
                m_refIdleAnimationTimer.Stop();
                m_refIdleAnimationTimer = null;
            }

            base.Dispose();
        }
        #endregion //Methods
    }
}

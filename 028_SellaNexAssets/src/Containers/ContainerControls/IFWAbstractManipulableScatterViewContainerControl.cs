/*
 * Runs a WPF scatter-view container that switches between normal, minimized and maximized
 * geometry. It limits touch manipulation to what its view model allows, detects drops onto other
 * visuals, and keeps a temporary toolbar in front for 5000 ms after interaction.
 * OnContainerInterfaceChanged subscribes to the view model, and InitialViewState changes pass
 * through UpdateInitialViewState to SwitchToNormal, SwitchToMinimized or SwitchToMaximized. These
 * switches either set geometry at once or animate it through ConfigureTransitionAnimation, whose
 * completion runs ManageEndAnimationEvents to fix the final values and raise state events. Shared
 * fields hold the normal-state backup, the drag state and the drop target, and
 * UpdateContainerContentRelation tells the view model whether container or content is in front.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Enums;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Visuals;
using SellaNex.Common;
using SellaNex.Controls.Containers;
using SellaNex.Controls.Helpers.Animations;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Controls.ItemsCollections.Behaviors;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MGRE.Gestures;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Styles.Strato.Interfaces;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// MVVM View of a manipulable ScatterView container.
    /// </summary>
    [TemplateVisualState(Name = "Minimized", GroupName = "InitialViewStates")]
    [TemplateVisualState(Name = "Maximized", GroupName = "InitialViewStates")]
    [TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_FullscreenButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_MinimizedIcon", Type = typeof(Image))]
    [TemplatePart(Name = "PART_ShadowContainer", Type = typeof(IFWShadowContainer))]
    [TemplateVisualState(Name = "Normal", GroupName = "InitialViewStates")]
    public abstract class IFWAbstractManipulableScatterViewContainerControl : IFWAbstractScatterViewContainerControl
    {
        #region Constants

        /// <summary>
        /// Maximized mode margin (horizontal versus body).
        /// </summary>
        public const double MaximizedHorizontalMargin = 80.0;

        /// <summary>
        /// Maximized mode margin (vertically versus header and footer).
        /// </summary>
        public const double MaximizedVerticalMargin = 30.0;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Set by BackupPositionProperties. SwitchToNormal restores or animates to the backed-up
        /// geometry only once this is true, so a container whose normal geometry was never recorded
        /// is not sent to a zero or stale size.
        /// </summary>
        protected bool m_bPropertiesBackuped;

        /// <summary>
        /// Normal-state width, height and orientation that SwitchToNormal returns to.
        /// BackupPositionProperties fills them from the live values. SwitchToNormal and
        /// GetNormalSize overwrite them from the m_dOriginal* fields unless those are NaN, and may
        /// rescale width and height after measuring the content.
        /// </summary>
        protected double m_dNormalStateWidth;

        protected double m_dNormalStateHeight;

        protected double m_dNormalStateOrientation;

        /// <summary>
        /// Becomes true in OnApplyTemplate. UpdateInitialViewState, the animation-request handlers
        /// and the minimized-geometry handlers do nothing until it is set, because they need the
        /// template parts and the visual states.
        /// </summary>
        protected bool m_bHasTemplateBeenApplied = false;

        /// <summary>
        /// Size and orientation read from the view model when it is attached. The
        /// container-interface change handlers keep updating them while the base flags
        /// m_bHasHeightBeenSet, m_bHasWidthBeenSet and m_bHasOrientationBeenSet are false. A NaN
        /// value means the stored normal value is kept when leaving minimized state.
        /// </summary>
        protected double m_dOriginalHeight;
        protected double m_dOriginalWidth;
        protected double m_dOriginalOrientation;

        /// <summary>
        /// Elasticity behavior attached in the constructor outside design mode; it stays null in
        /// the designer.
        /// </summary>
        protected IFWScatterViewItemElasticityBehavior m_refElasticityBehavior;

        /// <summary>
        /// Template parts resolved in GetTemplateParts and cleared in ClearTemplateParts. Any of
        /// them is null when the template omits it or has a part of another type, and every use
        /// checks for that.
        /// </summary>
        protected Button m_refPARTMinimizeButton;
        protected Button m_refPARTCloseButton;
        protected ToggleButton m_refPARTFullscreenButton;
        protected Image m_refPARTMinimizedIcon;
        protected IFWShadowContainer m_refPARTShadowContainer;

        /// <summary>
        /// Minimized-icon gesture state. Pressed selects the pressed image, dragged is set once the
        /// contact has moved past the 12-unit threshold, and the contact field holds the single
        /// touch device being tracked, or null when none is.
        /// </summary>
        protected bool m_bIsMinimizedIconPressed;
        protected bool m_bIsMinimizedIconDragged;
        protected TouchDevice m_refMinimizedIconContact;
        /// <summary>
        /// Start position of the icon contact, used for the drag threshold test, and the last
        /// position, used to compute each incremental move of the container.
        /// </summary>
        protected Point m_ptInitialMinimizedIconContactPosition;
        protected Point m_ptLastMinimizedIconDragPosition;

        /// <summary>
        /// Backing field of NeedsToolbarTemporary. It is true from an interaction until the toolbar
        /// timer elapses and clears it.
        /// </summary>
        protected bool m_refNeedsToolbarTemporary;

        /// <summary>
        /// Center the container returns to in normal state. SwitchToMinimized sets it to the
        /// minimized point, SwitchToNormal replaces it with the icon's center when leaving
        /// minimized state, and an icon drag with MinimizeToCurrentPosition keeps it in step with
        /// the icon.
        /// </summary>
        protected Point m_ptNormalStateCenter = default(Point);
        /// <summary>
        /// Center at activation. OnCenterChanged starts a drag once the center moves more than 12
        /// units away from it, then sets it to null so the drag starts only once per activation.
        /// Deactivation also clears it.
        /// </summary>
        protected Point? m_refStartActivationPoint = null;
        /// <summary>
        /// Center recorded when inertia starts during a drag; DropItem sets it back to null.
        /// </summary>
        protected Point? m_refStartInertiaPoint = null;
        /// <summary>
        /// True after a new view model is attached. It tells SwitchToNormal and GetNormalSize to
        /// measure the content again before they trust the stored normal size. Only the end of
        /// SwitchToNormal clears it.
        /// </summary>
        private bool m_bNeedToRecomputeMeasure = true;
        /// <summary>
        /// Interval of 5000 ms. It is restarted each time NeedsToolbarTemporary is set to true, and
        /// its Elapsed handler sets the flag back to false. Dispose detaches, disposes and nulls
        /// it, so every later use checks for null.
        /// </summary>
        protected Timer m_timTemporaryToolbarTimer = new Timer(5000);

        #endregion Fields

        #region Properties

        #region ItemShadow

        /// <summary>
        /// Gets or sets the <see cref="ItemShadow"/> property. 
        /// This dependency property 
        /// indicates the item shadow.
        /// </summary>
        [Category("VisualsCollectionIFWAbstractScatterViewContainerControl Properties")]
        [Description("Gets or sets the ItemShadow property. This dependency property " +
            "indicates the item shadow.")]
        public IFWItemsShadow ItemShadow
        {
            get { return (IFWItemsShadow)GetValue(ItemShadowProperty); }
            set { SetValue(ItemShadowProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ItemShadow"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemShadowProperty =
            DependencyProperty.Register("ItemShadow", typeof(IFWItemsShadow),
            typeof(IFWAbstractManipulableScatterViewContainerControl), new FrameworkPropertyMetadata(
                IFWItemsShadow.RectangularShadow, OnItemShadowChanged));

        /// <summary>
        /// Static property-changed callback. It casts the sender, takes the old value from the
        /// event args and the current ItemShadow value, and forwards both to the instance virtual
        /// so subclasses can change the reaction.
        /// </summary>
        private static void OnItemShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractManipulableScatterViewContainerControl source =
                (IFWAbstractManipulableScatterViewContainerControl)d;
            IFWItemsShadow oldItemShadow = (IFWItemsShadow)e.OldValue;
            IFWItemsShadow newItemShadow = source.ItemShadow;
            source.OnItemShadowChanged(oldItemShadow, newItemShadow);
        }

        /// <summary>
        /// Called when <see cref="ItemShadow"/> changed.
        /// </summary>
        /// <param name="oldItemShadow">The old item shadow.</param>
        /// <param name="newItemShadow">The new item shadow.</param>
        protected virtual void OnItemShadowChanged(IFWItemsShadow oldItemShadow,
            IFWItemsShadow newItemShadow)
        {
            // Applies the new shadow to the first visual child at once. UpdateAllParts also
            // reapplies the current value whenever the parts are refreshed.
            UpdateShadow(newItemShadow);
        }

        #endregion ItemShadow

        #endregion Properties

        #region Methods

        /// <summary>
        /// Updates the container content relation.
        /// </summary>
        protected override void UpdateContainerContentRelation()
        {
            // The base relation is set first. For a manipulable view model it is then replaced in
            // strict precedence: maximized, then minimized, then ContainerToFront when the
            // annotation menu is open, the temporary toolbar is showing or the control is active,
            // and ContentToFront otherwise.
            base.UpdateContainerContentRelation();

            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM abstractManipulableContainerVM =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (IsMaximized == true)
                {
                    abstractManipulableContainerVM.ContainerContentRelation = ContainerContentRelations.ContainerMaximized;
                }
                else if (IsMinimized == true)
                {
                    abstractManipulableContainerVM.ContainerContentRelation = ContainerContentRelations.Containershowtransform;
                }
                else
                {
                    // Example: a normal, inactive container whose toolbar timer has just elapsed
                    // gets ContentToFront. Touching it again sets NeedsToolbarTemporary, which
                    // calls this method and flips the relation back to ContainerToFront.
                    if (AnnotationMenuOpened == false && NeedsToolbarTemporary == false && IsActive == false)
                    {
                        abstractManipulableContainerVM.ContainerContentRelation = ContainerContentRelations.ContentToFront;
                    }
                    else
                    {
                        abstractManipulableContainerVM.ContainerContentRelation = ContainerContentRelations.ContainerToFront;
                    }
                }
            }
        }

        /// <summary>
        /// Closing the annotation menu (new value false) starts the temporary toolbar timer, so the
        /// container stays in front for another 5000 ms instead of dropping to content-to-front at
        /// once.
        /// </summary>
        protected override void HandleAnnotationMenuOpenedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleAnnotationMenuOpenedChanged(refOldValue, refNewValue);

            if (refNewValue == false)
            {
                NeedsToolbarTemporary = true;
            }

            // Also runs when the menu opens, so an open menu puts the container in front right
            // away.
            UpdateContainerContentRelation();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public IFWAbstractManipulableScatterViewContainerControl()
        {
            // Skipped in design mode, so the designer never attaches the behavior.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Declaration and initialization of the elasticity behavior.
                m_refElasticityBehavior = new IFWScatterViewItemElasticityBehavior();
                // The ratios are set before the behavior is added to this control's Interactivity
                // behavior collection, so it already carries them when it is attached.
                m_refElasticityBehavior.MaxElasticityRatio = 0.25;
                m_refElasticityBehavior.MinElasticityRatio = 1.0;
                BehaviorCollection refBehaviors = Interaction.GetBehaviors(this);
                refBehaviors.Add(m_refElasticityBehavior);
            }
        }

        /// <summary>
        /// Called when the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Marks the template as applied first, so the deferred initial-state switch below
                // and later animation requests are allowed to run.
                m_bHasTemplateBeenApplied = true;
                // Hidden keeps the layout space but draws nothing. The control is therefore not
                // seen at its pre-state geometry until the deferred block has applied the initial
                // view state and made it visible again.
                Visibility = Visibility.Hidden;

                // Posted to the dispatcher at Normal priority, so it runs after the current
                // template application has returned.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IFWAbstractManipulableScatterViewContainerVM refContainer = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                    if (refContainer != null)
                    {
                        // For current-position and initial-position minimizing, the minimized
                        // point is seeded with the container's center at this moment.
                        // Fixed-position minimizing keeps the view model's own MinimizedX and
                        // MinimizedY.
                        if (refContainer.MinimizePosition == MinimizePositions.MinimizeToCurrentPosition ||
                            refContainer.MinimizePosition == MinimizePositions.MinimizeToInitialPosition)
                        {
                            refContainer.MinimizedX = Center.X;
                            refContainer.MinimizedY = Center.Y;
                        }
                    }

                    // Init mode uses a duration of 0, so the initial state is applied without
                    // animation, and it forces the switch even when the flags already match.
                    UpdateInitialViewState(true);
                    Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Detaches the click handlers that BindToTemplateParts added. Each part may be null when
        /// the template lacks it.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            if (m_refPARTMinimizeButton != null)
            {
                m_refPARTMinimizeButton.Click -= OnMinimizeButtonClicked;
            }

            if (m_refPARTFullscreenButton != null)
            {
                m_refPARTFullscreenButton.Click -= OnFullscreenButtonClicked;
            }
        }

        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Each lookup uses 'as', so a missing or wrongly typed part yields null instead of an
            // exception.
            m_refPARTMinimizeButton = GetTemplateChild("PART_MinimizeButton") as Button;
            m_refPARTFullscreenButton = GetTemplateChild("PART_FullscreenButton") as ToggleButton;
            m_refPARTMinimizedIcon = GetTemplateChild("PART_MinimizedIcon") as Image;
            m_refPARTShadowContainer = GetTemplateChild("PART_ShadowContainer") as IFWShadowContainer;
            m_refPARTCloseButton = GetTemplateChild("PART_CloseButton") as Button;
        }

        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            // Drops the references so parts of a replaced template are no longer touched by the
            // update methods.
            m_refPARTMinimizeButton = null;
            m_refPARTFullscreenButton = null;
            m_refPARTMinimizedIcon = null;
            m_refPARTCloseButton = null;
            m_refPARTShadowContainer = null;
        }

        /// <summary>
        /// Only the minimize and fullscreen buttons get click handlers here. The close button is
        /// not subscribed in this class, and the minimized icon's events are bound only while the
        /// container is minimized.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            if (m_refPARTMinimizeButton != null)
            {
                m_refPARTMinimizeButton.Click += OnMinimizeButtonClicked;
            }
            if (m_refPARTFullscreenButton != null)
            {
                m_refPARTFullscreenButton.Click += OnFullscreenButtonClicked;
            }
        }

        /// <summary>
        /// Called when [container interface changed].
        /// </summary>
        /// <param name="oldContainerInterface">The old container interface.</param>
        /// <param name="newContainerInterface">The new container interface.</param>
        protected override void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            // Events of the old view model are removed before those of the new one are added, so a
            // replaced view model no longer drives this control.
            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            if (oldContainerInterface != null && oldContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = oldContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                UnbindFromManipulationContainerInterfaceEvents(abstractContainerVM);
                UnbindFromInitialViewStatesContainerInterfaceEvents(abstractContainerVM);
                UnbindFromStyleContainerInterfaceEvents(abstractContainerVM);
            }

            if (newContainerInterface != null && newContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                // A new view model may bring different content, so the normal size must be
                // measured again before it is used.
                m_bNeedToRecomputeMeasure = true;

                IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = newContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                BindToManipulationContainerInterfaceEvents(abstractContainerVM);
                BindToInitialViewStatesContainerInterfaceEvents(abstractContainerVM);
                BindToStyleContainerInterfaceEvents(abstractContainerVM);

                // Records the view model's size and orientation as the original geometry used when
                // leaving minimized state.
                m_dOriginalHeight = abstractContainerVM.Height;
                m_dOriginalWidth = abstractContainerVM.Width;
                m_dOriginalOrientation = abstractContainerVM.Orientation;
            }

            // Reapplies the initial view state in init mode (no animation) and refreshes the
            // content relation even when the new view model is null or of another type.
            // UpdateInitialViewState itself does nothing for such view models.
            UpdateInitialViewState(true);
            UpdateContainerContentRelation();
        }

        /// <summary>
        /// Changes the item shadow.
        /// </summary>
        /// <param name="shadow">The shadow.</param>
        protected void UpdateShadow(IFWItemsShadow shadow)
        {
            // Only the first visual child, the template root, gets the effect. With no visual
            // children nothing happens.
            UIElement itemPart = (VisualChildrenCount > 0) ? GetVisualChild(0) as UIElement : null;

            if (itemPart != null)
            {
                switch (shadow)
                {
                    // Only DropShadow sets an effect, and it creates a new DropShadowEffect on
                    // each call. NoShadow and RectangularShadow both clear the effect.
                    case IFWItemsShadow.DropShadow:
                        itemPart.Effect = new DropShadowEffect();
                        break;

                    case IFWItemsShadow.NoShadow:
                        itemPart.Effect = null;
                        break;

                    case IFWItemsShadow.RectangularShadow:
                        itemPart.Effect = null;
                        break;
                }
            }
        }

        /// <summary>
        /// A container whose view model forbids rotation, translation and resizing can never become
        /// active. In every other case, and without a manipulable view model, the candidate value
        /// is kept.
        /// </summary>
        protected override bool CoerceIsActiveValueOverride(bool candidateValue)
        {
            IFWAbstractManipulableScatterViewContainerVM containerInterface =
                ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

            if (containerInterface != null)
            {
                if (containerInterface.AllowRotate == false &&
                    containerInterface.AllowTranslate == false &&
                    containerInterface.AllowResize == false)
                {
                    return false;
                }
            }

            return candidateValue;
        }

        protected override Point CoerceCenterValueOverride(Point candidateValue)
        {
            IFWAbstractManipulableScatterViewContainerVM containerInterface =
                ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

            // Coerce candidateValue so that container only translate along defined axis.
            if (containerInterface != null && IsActive)
            {
                // Example: with AllowTranslate and TranslateDirection Horizontal, a candidate of
                // (300, 250) while the center is (200, 100) becomes (300, 100). With AllowRotate
                // but not AllowTranslate the center stays pinned. When neither is allowed, or the
                // control is inactive, the candidate passes straight to the base coercion.
                if (containerInterface.AllowRotate && !containerInterface.AllowTranslate)
                {
                    return Center;
                }
                else if (containerInterface.AllowTranslate)
                {
                    // A Vertical direction keeps the current X, and a Horizontal direction keeps
                    // the current Y, so only the other coordinate follows the finger.
                    if (containerInterface.TranslateDirection == TranslateDirection.Vertical)
                    {
                        Point currentValue = Center;
                        candidateValue.X = currentValue.X;
                    }

                    if (containerInterface.TranslateDirection == TranslateDirection.Horizontal)
                    {
                        candidateValue.Y = Center.Y;
                    }
                }
            }

            return base.CoerceCenterValueOverride(candidateValue);
        }

        #region Events
        
        protected override void OnCenterChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base runs first. While active, each move reports visual activity and checks the
            // drag threshold. Example: activation at (100, 100) and a new center at (108, 109)
            // gives sqrt(64 + 81) ≈ 12.04, which is above 12 and starts the drag.
            base.OnCenterChanged(e);

            if (IsActive)
            {
                NotityVisualActivity();

                if (m_refStartActivationPoint.HasValue)
                {
                    Point ptCurrent = (Point)e.NewValue;
                    if ((ptCurrent - m_refStartActivationPoint.Value).Length > 12)
                    {
                        // Raises DragStarted on the view model, clears the activation point so
                        // this branch runs once, and subscribes to the inertia events. DropItem
                        // removes those subscriptions again.
                        IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                        abstractContainerVM.RaiseDragStarted();
                        m_refStartActivationPoint = null;

                        m_bIsDragged = true;
                        InertiaStarted += OnInertiaStarted;
                        InertiaStopped += OnInertiaStopped;
                    }
                }
            }

            // Once a drag has started, every center change runs DragMove. This happens while an
            // input device is captured within the control, or, after release, while the inertia
            // behavior is still moving it.
            if (m_bIsDragged)
            {
                bool bIsItDragging = false;
                if (IsActive)
                {
                    // GetInputDevicesCapturedWithin lists the devices captured by this element or
                    // its descendants; any entry means a finger or mouse is still dragging.
                    if (Microsoft.Surface.Presentation.Input.InputElementExtensions.GetInputDevicesCapturedWithin(this).Any())
                    {
                        bIsItDragging = true;
                    }
                }
                else if (m_refInertiaBehavior != null && m_refInertiaBehavior.IsInertiaActive)
                {
                    bIsItDragging = true;
                }

                if (bIsItDragging)
                {
                    DragMove((Point)e.NewValue);
                }
            }
        }

        protected override void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
        {
            // Orientation changes report visual activity only while active, as center changes do.
            base.OnOrientationChanged(e);

            if (IsActive)
            {
                NotityVisualActivity();
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Size changes follow the same rule during an active manipulation.
            base.OnRenderSizeChanged(sizeInfo);

            if (IsActive)
            {
                NotityVisualActivity();
            }
        }

        #endregion Events

        public override void Dispose()
        {
            // Unbinds the minimized icon and tears down the timer before the base disposal. The
            // Elapsed handler is removed first, and nulling the field makes later
            // NeedsToolbarTemporary changes and already-posted timer callbacks skip the timer.
            UnbindFromMinimizedIconEvents();

            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Dispose();
                m_timTemporaryToolbarTimer = null;
            }

            base.Dispose();
        }

        #region Drag and drop

        /// <summary>
        /// Looks for a drop target under the dragged container.
        /// </summary>
        /// <param name="currentCenter">The current center of the container.</param>
        protected virtual void DragMove(Point currentCenter)
        {
            // Finds the first drop-target view model under the drag position, front to back.
            // DragLeave and DragEnter are raised on the container view model only when the target
            // changes, and the result is kept in m_refCurrentDropTarget for DropItem.
            IFWVisualVM dropTarget = null;

            Window refWindow = IFWVisualHelper.GetWindow(this);
            // Without a window there is no coordinate space for hit testing, so a warning is
            // logged and the current target is left unchanged.
            if (refWindow == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Can't get the parent window.", IFWLogPriority.High);
                return;
            }

            // Prefers the captured device's position relative to the window. During inertia no
            // device is captured, so the center is translated from the parent's coordinates into
            // the window's instead.
            Point ptDragPosition = currentCenter;
            InputDevice refDevice = Microsoft.Surface.Presentation.Input.InputElementExtensions.GetInputDevicesCapturedWithin(this).FirstOrDefault();
            if (refDevice != null)
            {
                ptDragPosition = refDevice.GetPosition(refWindow);
            }
            else
            {
                try
                {
                    FrameworkElement refParent = IFWVisualHelper.GetParentObject(this) as FrameworkElement;
                    if (refParent != null)
                    {
                        ptDragPosition = refParent.TranslatePoint(ptDragPosition, refWindow);
                    }
                }
                catch (Exception)
                {
                    // A failed translation logs a warning and gives up this update, keeping the
                    // previous target.
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Can't get drag point relative to window.", IFWLogPriority.High);
                    return;
                }
            }

            VisualTreeHelper.HitTest(refWindow,
                target =>
                {
                    // Filter callback. It skips the dragged container and its children so the
                    // container never hits itself, and it skips subtrees that are not hit-test
                    // visible.
                    if (target == this)
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    UIElement refElement = target as UIElement;
                    if (refElement != null && refElement.IsHitTestVisible == false)
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                candidate =>
                {
                    // Result callback. It takes the hit visual, or its nearest IIFWVisualControl
                    // ancestor, and stops at the first one that is hit-test visible and whose view
                    // model is a drop target. Otherwise it continues to the visuals below.
                    if (candidate != null)
                    {
                        IIFWVisualControl refVisualControl = candidate.VisualHit as IIFWVisualControl;
                        if (refVisualControl == null)
                        {
                            UIElement refHitElement = candidate.VisualHit as UIElement;
                            refVisualControl = IFWVisualHelper.FindAncestor<IIFWVisualControl>(refHitElement);
                        }

                        if (refVisualControl != null && ((UIElement)refVisualControl).IsHitTestVisible &&
                            refVisualControl.ViewModel != null && refVisualControl.ViewModel.IsDropTarget)
                        {
                            dropTarget = refVisualControl.ViewModel;
                            return HitTestResultBehavior.Stop;
                        }
                    }

                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(ptDragPosition));

            // Example: moving from target A to empty space raises DragLeave(A) only. Moving from A
            // straight onto B raises DragLeave(A) and then DragEnter(B). Staying over A raises
            // nothing.
            if (dropTarget != m_refCurrentDropTarget)
            {
                if (m_refCurrentDropTarget != null)
                {
                    ((IFWAbstractManipulableScatterViewContainerVM)ContainerInterface).RaiseDragLeave(m_refCurrentDropTarget);
                }

                if (dropTarget != null)
                {
                    ((IFWAbstractManipulableScatterViewContainerVM)ContainerInterface).RaiseDragEnter(dropTarget);
                }
            }

            m_refCurrentDropTarget = dropTarget;
        }

        /// <summary>
        /// Drops the item over the current drop target, if any.
        /// </summary>
        protected virtual void DropItem()
        {
            // Does nothing unless a view model exists and a drag is in progress. A second call
            // after a drop therefore returns early, whether it comes from OnInertiaStopped or
            // OnIsActiveChanged.
            if (ContainerInterface == null)
            {
                return;
            }

            if (m_bIsDragged == false)
            {
                return;
            }

            // DroppedOver is raised only when a target was found. Either way the drag state is
            // reset and the inertia handlers added when the drag started are removed.
            if (m_refCurrentDropTarget != null)
            {
                ((IFWAbstractManipulableScatterViewContainerVM)ContainerInterface).RaiseDroppedOver(m_refCurrentDropTarget);
            }

            m_refCurrentDropTarget = null;
            m_refStartInertiaPoint = null;
            m_bIsDragged = false;
            InertiaStarted -= OnInertiaStarted;
            InertiaStopped -= OnInertiaStopped;
        }

        protected virtual void OnInertiaStarted(object sender, EventArgs eventArgs)
        {
            // Records where inertia began. The handler is subscribed only while a drag is in
            // progress.
            m_refStartInertiaPoint = new Point(Center.X, Center.Y);
        }

        protected virtual void OnInertiaStopped(object sender, EventArgs eventArgs)
        {
            // The end of inertia ends the drag and drops onto the current target, if there is one.
            DropItem();
        }

        #endregion Drag and drop

        #region Manipulable

        #region IsManipulable

        /// <summary>
        /// Read-only dependency property with a default of true; only this class and subclasses
        /// change it, through SetIsManipulable. The switch methods set it to false for minimized
        /// and maximized state and to true for normal state, and pinning sets it too.
        /// </summary>
        private static readonly DependencyPropertyKey IsManipulablePropertyKey =
            DependencyProperty.RegisterReadOnly("IsManipulable", typeof(bool),
            typeof(IFWAbstractManipulableScatterViewContainerControl), new FrameworkPropertyMetadata(
                true, OnIsManipulableChanged));

        /// <summary>
        /// Gets the <see cref="IsManipulable"/> property. 
        /// This dependency property 
        /// indicates whether the manipulation gestures are enables (direct manipulation, exempt for minimized icon).
        /// </summary>
        [Category("IFWAbstractManipulableScatterViewContainerControl Properties")]
        [Description("Gets the IsManipulable property. This dependency property " + 
            "indicates whether the manipulation gestures are enables (direct manipulation, exempt for minimized icon).")]
        public bool IsManipulable
        {
            get { return (bool)GetValue(IsManipulableProperty); }
        }

        protected void SetIsManipulable(bool value)
        {
            SetValue(IsManipulablePropertyKey, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsManipulable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsManipulableProperty = IsManipulablePropertyKey.DependencyProperty;

        /// <summary>
        /// Forwards the old and current values to the instance virtual, which rebuilds the input
        /// bindings.
        /// </summary>
        private static void OnIsManipulableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractManipulableScatterViewContainerControl source =
                (IFWAbstractManipulableScatterViewContainerControl)d;
            bool oldIsManipulable = (bool)e.OldValue;
            bool newIsManipulable = source.IsManipulable;
            source.OnIsManipulableChanged(oldIsManipulable, newIsManipulable);
        }

        #endregion IsManipulable

        /// <summary>
        /// Any change to the allowed rotate, resize or translate flags rebuilds the gesture
        /// bindings from scratch.
        /// </summary>
        protected void OnContainerInterfaceAllowRotateChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateInputBindings();
        }

        protected void OnContainerInterfaceAllowResizeChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateInputBindings();
        }

        void OnContainerInterfaceAllowTranslateChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateInputBindings();
        }
        
        /// <summary>
        /// Close button visibility follows the view model's ShowCloseButton through
        /// UpdateControlButtonStatus.
        /// </summary>
        protected void OnContainerInterfaceShowCloseButtonChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlButtonStatus();
        }

        /// <summary>
        /// Called when [is manipulable changed].
        /// </summary>
        /// <param name="oldIsManipulable">if set to <c>true</c> [old is manipulable].</param>
        /// <param name="newIsManipulable">if set to <c>true</c> [new is manipulable].</param>
        protected virtual void OnIsManipulableChanged(bool oldIsManipulable, bool newIsManipulable)
        {
            UpdateInputBindings();
        }

        /// <summary>
        /// Called when [pin state changed].
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPinStateChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPinStateChanged(e);

            // Pinned disables manipulation and Unpinned enables it again. Any other pin state
            // leaves IsManipulable unchanged.
            IFWPinnableState pinState = (IFWPinnableState)e.NewValue;
            switch (pinState)
            {
                case IFWPinnableState.Pinned:
                    SetIsManipulable(false);
                    break;

                case IFWPinnableState.Unpinned:
                    SetIsManipulable(true);
                    break;
            }
        }

        /// <summary>
        /// Removes exactly the four subscriptions that BindToManipulationContainerInterfaceEvents
        /// adds.
        /// </summary>
        void UnbindFromManipulationContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            refContainer.AllowResizeChanged -= OnContainerInterfaceAllowResizeChanged;
            refContainer.AllowRotateChanged -= OnContainerInterfaceAllowRotateChanged;
            refContainer.AllowTranslateChanged -= OnContainerInterfaceAllowTranslateChanged;
            refContainer.ShowCloseButtonChanged -= new IFWPropertyChangedEventHandler<bool>(OnContainerInterfaceShowCloseButtonChanged);
        }

        void BindToManipulationContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            refContainer.AllowResizeChanged += OnContainerInterfaceAllowResizeChanged;
            refContainer.AllowRotateChanged += OnContainerInterfaceAllowRotateChanged;
            refContainer.AllowTranslateChanged += OnContainerInterfaceAllowTranslateChanged;
            refContainer.ShowCloseButtonChanged += new IFWPropertyChangedEventHandler<bool>(OnContainerInterfaceShowCloseButtonChanged);
        }

        protected override void UpdateAllParts()
        {
            // After the base refresh, and outside design mode, every style property driven by the
            // view model is reapplied to the parts. If the hosted visual is temporary, the
            // temporary toolbar is shown.
            base.UpdateAllParts();

            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                UpdateShadow(ItemShadow);
                UpdateDisplayButtonsRadius();
                UpdateDisplayButtonsOutlineColor();
                UpdateDisplayButtonsPressedColor();
                UpdateDisplayButtonsCheckedColor();
                UpdateDisplayButtonsFlat();
                UpdateDisplayButtonsFillColor();
                UpdateDisplayButtonsShadow();
                UpdateControlButtonStatus();
                UpdateBorder();

                if (ContainerInterface != null && ContainerInterface.Visual != null && ContainerInterface.Visual.IsTemporary)
                {
                    NeedsToolbarTemporary = true;
                }
            }
        }

        /// <summary>
        /// Sets input bindings according to IsManipulable & ContainerInterface states.
        /// </summary>
        protected override void UpdateInputBindings()
        {
            // The bindings are cleared first, so each call starts from an empty set. Without a
            // manipulable view model, or with IsManipulable false, no gesture is bound at all,
            // which is how pinned, minimized and maximized containers stop responding to gestures.
            InputBindings.Clear();

            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (IsManipulable)
                {
                    // With translation allowed, translate alone binds a single Translate gesture.
                    // Adding rotation, resizing or both binds the matching two-finger
                    // TranslateRotateScale command, plus a gesture with exactly one contact. That
                    // one-finger command is Translate when only resizing is added and
                    // InteractionTechniqueRotateAndTranslate otherwise.
                    if (refContainer.AllowTranslate)
                    {
                        if (!refContainer.AllowRotate && !refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.Translate;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate
                            };
                            InputBindings.Add(refGestureBinding);
                        }
                        else if (refContainer.AllowRotate && !refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.TranslateRotate;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);

                            // Add a gesture for one finger translation with less restriction on ContactPoints than the two fingers one.
                            MultitouchGestureBinding refOneFingerGestureBinding = new MultitouchGestureBinding();
                            refOneFingerGestureBinding.Command = MultitouchGestureCommands.InteractionTechniqueRotateAndTranslate;
                            refOneFingerGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate,
                                MinContactPoints = 1,
                                MaxContactPoints = 1
                            };
                            InputBindings.Add(refOneFingerGestureBinding);
                        }
                        else if (!refContainer.AllowRotate && refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.TranslateResize;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);

                            // Add a gesture for one finger translation with less restriction on ContactPoints than the two fingers one.
                            MultitouchGestureBinding refOneFingerGestureBinding = new MultitouchGestureBinding();
                            refOneFingerGestureBinding.Command = MultitouchGestureCommands.Translate;
                            refOneFingerGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate,
                                MinContactPoints = 1,
                                MaxContactPoints = 1
                            };
                            InputBindings.Add(refOneFingerGestureBinding);
                        }
                        else if (refContainer.AllowRotate && refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.TranslateRotateResize;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);

                            // Add a gesture for one finger translation with less restriction on ContactPoints than the two fingers one.
                            MultitouchGestureBinding refOneFingerGestureBinding = new MultitouchGestureBinding();
                            refOneFingerGestureBinding.Command = MultitouchGestureCommands.InteractionTechniqueRotateAndTranslate;
                            refOneFingerGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate,
                                MinContactPoints = 1,
                                MaxContactPoints = 1
                            };
                            InputBindings.Add(refOneFingerGestureBinding);
                        }
                    }
                    else
                    {
                        // Do not translate the container.

                        if (refContainer.AllowRotate == false && refContainer.AllowResize == false)
                        {
                        }
                        else if (refContainer.AllowRotate && !refContainer.AllowResize)
                        {
                            // Without translation: rotation alone binds Rotate plus the one-finger
                            // gesture, resizing alone binds Resize with no one-finger gesture, and
                            // both bind RotateResize plus the one-finger gesture. With neither
                            // allowed, nothing is bound.
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.Rotate;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);

                            // Add a gesture for one finger translation with less restriction on ContactPoints than the two fingers one.
                            MultitouchGestureBinding refOneFingerGestureBinding = new MultitouchGestureBinding();
                            refOneFingerGestureBinding.Command = MultitouchGestureCommands.InteractionTechniqueRotateAndTranslate;
                            refOneFingerGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate,
                                MinContactPoints = 1,
                                MaxContactPoints = 1
                            };
                            InputBindings.Add(refOneFingerGestureBinding);
                        }
                        else if (!refContainer.AllowRotate && refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.Resize;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);
                        }
                        else if (refContainer.AllowRotate && refContainer.AllowResize)
                        {
                            MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                            refGestureBinding.Command = MultitouchGestureCommands.RotateResize;
                            refGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.TranslateRotateScale
                            };
                            InputBindings.Add(refGestureBinding);

                            // Add a gesture for one finger translation with less restriction on ContactPoints than the two fingers one.
                            MultitouchGestureBinding refOneFingerGestureBinding = new MultitouchGestureBinding();
                            refOneFingerGestureBinding.Command = MultitouchGestureCommands.InteractionTechniqueRotateAndTranslate;
                            refOneFingerGestureBinding.Gesture = new MultitouchGestureManipulation
                            {
                                GestureName = MultitouchGestureName.Translate,
                                MinContactPoints = 1,
                                MaxContactPoints = 1
                            };
                            InputBindings.Add(refOneFingerGestureBinding);
                        }
                    }
                }
            }
        }

        protected override void OnInputDeviceDown(InputEventArgs e)
        {
            // Passed straight to the base even when not manipulable. Only the later capture, move,
            // lost-capture and up stages are gated by IsManipulable.
            base.OnInputDeviceDown(e);
        }

        protected override void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // When not manipulable, capture, move and lost-capture events skip the base handling,
            // so the contact cannot move the container.
            if (IsManipulable)
            {
                base.OnGotInputDeviceCapture(e);
            }
        }

        protected override void OnInputDeviceMove(InputEventArgs e)
        {
            if (IsManipulable)
            {
                base.OnInputDeviceMove(e);
            }
        }

        protected override void OnLostInputDeviceCapture(InputEventArgs e)
        {
            if (IsManipulable)
            {
                base.OnLostInputDeviceCapture(e);
            }
        }

        protected override void OnInputDeviceUp(InputEventArgs e)
        {
            // When not manipulable, the device is released and the event marked handled, so a
            // pinned, minimized or maximized container does not keep the capture.
            if (IsManipulable)
            {
                base.OnInputDeviceUp(e);
            }
            else
            {
                e.Device.Capture(null);
                e.Handled = true;
            }
        }

        #endregion Manipulable

        #region Minimize/Maximize/Normal state

        /// <summary>
        /// Called when [container interface height changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs&lt;System.Double&gt;" /> instance containing the event data.</param>
        protected override void OnContainerInterfaceHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Until the base has recorded that a height was set, view model height changes also
            // update the original height used when leaving minimized state. The base handler,
            // which applies the height, runs only in normal state, so minimized or maximized
            // geometry is not disturbed.
            if (!m_bHasHeightBeenSet)
            {
                m_dOriginalHeight = args.NewValue;
            }

            if (IsMinimized == false && IsMaximized == false)
                base.OnContainerInterfaceHeightChanged(sender, args);
        }

        /// <summary>
        /// Called when [container interface width changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs&lt;System.Double&gt;" /> instance containing the event data.</param>
        protected override void OnContainerInterfaceWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Same rule as for height: the original width is tracked until the base records a set
            // width, and the new width is applied only in normal state.
            if (!m_bHasWidthBeenSet)
            {
                m_dOriginalWidth = args.NewValue;
            }

            if (IsMinimized == false && IsMaximized == false)
                base.OnContainerInterfaceWidthChanged(sender, args);
        }

        /// <summary>
        /// Called when [container interface orientation changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs&lt;System.Double&gt;" /> instance containing the event data.</param>
        protected override void OnContainerInterfaceOrientationChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Same rule for orientation: the original is tracked until set, and the new
            // orientation is applied only in normal state.
            if (!m_bHasOrientationBeenSet)
            {
                m_dOriginalOrientation = args.NewValue;
            }

            if (IsMinimized == false && IsMaximized == false)
                base.OnContainerInterfaceOrientationChanged(sender, args);
        }

        protected override void OnContainerInterfaceVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            // IsTemporaryChanged is moved from the old visual to the new one around the base
            // handling, so only the current visual can show the toolbar. A visual that is already
            // temporary shows it at once.
            if (args.OldValue != null)
            {
                args.OldValue.IsTemporaryChanged -= OnIsTemporaryAssetChanged;
            }

            base.OnContainerInterfaceVisualChanged(sender, args);

            if (args.NewValue != null)
            {
                if (args.NewValue.IsTemporary)
                {
                    NeedsToolbarTemporary = true;
                }
                args.NewValue.IsTemporaryChanged += OnIsTemporaryAssetChanged;
            }
        }

        protected virtual void OnIsTemporaryAssetChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Only a change to true shows the toolbar. A change to false lets the running timer
            // end it.
            if (args.NewValue == true)
            {
                NeedsToolbarTemporary = true;
            }
        }

        #region Properties

        #region IsMinimized

        /// <summary>
        /// Read-only, default false, and set only through SetIsMinimized by the switch methods. A
        /// change recomputes the content relation.
        /// </summary>
        private static readonly DependencyPropertyKey IsMinimizedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMinimized", typeof(bool),
            typeof(IFWAbstractManipulableScatterViewContainerControl), new FrameworkPropertyMetadata(
                false, OnIsMinimizedChanged));

        /// <summary>
        /// Gets the <see cref="IsMinimized"/> property. 
        /// This dependency property 
        /// indicates that the SVI is minimized.
        /// </summary>
        [Description("Gets the IsMinimized property. This dependency property " +
            "indicates that the SVI is minimized.")]
        [Category("IFWAbstractManipulableScatterViewContainerControl Properties")]
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
        }

        protected void SetIsMinimized(bool value)
        {
            SetValue(IsMinimizedPropertyKey, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsMinimized"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty = IsMinimizedPropertyKey.DependencyProperty;

        private static void OnIsMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractManipulableScatterViewContainerControl source =
                (IFWAbstractManipulableScatterViewContainerControl)d;
            bool oldIsMinimized = (bool)e.OldValue;
            bool newIsMinimized = source.IsMinimized;
            source.OnIsMinimizedChanged(oldIsMinimized, newIsMinimized);
        }

        #endregion IsMinimized

        #region IsMaximized

        /// <summary>
        /// Read-only, default false. SwitchToMaximized sets it, and the other switch methods clear
        /// it; a change recomputes the content relation.
        /// </summary>
        private static readonly DependencyPropertyKey IsMaximizedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMaximized", typeof(bool),
            typeof(IFWAbstractManipulableScatterViewContainerControl), new FrameworkPropertyMetadata(
                false, OnIsMaximizedChanged));

        /// <summary>
        /// Gets the <see cref="IsMaximized"/> property. 
        /// This dependency property 
        /// indicates that the SVI is maximized.
        /// </summary>
        [Category("IFWAbstractManipulableScatterViewContainerControl Properties")]
        [Description("Gets the IsMaximized property. This dependency property " +
            "indicates that the SVI is minimized.")]
        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
        }

        protected void SetIsMaximized(bool value)
        {
            SetValue(IsMaximizedPropertyKey, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsMaximized"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty = IsMaximizedPropertyKey.DependencyProperty;

        private static void OnIsMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractManipulableScatterViewContainerControl source =
                (IFWAbstractManipulableScatterViewContainerControl)d;
            bool oldIsMaximized = (bool)e.OldValue;
            bool newIsMaximized = source.IsMaximized;
            source.OnIsMaximizedChanged(oldIsMaximized, newIsMaximized);
        }

        #endregion IsMaximized

        #endregion Properties

        #region Routed Events

        #region Maximized

        /// <summary>
        /// Identifies the <see cref="Maximized"/> routed event.
        /// </summary>
        public static readonly RoutedEvent MaximizedEvent = EventManager.RegisterRoutedEvent("Maximized",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAbstractManipulableScatterViewContainerControl));

        /// <summary>
        /// Occurs when SVI is maximized.
        /// </summary>
        public event RoutedEventHandler Maximized
        {
            add { AddHandler(MaximizedEvent, value); }
            remove { RemoveHandler(MaximizedEvent, value); }
        }

        /// <summary>
        /// Raises the bubbling Maximized event from this control and returns the args, so callers
        /// can check whether a handler marked it handled.
        /// </summary>
        protected RoutedEventArgs RaiseMaximizedEvent()
        {
            return RaiseMaximizedEvent(this);
        }

        /// <summary>
        /// Static form for any target. A null target raises nothing and returns null, and the
        /// bubbling route lets ancestors of the target handle the event.
        /// </summary>
        internal static RoutedEventArgs RaiseMaximizedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = MaximizedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion Maximized

        #region Unmaximized

        /// <summary>
        /// Identifies the <see cref="Unmaximized"/> routed event.
        /// </summary>
        public static readonly RoutedEvent UnmaximizedEvent = EventManager.RegisterRoutedEvent("Unmaximized",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAbstractManipulableScatterViewContainerControl));

        /// <summary>
        /// Occurs when SVI is unmaximized.
        /// </summary>
        public event RoutedEventHandler Unmaximized
        {
            add { AddHandler(UnmaximizedEvent, value); }
            remove { RemoveHandler(UnmaximizedEvent, value); }
        }

        protected RoutedEventArgs RaiseUnmaximizedEvent()
        {
            return RaiseUnmaximizedEvent(this);
        }

        /// <summary>
        /// Same pattern for Unmaximized: a null target raises nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseUnmaximizedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = UnmaximizedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion Unmaximized

        #region Minimized

        /// <summary>
        /// Identifies the <see cref="Minimized"/> routed event.
        /// </summary>
        public static readonly RoutedEvent MinimizedEvent = EventManager.RegisterRoutedEvent("Minimized",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAbstractManipulableScatterViewContainerControl));

        /// <summary>
        /// Occurs when SVI is minimized.
        /// </summary>
        public event RoutedEventHandler Minimized
        {
            add { AddHandler(MinimizedEvent, value); }
            remove { RemoveHandler(MinimizedEvent, value); }
        }

        protected RoutedEventArgs RaiseMinimizedEvent()
        {
            return RaiseMinimizedEvent(this);
        }

        internal static RoutedEventArgs RaiseMinimizedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = MinimizedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion Minimized

        #region Unminimized

        /// <summary>
        /// Identifies the <see cref="Unminimized"/> routed event.
        /// </summary>
        public static readonly RoutedEvent UnminimizedEvent = EventManager.RegisterRoutedEvent("Unminimized",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAbstractManipulableScatterViewContainerControl));

        /// <summary>
        /// Occurs when SVI is unminimized.
        /// </summary>
        public event RoutedEventHandler Unminimized
        {
            add { AddHandler(UnminimizedEvent, value); }
            remove { RemoveHandler(UnminimizedEvent, value); }
        }

        protected RoutedEventArgs RaiseUnminimizedEvent()
        {
            return RaiseUnminimizedEvent(this);
        }

        internal static RoutedEventArgs RaiseUnminimizedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = UnminimizedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion Unminimized

        #endregion Routed Events

        protected virtual void OnContainerInterfaceInitialViewStateChanged(object sender,
            IFWPropertyChangedEventArgs<ScatterViewInitialViewStates> args)
        {
            // InitialViewState writes made by this control's own completion delegates arrive while
            // m_bIgnoreInitialViewStateChanged is true and are ignored, which avoids a second
            // switch. Any other change starts a 300 ms animated switch.
            if (!m_bIgnoreInitialViewStateChanged)
            {
                UpdateInitialViewState(false);
            }
        }

        protected virtual void OnMaximizeAnimationRequested(object sender, IFWAnimationRequestedEventArgs args)
        {
            // Requests from the view model are honoured only after the template is applied. The
            // requested timing, easing, repeat settings and completion delegate pass straight to
            // SwitchToMaximized with init false, so an already maximized container ignores the
            // request.
            if (m_bHasTemplateBeenApplied && ContainerInterface != null &&
                ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                SwitchToMaximized(args.Duration, args.RepeatCount, args.DelayBeforeRepeat,
                    args.Easing, args.ResetAtEnd, args.RepeatBehavior, args.EndAnimationDelegate, false);
            }
        }

        protected virtual void OnMinimizeAnimationRequested(object sender, IFWAnimationRequestedEventArgs args)
        {
            // Same rule as the maximize request; an already minimized container ignores it.
            if (m_bHasTemplateBeenApplied && ContainerInterface != null &&
                ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                SwitchToMinimized(args.Duration, args.RepeatCount, args.DelayBeforeRepeat,
                                 args.Easing, args.ResetAtEnd, args.RepeatBehavior, args.EndAnimationDelegate, false);
            }
        }

        protected virtual void OnGoToNormalAnimationRequested(object sender, IFWAnimationRequestedEventArgs args)
        {
            // Same rule again; a container already in normal state ignores it because
            // SwitchToNormal returns early.
            if (m_bHasTemplateBeenApplied && ContainerInterface != null &&
                ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                SwitchToNormal(args.Duration, args.RepeatCount, args.DelayBeforeRepeat,
                    args.Easing, args.ResetAtEnd, args.RepeatBehavior, args.EndAnimationDelegate, false);
            }
        }

        protected void OnContainerInterfaceMinimizePositionChanged(object sender,
            IFWPropertyChangedEventArgs<MinimizePositions> args)
        {
            // The minimize position and the button and icon settings only affect which parts are
            // shown, so their handlers just refresh the button status.
            UpdateControlButtonStatus();
        }

        protected void OnContainerInterfaceShowMaximizeButtonChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlButtonStatus();
        }

        void OnContainerInterfaceShowMinimizedButtonChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlButtonStatus();
        }

        protected void OnContainerInterfaceMinimizedIconImageChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            // Pressed and normal image changes share this handler, which also reloads the icon
            // bitmap.
            UpdateControlButtonStatus();
            UpdateMinimizedIconImages();
        }

        protected void OnContainerInterfaceAllowMoveWhenMinimizedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlButtonStatus();
        }

        void OnContainerInterfaceMinimizedYChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Applies only while minimized with MinimizeToFixedPosition: a new MinimizedY moves
            // the center vertically and keeps X. Other minimize positions keep the current center.
            if (m_bHasTemplateBeenApplied && IsMinimized &&
                ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM containerVM =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                if (containerVM.MinimizePosition == MinimizePositions.MinimizeToFixedPosition)
                {
                    Center = new Point(Center.X, containerVM.MinimizedY);
                }
            }
        }

        void OnContainerInterfaceMinimizedXChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Horizontal counterpart: a new MinimizedX moves the center and keeps Y, only with a
            // fixed minimize position.
            if (m_bHasTemplateBeenApplied && IsMinimized &&
                ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM containerVM =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                if (containerVM.MinimizePosition == MinimizePositions.MinimizeToFixedPosition)
                {
                    Center = new Point(containerVM.MinimizedX, Center.Y);
                }
            }
        }

        void OnContainerInterfaceMinimizedHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Unlike the position, the minimized height, width and orientation apply at once
            // whatever the minimize position is, as long as the container is minimized and the
            // template is applied.
            if (m_bHasTemplateBeenApplied && IsMinimized &&
                ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM containerVM =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                Height = containerVM.MinimizedHeight;
            }
        }

        void OnContainerInterfaceMinimizedWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (m_bHasTemplateBeenApplied && IsMinimized &&
                ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM containerVM =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                Width = containerVM.MinimizedWidth;
            }
        }
        void OnContainerInterfaceMinimizedOrientationChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (m_bHasTemplateBeenApplied && IsMinimized &&
                ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM containerVM =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                Orientation = containerVM.MinimizedOrientation;
            }
        }



        #region Event handlers.
        //
        // Event handlers.
        //

        #region Full screen button click event.

        /// <summary>
        /// Called when [fullscreen button clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        protected void OnFullscreenButtonClicked(object sender, RoutedEventArgs e)
        {
            // Toggles only between Maximized and Normal; while minimized, the click changes
            // nothing. The actual switch happens in OnContainerInterfaceInitialViewStateChanged
            // when the view model reports the change.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Maximized)
                {
                    abstractContainerVM.InitialViewState = ScatterViewInitialViewStates.Normal;
                }
                else if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Normal)
                {
                    abstractContainerVM.InitialViewState = ScatterViewInitialViewStates.Maximized;
                }
            }
        }

        #endregion Full screen button click event.

        #region Minimize button click event.

        protected void OnMinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                // Requests minimized state through the view model. If the nested view is a tool
                // asset view, that tool is also deactivated.
                abstractContainerVM.InitialViewState = ScatterViewInitialViewStates.Minimized;
                if (ContainerInterface != null && ContainerInterface.NestedView is IIFWToolAssetView)
                {
                    (ContainerInterface.NestedView as IIFWToolAssetView).IsToolActivated = false;
                }
            }
        }

        #endregion Minimize button click event.

        #region Minimized icon event.

        protected void OnMinimizedIconTouchDown(object sender, TouchEventArgs e)
        {
            // Only the first contact is tracked and captured. Further contacts are marked handled
            // but ignored until LostTouchCapture clears m_refMinimizedIconContact.
            if (m_refMinimizedIconContact == null)
            {
                m_refMinimizedIconContact = e.TouchDevice;
                m_refPARTMinimizedIcon.CaptureTouch(m_refMinimizedIconContact);
            }

            e.Handled = true;
        }

        protected void OnMinimizedIconGotTouchCapture(object sender, TouchEventArgs e)
        {
            // The press begins once capture is confirmed for the tracked contact, not on touch
            // down.
            if (e.TouchDevice == m_refMinimizedIconContact)
            {
                Point ptContactPosition = e.GetTouchPoint(null).Position;
                BeginMinimizedIconManipulation(ptContactPosition);
            }

            e.Handled = true;
        }

        protected void OnMinimizedIconTouchMove(object sender, TouchEventArgs e)
        {
            // Moves from other contacts are swallowed without effect.
            if (e.TouchDevice == m_refMinimizedIconContact)
            {
                Point ptContactPosition = e.GetTouchPoint(null).Position;
                UpdateMinimizedIconManipulation(ptContactPosition);
            }

            e.Handled = true;
        }

        protected void OnMinimizedTouchLostTouchCapture(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == m_refMinimizedIconContact)
            {
                // The end position is taken relative to the icon, so EndMinimizedIconManipulation
                // can test whether the release lies inside it. The contact slot is then freed for
                // the next touch.
                Point ptContactPosition = e.GetTouchPoint(m_refPARTMinimizedIcon).Position;
                EndMinimizedIconManipulation(ptContactPosition);
                m_refMinimizedIconContact = null;
            }

            e.Handled = true;
        }

        protected void OnMinimizedIconMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The mouse path mirrors the touch path: capture on press, begin on capture, update
            // only while the icon holds capture, and end on losing capture.
            m_refPARTMinimizedIcon.CaptureMouse();
            e.Handled = true;
        }

        protected void OnMinimizedIconGotMouseCapture(object sender, MouseEventArgs e)
        {
            Point ptContactPosition = e.GetPosition(null);
            BeginMinimizedIconManipulation(ptContactPosition);

            e.Handled = true;
        }

        protected void OnMinimizedIconMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.Captured == m_refPARTMinimizedIcon)
            {
                Point ptContactPosition = e.GetPosition(null);
                UpdateMinimizedIconManipulation(ptContactPosition);
                e.Handled = true;
            }
        }

        protected void OnMinimizedIconLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing the capture ends the manipulation, using the position relative to the icon
            // for the tap test.
            Point ptContactPosition = e.GetPosition(m_refPARTMinimizedIcon);
            EndMinimizedIconManipulation(ptContactPosition);

            e.Handled = true;
        }

        #endregion Minimized icon event.

        #endregion Event handlers.

        protected override void CommandContainerResizeCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
        {
            // Resize commands can run only in normal state.
            eventArgs.CanExecute = IsMinimized == false && IsMaximized == false;
        }

        protected void ManageEndAnimationEvents(bool resetAtEnd, Point ptTargetCenterPosition, Size sizTargetSize, double dTargetOrientation)
        {
            // Completion step of every animated transition, run after the end delegate. The
            // storyboard uses FillBehavior.Stop, so the animated values are released when it ends,
            // and writing the targets here keeps the container at its final geometry. Width,
            // height and orientation reach the view model only in Normal state, while X and Y are
            // always written.
            Center = ptTargetCenterPosition;
            Orientation = dTargetOrientation;
            Width = sizTargetSize.Width;
            Height = sizTargetSize.Height;

            IFWAbstractManipulableScatterViewContainerVM abstractContainerVM =
                ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

            if (abstractContainerVM != null)
            {
                // The old state comes from the view model. The switch below uses it to decide
                // between returning to it and announcing that it was left.
                ScatterViewInitialViewStates prevInitialViewState = abstractContainerVM.GetOldViewState();
                ScatterViewInitialViewStates currentViewState = abstractContainerVM.InitialViewState;

                if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Normal)
                {
                    abstractContainerVM.Width = sizTargetSize.Width;
                    abstractContainerVM.Height = sizTargetSize.Height;
                    abstractContainerVM.Orientation = dTargetOrientation;
                }

                abstractContainerVM.X = ptTargetCenterPosition.X;
                abstractContainerVM.Y = ptTargetCenterPosition.Y;

                switch (prevInitialViewState)
                {
                    case ScatterViewInitialViewStates.Minimized:

                        // With resetAtEnd, the container snaps back to the old state with a
                        // zero-length switch, whose delegate restores InitialViewState while the
                        // ignore flag is set. Without it, the view model and routed events for
                        // leaving the old state are raised.
                        if (resetAtEnd)
                        {
                            SwitchToMinimized(0, 1, 0, IFWTweeningTypes.eEaseInOut, false, IFWAnimationRepeatBehaviors.Default, () =>
                            {
                                IFWAbstractManipulableScatterViewContainerVM refContainer = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                                if (refContainer != null)
                                {
                                    refContainer.InitialViewState = ScatterViewInitialViewStates.Minimized;
                                }
                            }, false);
                        }
                        else
                        {
                            abstractContainerVM.RaiseUnminimized();
                            RaiseUnminimizedEvent();
                        }

                        break;
                    case ScatterViewInitialViewStates.Maximized:

                        if (resetAtEnd)
                        {
                            SwitchToMaximized(0, 1, 0, IFWTweeningTypes.eEaseInOut, false, IFWAnimationRepeatBehaviors.Default, () =>
                            {
                                IFWAbstractManipulableScatterViewContainerVM refContainer = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                                if (refContainer != null)
                                {
                                    refContainer.InitialViewState = ScatterViewInitialViewStates.Maximized;
                                }
                            }, false);
                        }
                        else
                        {
                            abstractContainerVM.RaiseUnmaximized();
                            RaiseUnmaximizedEvent();
                        }

                        break;
                    case ScatterViewInitialViewStates.Normal:

                        if (resetAtEnd)
                        {
                            SwitchToNormal(0, 1, 0, IFWTweeningTypes.eEaseInOut, false, IFWAnimationRepeatBehaviors.Default, () =>
                            {
                                IFWAbstractManipulableScatterViewContainerVM refContainer = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                                if (refContainer != null)
                                {
                                    refContainer.InitialViewState = ScatterViewInitialViewStates.Normal;
                                }
                            }, false);
                        }
                        break;
                }

                // Only a transition that stays in its new state raises Minimized or Maximized and
                // refreshes the buttons. Entering Normal raises no event here.
                if (resetAtEnd == false)
                {
                    switch (currentViewState)
                    {
                        case ScatterViewInitialViewStates.Minimized:
                            abstractContainerVM.RaiseMinimized();
                            RaiseMinimizedEvent();
                            break;
                        case ScatterViewInitialViewStates.Maximized:
                            abstractContainerVM.RaiseMaximized();
                            RaiseMaximizedEvent();
                            break;
                    }

                    UpdateControlButtonStatus();
                }
            }
        }

        /// <summary>
        /// Called when [is minimized changed].
        /// </summary>
        /// <param name="oldIsMinimized">if set to <c>true</c> [old is minimized].</param>
        /// <param name="newIsMinimized">if set to <c>true</c> [new is minimized].</param>
        protected virtual void OnIsMinimizedChanged(bool oldIsMinimized, bool newIsMinimized)
        {
            // Entering or leaving minimized state changes the precedence of the content relation,
            // so it is recomputed.
            UpdateContainerContentRelation();
        }

        /// <summary>
        /// Called when [is maximized changed].
        /// </summary>
        /// <param name="oldIsMaximized">if set to <c>true</c> [old is maximized].</param>
        /// <param name="newIsMaximized">if set to <c>true</c> [new is maximized].</param>
        protected virtual void OnIsMaximizedChanged(bool oldIsMaximized, bool newIsMaximized)
        {
            // Same for maximized state.
            UpdateContainerContentRelation();
        }

        /// <summary>
        /// Raises the view model state events when the initial view visual state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="VisualStateChangedEventArgs"/> instance containing the event data.</param>
        protected void OnInitialViewsVisualStateGroupCurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Maps visual-state changes to view model events by state name. Leaving Minimized or
            // Maximized raises the matching 'un' event, entering raises the state's event, and
            // Normal raises nothing. The routed events are not raised here.
            VisualState refOldState = e.OldState;
            VisualState refNewState = e.NewState;

            IFWAbstractManipulableScatterViewContainerVM refContainer =
                ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

            if (refContainer != null)
            {
                if (refOldState != null)
                {
                    switch (refOldState.Name)
                    {
                        case "Minimized":
                            refContainer.RaiseUnminimized();
                            break;
                        case "Maximized":
                            refContainer.RaiseUnmaximized();
                            break;
                    }
                }

                if (refNewState != null)
                {
                    switch (refNewState.Name)
                    {
                        case "Minimized":
                            refContainer.RaiseMinimized();
                            break;
                        case "Maximized":
                            refContainer.RaiseMaximized();
                            break;
                    }
                }
            }
        }

        #region TemporaryDisplaying

        #region NeedsToolbarTemporary

        /// <summary>
        /// Gets or sets a value indicating whether [toolbar needs to be temporary displayed].
        /// </summary>
        /// <value><c>true</c> if [toolbar needs to be temporary displayed]; otherwise, <c>false</c>.</value>
        public bool NeedsToolbarTemporary
        {
            get
            {
                return m_refNeedsToolbarTemporary;
            }
            // The setter calls HandleNeedsToolbarTemporaryChanged on every assignment, even when
            // the value is unchanged, so setting true again restarts the timer.
            set
            {
                bool oldValue = m_refNeedsToolbarTemporary;
                m_refNeedsToolbarTemporary = value;
                HandleNeedsToolbarTemporaryChanged(oldValue, m_refNeedsToolbarTemporary);
            }
        }

        #endregion NeedsToolbarTemporary

        /// <summary>
        /// Handles the timer elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        protected void OnToolbarTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is posted to
            // the dispatcher. There the timer is stopped, since it would otherwise fire every 5000
            // ms, and the flag is cleared, which sends the content back to front unless something
            // else keeps the container there. The null check covers a timer disposed before the
            // posted action runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (m_timTemporaryToolbarTimer != null)
                    {
                        m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                        m_timTemporaryToolbarTimer.Stop();
                    }
                    NeedsToolbarTemporary = false;
                }));
        }

        #endregion TemporaryDisplaying

        protected override void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsActiveChanged(e);

            bool isActive = (bool)e.NewValue;

            // Deactivation clears the drag start point, shows the toolbar and raises Manipulated.
            // A drag over a target is dropped at once; a drag with no current target is left for
            // OnInertiaStopped.
            if (isActive == false)
            {
                m_refStartActivationPoint = null;
                NeedsToolbarTemporary = true;

                if (ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
                {
                    (ContainerInterface as IFWAbstractManipulableScatterViewContainerVM).RaiseManipulated();
                }

                if (m_bIsDragged && m_refCurrentDropTarget != null)
                {
                    DropItem();
                }
            }
            else
            {
                // Activation records the center so OnCenterChanged can measure the drag distance,
                // and raises ManipulationStarted.
                m_refStartActivationPoint = new Point(Center.X, Center.Y);

                if (ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
                {
                    (ContainerInterface as IFWAbstractManipulableScatterViewContainerVM).RaiseManipulationStarted();
                }
            }
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            // Any touch or left click in the container is seen here in the preview phase, before
            // children handle it, and restarts the temporary toolbar.
            base.OnPreviewTouchDown(e);
            NeedsToolbarTemporary = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            NeedsToolbarTemporary = true;
        }



        /// <summary>
        /// Handles the needs toolbar temporary changed.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refNewValue">if set to <c>true</c> [ref new value].</param>
        protected virtual void HandleNeedsToolbarTemporaryChanged(bool refOldValue, bool refNewValue)
        {
            // Each true assignment restarts the countdown. The handler is detached before it is
            // attached, so exactly one subscription exists, and Stop then Start begins a fresh
            // 5000 ms interval. False assignments leave the timer alone, and the content relation
            // is recomputed in both cases.
            if (NeedsToolbarTemporary == true && m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Elapsed += OnToolbarTimerElapsed;
                m_timTemporaryToolbarTimer.Start();
            }
            UpdateContainerContentRelation();
        }

        protected void SwitchToNormal(long duration, long repeatCount, long timeBeforeRepeat,
            IFWTweeningTypes tweeningType, bool resetAtEnd, IFWAnimationRepeatBehaviors repeatBehavior,
            Action endAnimationDelegate, bool bIsInit)
        {
            // Leaves minimized or maximized state. It returns early when the container is already
            // normal, unless it runs in init mode.
            if (IsMinimized == false && IsMaximized == false && bIsInit == false)
            {
                return;
            }

            // Coming from minimized state, the current icon center becomes the normal center. Size
            // and orientation come from the original values, unless those are NaN, in which case
            // the stored normal values are kept.
            if (IsMinimized == true)
            {
                m_ptNormalStateCenter = Center;

                m_dNormalStateWidth = Double.IsNaN(m_dOriginalWidth) ? m_dNormalStateWidth : m_dOriginalWidth;
                m_dNormalStateHeight = Double.IsNaN(m_dOriginalHeight) ? m_dNormalStateHeight : m_dOriginalHeight;
                m_dNormalStateOrientation = Double.IsNaN(m_dOriginalOrientation) ? m_dNormalStateOrientation : m_dOriginalOrientation;
            }

            // Both flags are cleared before UpdateMinMaxSize, so the min and max constraints are
            // bound back to the view model.
            SetIsMinimized(false);
            SetIsMaximized(false);
            UpdateMinMaxSize();

            VisualStateManager.GoToState(this, "Normal", false);
            UpdateControlButtonStatus();

            UnbindFromMinimizedIconEvents();

            // Animates only when a backup exists and a positive duration is given. Otherwise the
            // instant path below runs.
            if (m_bPropertiesBackuped && duration > 0)
            {
                if (m_bNeedToRecomputeMeasure)
                {
                    // Measures again only when the content lacks an original width or height. The
                    // content is measured within the stored normal size and its desired size is
                    // taken. If one original dimension is known, that dimension is kept and the
                    // other is scaled by the same ratio.
                    if (this.HasOriginalWidth == false || this.HasOriginalHeight == false)
                    {
                        if (Content is UIElement)
                        {
                            UIElement refContentElement = Content as UIElement;
                            m_refPreferredSize = new Size(Double.NaN, Double.NaN);

                            var storedWidth = m_dNormalStateWidth;
                            var storedHeight = m_dNormalStateHeight;

                            refContentElement.Measure(new Size(m_dNormalStateWidth, m_dNormalStateHeight));

                            m_dNormalStateWidth = refContentElement.DesiredSize.Width;
                            m_dNormalStateHeight = refContentElement.DesiredSize.Height;

                            // Example: stored 400 x 300 and desired 200 x 100 with an original
                            // width give ratio 400 / 200 = 2, so the normal size becomes 400 x
                            // 200.
                            if (this.HasOriginalWidth)
                            {
                                var ratio = storedWidth / m_dNormalStateWidth;
                                m_dNormalStateWidth = storedWidth;
                                m_dNormalStateHeight *= ratio;
                            }
                            else if (this.HasOriginalHeight)
                            {
                                var ratio = storedHeight / m_dNormalStateHeight;
                                m_dNormalStateHeight = storedHeight;
                                m_dNormalStateWidth *= ratio;
                            }
                        }
                    }
                }

                ConfigureTransitionAnimation(m_ptNormalStateCenter,
                    new Size(m_dNormalStateWidth, m_dNormalStateHeight), m_dNormalStateOrientation,
                    duration, repeatCount, timeBeforeRepeat, tweeningType, resetAtEnd, repeatBehavior, endAnimationDelegate);
            }
            else
            {
                // Instant path: the end delegate runs with the ignore flag set, so its
                // InitialViewState write does not start another switch.
                m_bIgnoreInitialViewStateChanged = true;
                if (endAnimationDelegate != null)
                {
                    endAnimationDelegate();
                }
                m_bIgnoreInitialViewStateChanged = false;

                // The stored geometry is applied only when a backup exists and no new measure is
                // pending; otherwise the current values stay.
                if (m_bPropertiesBackuped && m_bNeedToRecomputeMeasure == false)
                {
                    Center = m_ptNormalStateCenter;
                    Width = m_dNormalStateWidth;
                    Height = m_dNormalStateHeight;
                    Orientation = m_dNormalStateOrientation;
                }
            }

            // Normal state is always manipulable, and the pending measure request is consumed
            // whichever path ran.
            SetIsManipulable(true);
            m_bNeedToRecomputeMeasure = false;
        }


        /// <summary>
        /// Removes exactly the fifteen subscriptions added by
        /// BindToInitialViewStatesContainerInterfaceEvents.
        /// </summary>
        void UnbindFromInitialViewStatesContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            refContainer.MinimizedWidthChanged -= OnContainerInterfaceMinimizedWidthChanged;
            refContainer.MinimizedHeightChanged -= OnContainerInterfaceMinimizedHeightChanged;
            refContainer.MinimizedOrientationChanged -= OnContainerInterfaceMinimizedOrientationChanged;
            refContainer.MinimizedXChanged -= OnContainerInterfaceMinimizedXChanged;
            refContainer.MinimizedYChanged -= OnContainerInterfaceMinimizedYChanged;
            refContainer.MinimizePositionChanged -= OnContainerInterfaceMinimizePositionChanged;
            refContainer.MinimizedImageChanged -= OnContainerInterfaceMinimizedIconImageChanged;
            refContainer.MinimizedPressedImageChanged -= OnContainerInterfaceMinimizedIconImageChanged;
            refContainer.AllowMoveWhenMinimizedChanged -= OnContainerInterfaceAllowMoveWhenMinimizedChanged;
            refContainer.ShowMaximizeButtonChanged -= OnContainerInterfaceShowMaximizeButtonChanged;
            refContainer.ShowMinimizedButtonChanged -= OnContainerInterfaceShowMinimizedButtonChanged;
            refContainer.InitialViewStateChanged -= OnContainerInterfaceInitialViewStateChanged;
            refContainer.MaximizeAnimationRequested -= OnMaximizeAnimationRequested;
            refContainer.MinimizeAnimationRequested -= OnMinimizeAnimationRequested;
            refContainer.GoToNormalAnimationRequested -= OnGoToNormalAnimationRequested;
        }

        void BindToInitialViewStatesContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            refContainer.MinimizedWidthChanged += OnContainerInterfaceMinimizedWidthChanged;
            refContainer.MinimizedHeightChanged += OnContainerInterfaceMinimizedHeightChanged;
            refContainer.MinimizedOrientationChanged += OnContainerInterfaceMinimizedOrientationChanged;
            refContainer.MinimizedXChanged += OnContainerInterfaceMinimizedXChanged;
            refContainer.MinimizedYChanged += OnContainerInterfaceMinimizedYChanged;
            refContainer.MinimizePositionChanged += OnContainerInterfaceMinimizePositionChanged;
            refContainer.MinimizedImageChanged += OnContainerInterfaceMinimizedIconImageChanged;
            refContainer.MinimizedPressedImageChanged += OnContainerInterfaceMinimizedIconImageChanged;
            refContainer.AllowMoveWhenMinimizedChanged += OnContainerInterfaceAllowMoveWhenMinimizedChanged;
            refContainer.ShowMaximizeButtonChanged += OnContainerInterfaceShowMaximizeButtonChanged;
            refContainer.ShowMinimizedButtonChanged += OnContainerInterfaceShowMinimizedButtonChanged;
            refContainer.InitialViewStateChanged += OnContainerInterfaceInitialViewStateChanged;
            refContainer.MaximizeAnimationRequested += OnMaximizeAnimationRequested;
            refContainer.MinimizeAnimationRequested += OnMinimizeAnimationRequested;
            refContainer.GoToNormalAnimationRequested += OnGoToNormalAnimationRequested;
        }

        /// <summary>
        /// Updates the state of the initial view.
        /// </summary>
        protected void UpdateInitialViewState(bool bIsInit)
        {
            // Maps the view model's InitialViewState to a switch and does nothing before the
            // template is applied. Init mode uses duration 0; otherwise
            // TimeSpan.FromMilliseconds(300).Ticks gives 3,000,000 ticks, which
            // ConfigureTransitionAnimation turns back into 300 ms. Each branch posts its switch
            // through InvokeOnUIThread and returns.
            if (m_bHasTemplateBeenApplied)
            {
                long duration = bIsInit ? 0 : TimeSpan.FromMilliseconds(300).Ticks;

                if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
                {
                    IFWAbstractManipulableScatterViewContainerVM abstractContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                    if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Maximized)
                    {
                        // Skipped when already maximized, except in init mode, which always
                        // reapplies the state.
                        if (IsMaximized == false || bIsInit)
                        {
                            this.InvokeOnUIThread(
                                new Action(() =>
                                {
                                    SwitchToMaximized(duration, 1, 0,
                                        IFWTweeningTypes.eLinear, false, IFWAnimationRepeatBehaviors.Default, null,
                                        bIsInit);
                                }), DispatcherPriority.Normal);

                            return;
                        }
                    }

                    if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Minimized)
                    {
                        // Skipped when already minimized, except in init mode.
                        if (IsMinimized == false || bIsInit)
                        {
                            this.InvokeOnUIThread(
                                new Action(() =>
                                {
                                    SwitchToMinimized(duration, 1, 0,
                                        IFWTweeningTypes.eLinear, false, IFWAnimationRepeatBehaviors.Default, null,
                                        bIsInit);
                                }), DispatcherPriority.Normal);

                            return;
                        }
                    }

                    if (abstractContainerVM.InitialViewState == ScatterViewInitialViewStates.Normal)
                    {
                        // Normal state is reapplied only when leaving minimized or maximized
                        // state, or in init mode.
                        if (IsMaximized == true || IsMinimized == true || bIsInit == true)
                        {
                            this.InvokeOnUIThread(
                                new Action(() =>
                                {
                                    SwitchToNormal(duration, 1, 0,
                                        IFWTweeningTypes.eLinear, false, IFWAnimationRepeatBehaviors.Default, null,
                                        bIsInit);
                                }), DispatcherPriority.Normal);

                            return;
                        }
                    }
                }
            }
        }

        protected void SwitchToMinimized(long duration, long repeatCount, long timeBeforeRepeat,
            IFWTweeningTypes tweeningType, bool resetAtEnd, IFWAnimationRepeatBehaviors repeatBehavior,
            Action endAnimationDelegate, bool bIsInit)
        {
            // Enters minimized state. It returns early when already minimized, unless it runs in
            // init mode.
            if (IsMinimized == true && bIsInit == false)
            {
                return;
            }

            // Whether the container was maximized is read before the flags change, because it
            // decides whether the geometry is backed up.
            bool bIsMaximized = IsMaximized;

            // The flags are set first, so UpdateMinMaxSize sets the minimum size to 0 while
            // keeping the maximum bound to the view model.
            SetIsMinimized(true);
            SetIsMaximized(false);
            UpdateMinMaxSize();

            VisualStateManager.GoToState(this, "Minimized", false);

            IFWAbstractManipulableScatterViewContainerVM refContainer =
                ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

            // Loads the icon image and starts listening to icon gestures. SwitchToNormal,
            // SwitchToMaximized and Dispose unbind those gestures again.
            UpdateMinimizedIconImages();
            BindToMinimizedIconEvents();
            UpdateControlButtonStatus();

            // Backs up the live geometry only when coming from normal state, so a maximized size
            // never replaces the normal backup.
            if (bIsMaximized == false)
            {
                BackupPositionProperties();
            }

            if (refContainer != null)
            {
                // The normal center and orientation are overwritten with the minimized values.
                // When leaving minimized state, SwitchToNormal takes the center from the icon's
                // position at that time.
                m_ptNormalStateCenter = new Point(refContainer.MinimizedX, refContainer.MinimizedY);
                m_dNormalStateOrientation = refContainer.MinimizedOrientation;

                // Animates to the minimized geometry, or sets it at once and runs the end delegate
                // with the ignore flag set.
                if (duration > 0)
                {
                    ConfigureTransitionAnimation(new Point(refContainer.MinimizedX, refContainer.MinimizedY),
                        new Size(refContainer.MinimizedWidth, refContainer.MinimizedHeight), refContainer.MinimizedOrientation,
                        duration, repeatCount, timeBeforeRepeat, tweeningType, resetAtEnd, repeatBehavior, endAnimationDelegate);
                }
                else
                {
                    Center = new Point(refContainer.MinimizedX, refContainer.MinimizedY);
                    Width = refContainer.MinimizedWidth;
                    Height = refContainer.MinimizedHeight;
                    Orientation = refContainer.MinimizedOrientation;

                    m_bIgnoreInitialViewStateChanged = true;

                    if (endAnimationDelegate != null)
                    {
                        endAnimationDelegate();
                    }

                    m_bIgnoreInitialViewStateChanged = false;
                }
            }
            else
            {
                // can't be thrown, meaning in case of debug will be ignored
                Console.WriteLine(this.GetType() + "::SwitchToMinimized: ContainerInterface is not an IFWAbstractManipulableScatterViewContainerVM");
            }

            // A minimized container is not directly manipulable; only the icon handlers move it.
            SetIsManipulable(false);
        }

        protected void SwitchToMaximized(long duration, long repeatCount,
            long timeBeforeRepeat, IFWTweeningTypes tweeningType, bool resetAtEnd,
            IFWAnimationRepeatBehaviors repeatBehavior, Action endAnimationDelegate, bool bIsInit)
        {
            // Enters maximized state: scaled to fit the parent inside the margins, centered in it,
            // with orientation 0. It returns early when already maximized, unless in init mode.
            if (IsMaximized == true && bIsInit == false)
            {
                return;
            }

            bool bIsMinimized = IsMinimized;
            // The normal size is read while the old flags are still set, because GetNormalSize
            // depends on them.
            Size normalSize = GetNormalSize();

            SetIsMinimized(false);
            SetIsMaximized(true);

            #region Inertia Stop
            // Turns off the first inertia behavior found among the attached behaviors, so leftover
            // motion does not keep moving the container once it is maximized.
            var behaviors =  Interaction.GetBehaviors(this);
            IFWScatterViewItemInertiaBehavior inertiaBehavior = null;
            foreach (var behavior in behaviors)
            {
                if (behavior is IFWScatterViewItemInertiaBehavior)
                {
                    inertiaBehavior = behavior as IFWScatterViewItemInertiaBehavior;
                    break;
                }
            }
            if (inertiaBehavior != null)
            {
                inertiaBehavior.IsInertiaActive = false;
            }
            #endregion
            
            UpdateMinMaxSize();

            VisualStateManager.GoToState(this, "Maximized", false);

            UpdateControlButtonStatus();

            UnbindFromMinimizedIconEvents();

            // Backs up the geometry only when coming from normal state, not from minimized state.
            if (bIsMinimized == false)
            {
                BackupPositionProperties();
            }

            // Fits into the visual parent's size when the parent is a FrameworkElement; otherwise
            // it uses this control's own actual size.
            double initialViewWidth = ActualWidth;
            double initialViewHeight = ActualHeight;

            FrameworkElement refInitParent = this.VisualParent as FrameworkElement;
            if (refInitParent != null)
            {
                initialViewWidth = refInitParent.ActualWidth;
                initialViewHeight = refInitParent.ActualHeight;
            }

            Rect refInitParentBounds = new Rect(0, 0, initialViewWidth, initialViewHeight);

            // Example: a 1920 x 1080 parent leaves 1920 - 2 x 80 = 1760 by 1080 - 2 x 30 = 1020
            // available. The target size is the normal size multiplied, axis by axis, by the ratio
            // IFWVisualHelper.ComputeUniformRatio returns for these two sizes, and the target
            // center is (960, 540).
            Size availableSize = new Size(refInitParentBounds.Width - 2.0 * MaximizedHorizontalMargin,
                refInitParentBounds.Height - 2.0 * MaximizedVerticalMargin);

            Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(normalSize, availableSize);
            Size targetSize = new Size(normalSize.Width * uniformRatio.Width, normalSize.Height * uniformRatio.Height);

            // Animated or instant, as in the other switches; the instant path runs the end
            // delegate with the ignore flag set.
            if (duration > 0)
            {
                ConfigureTransitionAnimation(new Point(initialViewWidth / 2, initialViewHeight / 2),
                    targetSize, 0, duration, repeatCount, timeBeforeRepeat,
                    tweeningType, resetAtEnd, repeatBehavior, endAnimationDelegate);
            }
            else
            {
                Center = new Point(initialViewWidth / 2, initialViewHeight / 2);
                Width = targetSize.Width;
                Height = targetSize.Height;
                Orientation = 0;

                m_bIgnoreInitialViewStateChanged = true;

                if (endAnimationDelegate != null)
                {
                    endAnimationDelegate();
                }

                m_bIgnoreInitialViewStateChanged = false;
            }

            SetIsManipulable(false);
        }

        /// <summary>
        /// Gets normal state size, depending on current state (normal, minimized or maximized).
        /// </summary>
        /// <returns></returns>
        protected Size GetNormalSize()
        {
            if (IsMinimized == false && IsMinimized == false)
            {
                return new Size(ActualWidth, ActualHeight);
            }
            
            // From minimized state, the normal size is taken from the original size unless it is
            // NaN, as in SwitchToNormal.
            if (IsMinimized)
            {
                m_dNormalStateWidth = Double.IsNaN(m_dOriginalWidth) ? m_dNormalStateWidth : m_dOriginalWidth;
                m_dNormalStateHeight = Double.IsNaN(m_dOriginalHeight) ? m_dNormalStateHeight : m_dOriginalHeight;
                m_dNormalStateOrientation = Double.IsNaN(m_dOriginalOrientation) ? m_dNormalStateOrientation : m_dOriginalOrientation;
            }
            
            // Applies the same measure and ratio rule as SwitchToNormal while a new measure is
            // pending. The pending flag itself is cleared only by SwitchToNormal.
            if (m_bNeedToRecomputeMeasure)
            {
                if (this.HasOriginalWidth == false || this.HasOriginalHeight == false)
                {
                    if (Content is UIElement)
                    {
                        UIElement refContentElement = Content as UIElement;
                        m_refPreferredSize = new Size(Double.NaN, Double.NaN);

                        var storedWidth = m_dNormalStateWidth;
                        var storedHeight = m_dNormalStateHeight;

                        refContentElement.Measure(new Size(m_dNormalStateWidth, m_dNormalStateHeight));

                        m_dNormalStateWidth = refContentElement.DesiredSize.Width;
                        m_dNormalStateHeight = refContentElement.DesiredSize.Height;

                        // Example: stored 400 x 300 and desired 200 x 100 with only an original
                        // height give ratio 300 / 100 = 3, so the size becomes 600 x 300.
                        if (this.HasOriginalWidth)
                        {
                            var ratio = storedWidth / m_dNormalStateWidth;
                            m_dNormalStateWidth = storedWidth;
                            m_dNormalStateHeight *= ratio;
                        }
                        else if (this.HasOriginalHeight)
                        {
                            var ratio = storedHeight / m_dNormalStateHeight;
                            m_dNormalStateHeight = storedHeight;
                            m_dNormalStateWidth *= ratio;
                        }
                    }
                }
            }

            return new Size(m_dNormalStateWidth, m_dNormalStateHeight);
        }

        /// <summary>
        /// Updates the size of the minimum and maximum.
        /// </summary>
        protected void UpdateMinMaxSize()
        {
            // When maximized, the max-size bindings are cleared before MaxWidth and MaxHeight are
            // set to infinity, because setting a property under a TwoWay binding would write
            // infinity back to the view model. Otherwise the max sizes are bound TwoWay to the
            // view model. The min sizes follow the same pattern, with 0 while minimized.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                if (IsMaximized)
                {
                    BindingOperations.ClearBinding(this, MaxWidthProperty);
                    BindingOperations.ClearBinding(this, MaxHeightProperty);

                    MaxWidth = Double.PositiveInfinity;
                    MaxHeight = Double.PositiveInfinity;
                }
                else
                {
                    Binding maxWidthBinding = new Binding("MaxWidth")
                    {
                        Source = ContainerInterface,
                        Mode = BindingMode.TwoWay
                    };
                    SetBinding(MaxWidthProperty, maxWidthBinding);

                    Binding maxHeightBinding = new Binding("MaxHeight")
                    {
                        Source = ContainerInterface,
                        Mode = BindingMode.TwoWay
                    };
                    SetBinding(MaxHeightProperty, maxHeightBinding);
                }

                if (IsMinimized)
                {
                    BindingOperations.ClearBinding(this, MinWidthProperty);
                    BindingOperations.ClearBinding(this, MinHeightProperty);

                    MinWidth = 0;
                    MinHeight = 0;
                }
                else
                {
                    Binding minWidthBinding = new Binding("MinWidth")
                    {
                        Source = ContainerInterface,
                        Mode = BindingMode.TwoWay
                    };
                    SetBinding(MinWidthProperty, minWidthBinding);

                    Binding minHeightBinding = new Binding("MinHeight")
                    {
                        Source = ContainerInterface,
                        Mode = BindingMode.TwoWay
                    };
                    SetBinding(MinHeightProperty, minHeightBinding);
                }
            }
        }

        #region Normal State

        #region Values

        /// <summary>
        /// Drag state shared by OnCenterChanged, DragMove, DropItem and OnIsActiveChanged. The drop
        /// target is null when nothing droppable lies under the drag position.
        /// </summary>
        protected bool m_bIsDragged;
        protected IFWVisualVM m_refCurrentDropTarget; // can be null

        /// <summary>
        /// Set while completion delegates run, so OnContainerInterfaceInitialViewStateChanged
        /// ignores the InitialViewState writes they make.
        /// </summary>
        protected bool m_bIgnoreInitialViewStateChanged;

        #endregion Values

        protected void BackupPositionProperties()
        {
            // Records the live size, orientation and center as the normal state. Without a
            // manipulable view model it does nothing and leaves m_bPropertiesBackuped unchanged.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                // i had to add this variable because because the element isn't always measured when this method is called (example : touching a minimized scatterview icon that has never been maximized)
                m_bPropertiesBackuped = true;


                m_dNormalStateWidth = this.ActualWidth;
                m_dNormalStateHeight = this.ActualHeight;
                m_dNormalStateOrientation = base.Orientation;
                m_ptNormalStateCenter = base.Center;
            }
        }

        #endregion Normal State

        /// <summary>
        /// Updates the state of the control button.
        /// </summary>
        protected virtual void UpdateControlButtonStatus()
        {
            // The minimize button shows only when allowed and not maximized, and the icon only
            // while minimized. The fullscreen toggle shows per ShowMaximizeButton and is checked
            // exactly when InitialViewState is Maximized; the close button follows
            // ShowCloseButton.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (m_refPARTMinimizeButton != null)
                {
                    m_refPARTMinimizeButton.Visibility = (refContainer.ShowMinimizedButton && !IsMaximized) ? Visibility.Visible : Visibility.Collapsed;
                }

                if (m_refPARTMinimizedIcon != null)
                {
                    m_refPARTMinimizedIcon.Visibility = IsMinimized ? Visibility.Visible : Visibility.Collapsed;
                }

                if (m_refPARTFullscreenButton != null)
                {
                    m_refPARTFullscreenButton.Visibility = refContainer.ShowMaximizeButton ? Visibility.Visible : Visibility.Collapsed;
                    m_refPARTFullscreenButton.IsChecked = refContainer.InitialViewState == ScatterViewInitialViewStates.Maximized;
                }

                if (m_refPARTCloseButton != null)
                {
                    m_refPARTCloseButton.Visibility = refContainer.ShowCloseButton ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        protected void ConfigureTransitionAnimation(Point ptTargetCenterPosition, Size sizTargetSize, double dTargetOrientation,
            long duration, long repeatCount, long timeBeforeRepeat, IFWTweeningTypes tweeningType, bool resetAtEnd,
            IFWAnimationRepeatBehaviors repeatBehavior, Action endAnimationDelegate)
        {
            // Builds one storyboard that animates height, width, center and orientation from their
            // current values to the targets over the same duration and easing. FillBehavior.Stop
            // releases the animated values at the end, which is why ManageEndAnimationEvents sets
            // the targets explicitly.
            Storyboard refStoryboard = new Storyboard
            {
                FillBehavior = FillBehavior.Stop
            };
            refStoryboard.Name = "MinimizeMaximizeTransitionStoryboard";

            // The duration arrives in ticks: 3,000,000 ticks is 300 ms.
            TimeSpan durationTimeSpan = TimeSpan.FromTicks(duration);
            refStoryboard.Duration = durationTimeSpan;

            DoubleAnimation refHeightDoubleAnimation = new DoubleAnimation(ActualHeight, sizTargetSize.Height,
                durationTimeSpan);
            DoubleAnimation refWidthDoubleAnimation = new DoubleAnimation(ActualWidth, sizTargetSize.Width,
                durationTimeSpan);
            PointAnimation refCenterPointAnimation = new PointAnimation(Center, ptTargetCenterPosition,
                                                                        durationTimeSpan);
            DoubleAnimation refDoubleAnimation = new DoubleAnimation(Orientation,
                dTargetOrientation,
                durationTimeSpan);

            IEasingFunction tweeningTypeEasingFunction = IFWAnimationsHelper.GetEasingFunction(tweeningType);
            refHeightDoubleAnimation.EasingFunction = tweeningTypeEasingFunction;
            refWidthDoubleAnimation.EasingFunction = tweeningTypeEasingFunction;
            refCenterPointAnimation.EasingFunction = tweeningTypeEasingFunction;
            refDoubleAnimation.EasingFunction = tweeningTypeEasingFunction;

            Storyboard.SetTarget(refCenterPointAnimation, this);
            Storyboard.SetTargetProperty(refCenterPointAnimation,
                new PropertyPath(IFWScatterViewItem.CenterProperty));

            Storyboard.SetTarget(refWidthDoubleAnimation, this);
            Storyboard.SetTargetProperty(refWidthDoubleAnimation,
                new PropertyPath(WidthProperty));

            Storyboard.SetTarget(refHeightDoubleAnimation, this);
            Storyboard.SetTargetProperty(refHeightDoubleAnimation,
                new PropertyPath(HeightProperty));

            Storyboard.SetTarget(refDoubleAnimation, this);
            Storyboard.SetTargetProperty(refDoubleAnimation,
                new PropertyPath(IFWScatterViewItem.OrientationProperty));

            refStoryboard.Children.Add(refHeightDoubleAnimation);
            refStoryboard.Children.Add(refWidthDoubleAnimation);
            refStoryboard.Children.Add(refCenterPointAnimation);
            refStoryboard.Children.Add(refDoubleAnimation);

            // On completion, the caller's delegate runs with the ignore flag set, then
            // ManageEndAnimationEvents fixes the final values and raises the state events.
            Action refAction = new Action(() =>
            {
                m_bIgnoreInitialViewStateChanged = true;

                if (endAnimationDelegate != null)
                {
                    endAnimationDelegate();
                }

                m_bIgnoreInitialViewStateChanged = false;

                ManageEndAnimationEvents(resetAtEnd, ptTargetCenterPosition, sizTargetSize, dTargetOrientation);
            });
            // The repeat count, reset flag, repeat behavior and delay go to
            // IFWStoryboardAnimationTask. The task scheduler service is resolved from
            // ServicesLocator on every call.
            IFWStoryboardAnimationTask refStoryboardAnimTask = new IFWStoryboardAnimationTask(refStoryboard, this,
                refAction,
                repeatCount, resetAtEnd, repeatBehavior, timeBeforeRepeat);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refStoryboardAnimTask);
        }

        protected void BindToMinimizedIconEvents()
        {
            // Bound on entering minimized state and unbound on leaving it and in Dispose. A
            // missing icon part skips both.
            if (m_refPARTMinimizedIcon != null)
            {
                m_refPARTMinimizedIcon.TouchDown += OnMinimizedIconTouchDown;
                m_refPARTMinimizedIcon.GotTouchCapture += OnMinimizedIconGotTouchCapture;
                m_refPARTMinimizedIcon.TouchMove += OnMinimizedIconTouchMove;
                m_refPARTMinimizedIcon.LostTouchCapture += OnMinimizedTouchLostTouchCapture;
                m_refPARTMinimizedIcon.MouseDown += OnMinimizedIconMouseDown;
                m_refPARTMinimizedIcon.GotMouseCapture += OnMinimizedIconGotMouseCapture;
                m_refPARTMinimizedIcon.MouseMove += OnMinimizedIconMouseMove;
                m_refPARTMinimizedIcon.LostMouseCapture += OnMinimizedIconLostMouseCapture;
            }
        }

        protected void UnbindFromMinimizedIconEvents()
        {
            if (m_refPARTMinimizedIcon != null)
            {
                m_refPARTMinimizedIcon.TouchDown -= OnMinimizedIconTouchDown;
                m_refPARTMinimizedIcon.GotTouchCapture -= OnMinimizedIconGotTouchCapture;
                m_refPARTMinimizedIcon.TouchMove -= OnMinimizedIconTouchMove;
                m_refPARTMinimizedIcon.LostTouchCapture -= OnMinimizedTouchLostTouchCapture;
                m_refPARTMinimizedIcon.MouseDown -= OnMinimizedIconMouseDown;
                m_refPARTMinimizedIcon.GotMouseCapture -= OnMinimizedIconGotMouseCapture;
                m_refPARTMinimizedIcon.MouseMove -= OnMinimizedIconMouseMove;
                m_refPARTMinimizedIcon.LostMouseCapture -= OnMinimizedIconLostMouseCapture;
            }
        }

        protected void BeginMinimizedIconManipulation(Point ptPosition)
        {
            // Starts a press: not yet dragging, pressed image shown, and start point stored for
            // the threshold test.
            m_bIsMinimizedIconDragged = false;
            m_bIsMinimizedIconPressed = true;
            m_ptInitialMinimizedIconContactPosition = ptPosition;
            UpdateMinimizedIconImages();
        }

        protected void UpdateMinimizedIconManipulation(Point ptPosition)
        {
            Point ptLastContactPosition = ptPosition;

            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (m_bIsMinimizedIconDragged == false)
                {
                    // Drag not initiated yet. Check if we need to.
                    var length = Math.Sqrt((ptPosition.X - m_ptInitialMinimizedIconContactPosition.X)*
                        (ptLastContactPosition.X - m_ptInitialMinimizedIconContactPosition.X) +
                        (ptPosition.Y - m_ptInitialMinimizedIconContactPosition.Y)*
                            (ptLastContactPosition.Y - m_ptInitialMinimizedIconContactPosition.Y));

                    // A drag starts only past 12 units, and only when moving is allowed while
                    // minimized. Example: a move from (50, 50) to (58, 59) measures about 12.04
                    // and starts it. Otherwise the icon stays pressed, so a release still counts
                    // as a tap.
                    if (length > 12 && refContainer.AllowMoveWhenMinimized)
                    {
                        m_bIsMinimizedIconPressed = false;
                        m_bIsMinimizedIconDragged = true;
                        m_ptLastMinimizedIconDragPosition = ptLastContactPosition;
                        UpdateMinimizedIconImages();
                    }
                }
                else
                {
                    // Drag procedure.

                    IFWScatterView refScatterView = GetScatterView();

                    if (refScatterView != null)
                    {
                        // The new and previous contact points are both converted with the scatter
                        // view's PointFromScreen, and their difference is added to the center. The
                        // container thus follows the contact step by step; a 10-unit move to the
                        // right shifts the center 10 units to the right.
                        Point ptBaryContainedCenter = refScatterView.PointFromScreen(ptLastContactPosition);
                        Point ptLastBaryContainedCenter =
                            refScatterView.PointFromScreen(m_ptLastMinimizedIconDragPosition);

                        Point refCenter = base.Center;
                        refCenter.X += ptBaryContainedCenter.X - ptLastBaryContainedCenter.X;
                        refCenter.Y += ptBaryContainedCenter.Y - ptLastBaryContainedCenter.Y;
                        base.Center = refCenter;

                        m_ptLastMinimizedIconDragPosition = ptLastContactPosition;

                        // With MinimizeToCurrentPosition, the dragged position also becomes the
                        // normal center.
                        if (refContainer.MinimizePosition == MinimizePositions.MinimizeToCurrentPosition)
                        {
                            m_ptNormalStateCenter = base.Center;
                        }
                    }
                }
            }
        }

        protected void EndMinimizedIconManipulation(Point ptPosition)
        {
            // A release inside the icon bounds without a drag is a tap and requests Normal state
            // through the view model. Any release resets the pressed and dragged flags and
            // restores the normal icon image.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM &&
                m_bIsMinimizedIconDragged == false && IFWVisualHelper.IsWithinElementBounds(m_refPARTMinimizedIcon, ptPosition))
            {
                // Tap gesture: switch to normal state.
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                refContainer.InitialViewState = ScatterViewInitialViewStates.Normal;
            }

            m_bIsMinimizedIconPressed = false;
            m_bIsMinimizedIconDragged = false;
            UpdateMinimizedIconImages();
        }

        protected void UpdateMinimizedIconImages()
        {
            // Shows the pressed image while pressed and the normal image otherwise, each only when
            // its URI is set and its file exists. In the pressed state with no usable pressed
            // image, the current image is left as it is.
            if (m_refPARTMinimizedIcon != null && ContainerInterface != null &&
                ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (m_bIsMinimizedIconPressed)
                {
                    if (refContainer.MinimizedPressedImage != null &&
                        File.Exists(refContainer.MinimizedPressedImage.OriginalString))
                    {
                        BitmapImage refBitmapImage = null;
                        try
                        {
                            refBitmapImage = new BitmapImage();
                            refBitmapImage.BeginInit();
                            refBitmapImage.StreamSource = new FileStream(refContainer.MinimizedPressedImage.LocalPath,
                                FileMode.Open, FileAccess.Read);
                            // CacheOption.OnLoad decodes the whole image during EndInit, so the
                            // stream can be closed right after and the file is not held open. A
                            // load failure clears the icon's source.
                            refBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            refBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            refBitmapImage.EndInit();
                            if (refBitmapImage.StreamSource != null)
                            {
                                refBitmapImage.StreamSource.Close();
                            }
                        }
                        catch
                        {
                            if (refBitmapImage != null && refBitmapImage.StreamSource != null)
                            {
                                refBitmapImage.StreamSource.Close();
                            }
                            refBitmapImage = null;								
                        }

                        m_refPARTMinimizedIcon.Source = refBitmapImage;
                        return;
                    }
                }
                else
                {
                    if (refContainer.MinimizedImage != null &&
                        File.Exists(refContainer.MinimizedImage.OriginalString))
                    {
                        BitmapImage refBitmapImage = null;
                        try
                        {
                            refBitmapImage = new BitmapImage();
                            refBitmapImage.BeginInit();
                            refBitmapImage.StreamSource = new FileStream(refContainer.MinimizedImage.LocalPath,
                                FileMode.Open, FileAccess.Read);
                            refBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            refBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            refBitmapImage.EndInit();
                            if (refBitmapImage.StreamSource != null)
                            {
                                refBitmapImage.StreamSource.Close();
                            }
                        }
                        catch
                        {
                            if (refBitmapImage.StreamSource != null)
                            {
                                refBitmapImage.StreamSource.Close();
                            }
                            refBitmapImage = null;
                        }

                        m_refPARTMinimizedIcon.Source = refBitmapImage;
                    }
                }
            }
        }

        protected IFWScatterView GetScatterView()
        {
            // Walks up the visual tree to the nearest IFWScatterView and returns null if there is
            // none, in which case icon drags do not move the container.
            DependencyObject refResult = this;

            while (refResult != null && (refResult is IFWScatterView) == false)
            {
                refResult = VisualTreeHelper.GetParent(refResult);
            }

            return refResult as IFWScatterView;
        }

        void UnbindFromStyleContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            // Removes exactly the eight style subscriptions added by
            // BindToStyleContainerInterfaceEvents.
            refContainer.DisplayButtonsRadiusChanged -= OnContainerInterfaceDisplayButtonsRadiusChanged;
            refContainer.DisplayButtonsFlatChanged -= OnContainerInterfaceDisplayButtonsFlatChanged;
            refContainer.DisplayButtonsOutlineColorChanged -= OnContainerInterfaceContainersButtonsBorderColorChanged;
            refContainer.DisplayButtonsFillColorChanged -= OnContainerInterfaceDisplayButtonsFillColorChanged;
            refContainer.DisplayButtonsPressedColorChanged -= OnContainerInterfaceContainersButtonsPressedColorChanged;
            refContainer.DisplayButtonsCheckedColorChanged -= OnContainerInterfaceContainersButtonsCheckedColorChanged;
            refContainer.DisplayButtonsShadowChanged -= OnContainerInterfaceDisplayButtonsShadowChanged;
            refContainer.ShowBorderChanged -= OnContainerInterfaceShowBorderChanged;
        }

        void BindToStyleContainerInterfaceEvents(IFWAbstractManipulableScatterViewContainerVM refContainer)
        {
            refContainer.DisplayButtonsRadiusChanged += OnContainerInterfaceDisplayButtonsRadiusChanged;
            refContainer.DisplayButtonsFlatChanged += OnContainerInterfaceDisplayButtonsFlatChanged;
            refContainer.DisplayButtonsOutlineColorChanged += OnContainerInterfaceContainersButtonsBorderColorChanged;
            refContainer.DisplayButtonsFillColorChanged += OnContainerInterfaceDisplayButtonsFillColorChanged;
            refContainer.DisplayButtonsPressedColorChanged += OnContainerInterfaceContainersButtonsPressedColorChanged;
            refContainer.DisplayButtonsCheckedColorChanged += OnContainerInterfaceContainersButtonsCheckedColorChanged;
            refContainer.DisplayButtonsShadowChanged += OnContainerInterfaceDisplayButtonsShadowChanged;
            refContainer.ShowBorderChanged += OnContainerInterfaceShowBorderChanged;
        }

        protected virtual void UpdateDisplayButtonsFillColor()
        {
            // Converts the view model's IFWColor channels into a WPF Color and sets it as
            // WidgetColor on each button part that implements IIFWStratoControl. A null color
            // leaves the parts unchanged.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                IFWColor refNewDisplayButtonsFillColor = refContainer.DisplayButtonsFillColor;

                if (refNewDisplayButtonsFillColor != null)
                {
                    if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                    {
                        (m_refPARTFullscreenButton as IIFWStratoControl).WidgetColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsFillColor.A,
                                refNewDisplayButtonsFillColor.R, refNewDisplayButtonsFillColor.G,
                                refNewDisplayButtonsFillColor.B);
                    }

                    if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                    {
                        (m_refPARTMinimizeButton as IIFWStratoControl).WidgetColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsFillColor.A,
                                refNewDisplayButtonsFillColor.R, refNewDisplayButtonsFillColor.G,
                                refNewDisplayButtonsFillColor.B);
                    }

                    if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                    {
                        (m_refPARTCloseButton as IIFWStratoControl).WidgetColor =
                                                   System.Windows.Media.Color.FromArgb(refNewDisplayButtonsFillColor.A,
                                                                                        refNewDisplayButtonsFillColor.R,
                                                                                        refNewDisplayButtonsFillColor.G,
                                                                                        refNewDisplayButtonsFillColor.B);
                    }
                }
            }
        }

        protected virtual void UpdateDisplayButtonsOutlineColor()
        {
            // Same conversion, applied as BorderColor; a null color leaves the parts unchanged.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                IFWColor refNewDisplayButtonsOutlineColor = refContainer.DisplayButtonsOutlineColor;

                if (refNewDisplayButtonsOutlineColor != null)
                {
                    if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                    {
                        (m_refPARTFullscreenButton as IIFWStratoControl).BorderColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsOutlineColor.A,
                                refNewDisplayButtonsOutlineColor.R, refNewDisplayButtonsOutlineColor.G,
                                refNewDisplayButtonsOutlineColor.B);
                    }

                    if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                    {
                        (m_refPARTMinimizeButton as IIFWStratoControl).BorderColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsOutlineColor.A,
                                refNewDisplayButtonsOutlineColor.R, refNewDisplayButtonsOutlineColor.G,
                                refNewDisplayButtonsOutlineColor.B);
                    }

                    if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                    {
                        (m_refPARTCloseButton as IIFWStratoControl).BorderColor =
                                                   System.Windows.Media.Color.FromArgb(refNewDisplayButtonsOutlineColor.A,
                                                                                        refNewDisplayButtonsOutlineColor.R,
                                                                                        refNewDisplayButtonsOutlineColor.G,
                                                                                        refNewDisplayButtonsOutlineColor.B);
                    }
                }
            }
        }

        protected virtual void UpdateDisplayButtonsPressedColor()
        {
            // Same conversion, applied as PressedVeilColor.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                IFWColor refNewDisplayButtonsPressedColor = refContainer.DisplayButtonsPressedColor;

                if (refNewDisplayButtonsPressedColor != null)
                {
                    if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                    {
                        (m_refPARTFullscreenButton as IIFWStratoControl).PressedVeilColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsPressedColor.A,
                                refNewDisplayButtonsPressedColor.R, refNewDisplayButtonsPressedColor.G,
                                refNewDisplayButtonsPressedColor.B);
                    }

                    if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                    {
                        (m_refPARTMinimizeButton as IIFWStratoControl).PressedVeilColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsPressedColor.A,
                                refNewDisplayButtonsPressedColor.R, refNewDisplayButtonsPressedColor.G,
                                refNewDisplayButtonsPressedColor.B);
                    }

                    if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                    {
                        (m_refPARTCloseButton as IIFWStratoControl).PressedVeilColor =
                                                   System.Windows.Media.Color.FromArgb(refNewDisplayButtonsPressedColor.A,
                                                                                        refNewDisplayButtonsPressedColor.R,
                                                                                        refNewDisplayButtonsPressedColor.G,
                                                                                        refNewDisplayButtonsPressedColor.B);
                    }
                }
            }
        }

        protected virtual void UpdateDisplayButtonsCheckedColor()
        {
            // Only the fullscreen toggle has a checked state, so only it gets CheckedVeilColor,
            // and only if it implements IIFWStratoToggleControl.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                IFWColor refNewDisplayButtonsCheckedColor = refContainer.DisplayButtonsCheckedColor;

                if (refNewDisplayButtonsCheckedColor != null)
                {
                    if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoToggleControl)
                    {
                        (m_refPARTFullscreenButton as IIFWStratoToggleControl).CheckedVeilColor =
                            System.Windows.Media.Color.FromArgb(refNewDisplayButtonsCheckedColor.A,
                                refNewDisplayButtonsCheckedColor.R, refNewDisplayButtonsCheckedColor.G,
                                refNewDisplayButtonsCheckedColor.B);
                    }
                }
            }
        }

        protected virtual void UpdateDisplayButtonsFlat()
        {
            // Flat buttons hide both volume layers, and non-flat buttons show them.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                bool bNewDisplayButtonsFlat = refContainer.DisplayButtonsFlat;

                if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                {
                    (m_refPARTFullscreenButton as IIFWStratoControl).IsVolume1Visible = !bNewDisplayButtonsFlat;
                    (m_refPARTFullscreenButton as IIFWStratoControl).IsVolume2Visible = !bNewDisplayButtonsFlat;
                }

                if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                {
                    (m_refPARTMinimizeButton as IIFWStratoControl).IsVolume1Visible = !bNewDisplayButtonsFlat;
                    (m_refPARTMinimizeButton as IIFWStratoControl).IsVolume2Visible = !bNewDisplayButtonsFlat;
                }

                if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                {
                    (m_refPARTCloseButton as IIFWStratoControl).IsVolume1Visible = !bNewDisplayButtonsFlat;
                    (m_refPARTCloseButton as IIFWStratoControl).IsVolume2Visible = !bNewDisplayButtonsFlat;
                }
            }
        }

        protected virtual void UpdateDisplayButtonsRadius()
        {
            // Applies the view model's corner radius to each Strato button part that exists.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                double dNewDisplayButtonsRadius = refContainer.DisplayButtonsRadius;

                if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                {
                    (m_refPARTFullscreenButton as IIFWStratoControl).CornerRadius = dNewDisplayButtonsRadius;
                }

                if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                {
                    (m_refPARTMinimizeButton as IIFWStratoControl).CornerRadius = dNewDisplayButtonsRadius;
                }

                if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                {
                    (m_refPARTCloseButton as IIFWStratoControl).CornerRadius = dNewDisplayButtonsRadius;
                }
            }
        }

        protected virtual void UpdateDisplayButtonsShadow()
        {
            // Shows or hides the shadow of each Strato button part.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
                bool bNewDisplayButtonsShadow = refContainer.DisplayButtonsShadow;

                if (m_refPARTFullscreenButton != null && m_refPARTFullscreenButton is IIFWStratoControl)
                {
                    (m_refPARTFullscreenButton as IIFWStratoControl).IsShadowVisible = bNewDisplayButtonsShadow;
                }

                if (m_refPARTMinimizeButton != null && m_refPARTMinimizeButton is IIFWStratoControl)
                {
                    (m_refPARTMinimizeButton as IIFWStratoControl).IsShadowVisible = bNewDisplayButtonsShadow;
                }

                if (m_refPARTCloseButton != null && m_refPARTCloseButton is IIFWStratoControl)
                {
                    (m_refPARTCloseButton as IIFWStratoControl).IsShadowVisible = bNewDisplayButtonsShadow;
                }
            }
        }

        protected virtual void UpdateBorder()
        {
            // The border is 1 unit thick when ShowBorder is true and 0 otherwise.
            if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
            {
                IFWAbstractManipulableScatterViewContainerVM refContainer =
                    (IFWAbstractManipulableScatterViewContainerVM)ContainerInterface;

                if(refContainer.ShowBorder == true)
                {
                    this.BorderThickness = new Thickness(1);
                }

                else
                {
                    this.BorderThickness = new Thickness(0);
                }
            }
        }

        void OnContainerInterfaceDisplayButtonsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            // Each style handler reapplies only the property that changed.
            UpdateDisplayButtonsFillColor();
        }

        void OnContainerInterfaceContainersButtonsBorderColorChanged(object sender,
            IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateDisplayButtonsOutlineColor();
        }

        void OnContainerInterfaceContainersButtonsPressedColorChanged(object sender,
            IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateDisplayButtonsPressedColor();
        }

        void OnContainerInterfaceContainersButtonsCheckedColorChanged(object sender,
            IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateDisplayButtonsCheckedColor();
        }

        void OnContainerInterfaceDisplayButtonsFlatChanged(object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDisplayButtonsFlat();
        }

        void OnContainerInterfaceDisplayButtonsRadiusChanged(object sender,
            IFWPropertyChangedEventArgs<double> args)
        {
            UpdateDisplayButtonsRadius();
        }

        void OnContainerInterfaceDisplayButtonsShadowChanged(object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDisplayButtonsShadow();
        }

        void OnContainerInterfaceShowBorderChanged(object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateBorder();
        }

        #endregion Minimize/Maximize/Normal state

        #endregion Methods
    }
}

/*
 * Shows a view model's content inside a sector of a circle, sizing and rotating a content holder
 * so it fits the arc between an inner radius and the rim. Three linked angle properties (start,
 * center, actual size in degrees) keep center equal to start plus half the size, and a shared flag
 * stops their callbacks from bouncing. Template parts are looked up first, then
 * InitContentHolderTransform attaches the transforms that UpdateContentPositionning drives.
 * Positioning runs again after arrange, on visual host resize and on view-model width or height
 * changes, each time after a forced synchronous layout pass. Measure squares the constraint unless
 * the view model gives a positive width and height, and drag-and-drop follows the view model's
 * IsDragDropEnabled flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Interactivity;
using System.Windows.Media;

using SellaNex.Assets.Collections;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerControls.Common;

using SellaNex.Behaviors;

using SellaNex.Common;

using SellaNex.Controls.Common;


using SellaNex.MVVM.ViewModel;

using SellaNex.Maths;

using System.Windows.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// A container control used to displayed a collections linearly,
    /// on a quarter of ellipse
    /// </summary>
    public class CircularContainer : IFWAbstractWithoutFocusContainerControl<IFWGenericCircularPanelContainerVM>, IIFWCircularContainer
    {
        #region Fields

        /// <summary>
        /// Degrees per radian; dividing an angle in degrees by it gives radians, e.g. 30 / 57.2958
        /// ≈ 0.5236.
        /// </summary>
        protected const double c_angleConvertionCoeff = (180.0 / Math.PI);

        /// <summary>
        /// Reentrancy flag shared by the three angle callbacks: it is set while one of them writes
        /// a linked angle, so the callback that write triggers does not write back. Without it,
        /// start and center would keep resetting each other.
        /// </summary>
        private Boolean m_bInternalAngleUpdate;

        /// <summary>
        /// Template part "PART_ContentHolder"; UpdateContentPositionning sets its Width, Height and
        /// transform offsets, and does nothing while it is null.
        /// </summary>
        protected FrameworkElement m_PARTContentHolder;

        /// <summary>
        /// Rotation on the intermediate container, kept at minus StartAngularPosition; it stays
        /// null until InitContentHolderTransform finds that part.
        /// </summary>
        protected RotateTransform m_containerRotation;

        /// <summary>
        /// Moves the content holder toward the rim. UpdateContentPositionning sets its Y, and the
        /// next field sets the rotation that swings the holder to the middle of the arc.
        /// </summary>
        protected TranslateTransform m_contentTranslation;
        protected RotateTransform m_contentRotation;

        /// <summary>
        /// Template part "PART_IntermidiateContainer"; it takes both the clip geometry and the
        /// container rotation.
        /// </summary>
        protected FrameworkElement m_PARTIntermidiateContainer;

        #endregion Fields

        #region Dependency properties

        /// <summary>
        /// Register the circular arc desired angular size dependency property
        /// </summary>
        public static readonly DependencyProperty DesiredAngularSizeProperty =
            DependencyProperty.Register("DesiredAngularSize", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata(30.0d,
                    new PropertyChangedCallback(OnDesiredAngularSizeChanged)));
        /// <summary>
        /// Nothing in this class reads this value; changing it only calls the overridable hook
        /// below.
        /// </summary>
        public Double DesiredAngularSize
        {
            get { return (Double)GetValue(DesiredAngularSizeProperty); }
            set { SetValue(DesiredAngularSizeProperty, value); }
        }
        /// <summary>
        /// Every static callback in this class follows this pattern: cast the sender, then pass the
        /// old value and the current value, read back through the property getter, to an
        /// overridable instance method.
        /// </summary>
        private static void OnDesiredAngularSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldDesiredAngularSize = (Double)e.OldValue;
            Double dNewDesiredAngularSize = ccCircularArc.DesiredAngularSize;
            ccCircularArc.OnDesiredAngularSizeChanged(dOldDesiredAngularSize, dNewDesiredAngularSize);
        }
        protected virtual void OnDesiredAngularSizeChanged(Double oldDesiredAngularSize, Double newDesiredAngularSize) { }

        /// <summary>
        /// Register the circular arc actual angular size dependency property
        /// </summary>
        public static readonly DependencyProperty ActualAngularSizeProperty =
            DependencyProperty.Register("ActualAngularSize", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata(30.0d,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                    new PropertyChangedCallback(OnActualAngularSizeChanged)));
        /// <summary>
        /// Angular size in degrees used for layout. Because it affects measure and arrange, a
        /// change queues a new layout, and ArrangeOverride then re-runs content positioning.
        /// </summary>
        public Double ActualAngularSize
        {
            get { return (Double)GetValue(ActualAngularSizeProperty); }
            set { SetValue(ActualAngularSizeProperty, value); }
        }
        private static void OnActualAngularSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldActualAngularSize = (Double)e.OldValue;
            Double dNewActualAngularSize = ccCircularArc.ActualAngularSize;
            ccCircularArc.OnActualAngularSizeChanged(dOldActualAngularSize, dNewActualAngularSize);
        }
        protected virtual void OnActualAngularSizeChanged(Double oldActualAngularSize, Double newActualAngularSize)
        {
            // Keeps center = start + size / 2; e.g. start 10 and a new size of 30 give center 25.
            // The center callback then sees the flag set and leaves start alone.
            if (!m_bInternalAngleUpdate)
            {
                m_bInternalAngleUpdate = true;
                CenterAngularPosition = StartAngularPosition + newActualAngularSize / 2;
                m_bInternalAngleUpdate = false;
            }
        }

        /// <summary>
        /// Register the circular arc start angular position property
        /// </summary>
        public static readonly DependencyProperty StartAngularPositionProperty =
            DependencyProperty.Register("StartAngularPosition", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata((0.0d),
                  new PropertyChangedCallback(OnStartAngularPositionChanged)));
        public Double StartAngularPosition
        {
            get { return (Double)GetValue(StartAngularPositionProperty); }
            set { SetValue(StartAngularPositionProperty, value); }
        }
        private static void OnStartAngularPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldStartAngularRotation = (Double)e.OldValue;
            Double dNewStartAngularRotation = ccCircularArc.StartAngularPosition;
            ccCircularArc.OnStartAngularPositionChanged(dOldStartAngularRotation, dNewStartAngularRotation);
        }
        protected virtual void OnStartAngularPositionChanged(Double oldStartAngularPosition, Double newStartAngularPosition) 
        {
            // Example: a new start of 40 with size 30 sets center to 55.
            if (!m_bInternalAngleUpdate)
            {
                m_bInternalAngleUpdate = true;
                CenterAngularPosition = newStartAngularPosition + ActualAngularSize / 2;
                m_bInternalAngleUpdate = false;
            }

            // The rotation update sits outside the guard, so it also runs when the center callback
            // moved start. Before the template parts exist the field is null, and
            // InitContentHolderTransform reads the current start instead.
            if (m_containerRotation != null)
                m_containerRotation.Angle = -newStartAngularPosition;
        }

        /// <summary>
        /// Register the circular arc center angular position property
        /// </summary>
        public static readonly DependencyProperty CenterAngularPositionProperty =
            DependencyProperty.Register("CenterAngularPosition", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata((0.0d),
                  new PropertyChangedCallback(OnCenterAngularPositionChanged)));
        public Double CenterAngularPosition
        {
            get { return (Double)GetValue(CenterAngularPositionProperty); }
            set { SetValue(CenterAngularPositionProperty, value); }
        }
        private static void OnCenterAngularPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldCenterAngularRotation = (Double)e.OldValue;
            Double dNewCenterAngularRotation = ccCircularArc.CenterAngularPosition;
            ccCircularArc.OnCenterAngularPositionChanged(dOldCenterAngularRotation, dNewCenterAngularRotation);
        }
        protected virtual void OnCenterAngularPositionChanged(Double oldCenterAngularPosition, Double newCenterAngularPosition) 
        {
            // Inverse of the start rule: center 55 with size 30 sets start to 40, which in turn
            // updates the container rotation through the start callback.
            if (!m_bInternalAngleUpdate)
            {
                m_bInternalAngleUpdate = true;
                StartAngularPosition = newCenterAngularPosition - ActualAngularSize / 2;
                m_bInternalAngleUpdate = false;
            }
        }

        /// <summary>
        /// Register the circular arc is in viewport property
        /// </summary>
        public static readonly DependencyProperty IsInViewportProperty =
            DependencyProperty.Register("IsInViewport", typeof(Boolean), typeof(CircularContainer), new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsArrange,
                new PropertyChangedCallback(OnIsInViewportChanged)));
        /// <summary>
        /// Affects arrange, so toggling it queues an arrange pass (and thus repositioning),
        /// although its hook is empty.
        /// </summary>
        public Boolean IsInViewport
        {
            get { return (Boolean)GetValue(IsInViewportProperty); }
            set { SetValue(IsInViewportProperty, value); }
        }
        private static void OnIsInViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Boolean bOldIsInViewport = (Boolean)e.OldValue;
            Boolean bNewIsInViewport = ccCircularArc.IsInViewport;
            ccCircularArc.OnIsInViewportChanged(bOldIsInViewport, bNewIsInViewport);
        }
        protected virtual void OnIsInViewportChanged(Boolean oldIsInViewport, Boolean newIsInViewport) { }

        /// <summary>
        /// Register the circular arc is clipped property
        /// </summary>
        public static readonly DependencyProperty IsClippedProperty =
            DependencyProperty.Register("IsClipped", typeof(Boolean), typeof(CircularContainer), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnIsClippedChanged)));
        /// <summary>
        /// Read only in UpdateClip, so a new value shows the next time the clip is rebuilt, on a
        /// size change or an InnerRadius change.
        /// </summary>
        public Boolean IsClipped
        {
            get { return (Boolean)GetValue(IsClippedProperty); }
            set { SetValue(IsClippedProperty, value); }
        }
        private static void OnIsClippedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Boolean bOldIsClipped = (Boolean)e.OldValue;
            Boolean bNewIsClipped = ccCircularArc.IsClipped;
            ccCircularArc.OnIsClippedChanged(bOldIsClipped, bNewIsClipped);
        }
        protected virtual void OnIsClippedChanged(Boolean oldIsClipped, Boolean newIsClipped) { }

        /// <summary>
        /// Register the clip start angle
        /// </summary>
        public static readonly DependencyProperty ClipStartAngleProperty =
            DependencyProperty.Register("ClipStartAngle", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata((0.0d),
                    new PropertyChangedCallback(OnClipStartAngleChanged)));
        /// <summary>
        /// Start angle of the clip arc passed to IFWArc.BuildGeometry when IsClipped is true; like
        /// IsClipped, it is applied only when UpdateClip next runs.
        /// </summary>
        public Double ClipStartAngle
        {
            get { return (Double)GetValue(ClipStartAngleProperty); }
            set { SetValue(ClipStartAngleProperty, value); }
        }
        private static void OnClipStartAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldClipStartAngle = (Double)e.OldValue;
            Double dNewClipStartAngle = ccCircularArc.ClipStartAngle;
            ccCircularArc.OnClipStartAngleChanged(dOldClipStartAngle, dNewClipStartAngle);
        }
        protected virtual void OnClipStartAngleChanged(Double oldClipStartAngle, Double newClipStartAngle) { }

        /// <summary>
        /// Register the clip angular size
        /// </summary>
        public static readonly DependencyProperty ClipAngularSizeProperty =
            DependencyProperty.Register("ClipAngularSize", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata((0.0d),
                    new PropertyChangedCallback(OnClipAngularSizeChanged)));
        /// <summary>
        /// Angular span of the clip arc, read alongside ClipStartAngle in UpdateClip.
        /// </summary>
        public Double ClipAngularSize
        {
            get { return (Double)GetValue(ClipAngularSizeProperty); }
            set { SetValue(ClipAngularSizeProperty, value); }
        }
        private static void OnClipAngularSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldClipAngularSize = (Double)e.OldValue;
            Double dNewClipAngularSize = ccCircularArc.ClipAngularSize;
            ccCircularArc.OnClipAngularSizeChanged(dOldClipAngularSize, dNewClipAngularSize);
        }
        protected virtual void OnClipAngularSizeChanged(Double oldClipAngularSize, Double newClipAngularSize) { }

        /// <summary>
        /// Register the circular arc background color dependency property
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(IFWColor), typeof(CircularContainer), new FrameworkPropertyMetadata(new IFWColor("#7FCCCCCC"),
                  new PropertyChangedCallback(OnBackgroundColorChanged)));
        /// <summary>
        /// The default is one IFWColor instance created with the metadata, so every control that
        /// does not set this property shares that same object.
        /// </summary>
        public IFWColor BackgroundColor
        {
            get { return (IFWColor)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }
        private static void OnBackgroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            IFWColor refOldBackgroundColor = (IFWColor)e.OldValue;
            IFWColor refNewBackgroundColor = ccCircularArc.BackgroundColor;
            ccCircularArc.OnBackgroundColorChanged(refOldBackgroundColor, refNewBackgroundColor);
        }
        protected virtual void OnBackgroundColorChanged(IFWColor oldBackgroundColor, IFWColor newBackgroundColor) { }

        /// <summary>
        /// Register the circular arc inner radius dependency property
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.Register("InnerRadius", typeof(Double), typeof(CircularContainer), new FrameworkPropertyMetadata(0.0d,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                new PropertyChangedCallback(OnInnerRadiusChanged)));
        /// <summary>
        /// A fraction of the actual radius, not a length: it is multiplied by half the smaller
        /// side, so 0.25 on a 400×400 control gives 50. It affects measure and arrange, and its
        /// hook rebuilds the clip.
        /// </summary>
        public Double InnerRadius
        {
            get { return (Double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }
        private static void OnInnerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularContainer ccCircularArc = (CircularContainer)d;
            Double dOldInnerRadius = (Double)e.OldValue;
            Double dNewInnerRadius = ccCircularArc.InnerRadius;
            ccCircularArc.OnInnerRadiusChanged(dOldInnerRadius, dNewInnerRadius);
        }
        protected virtual void OnInnerRadiusChanged(Double oldInnerRadius, Double newInnerRadius)
        {
            UpdateClip();
        }


        #endregion Dependency properties

        #region Constructor

        /// <summary>
        /// Makes the theme style keyed on this type apply, and overrides the capture-thief defaults
        /// for this type only: the parent may steal capture, orientation None, input threshold 1,
        /// radius threshold 30, wrong-direction threshold 5.
        /// </summary>
        static CircularContainer()
        {
            Type typeFromHandle = typeof(CircularContainer);
            DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
            IFWCaptureThief.AllowsParentToStealCaptureProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(true));
            IFWCaptureThief.ParentStealCaptureOrientationProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(IFWOrientation.None));
            IFWCaptureThief.InputToStealThresholdProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(1));
            IFWCaptureThief.ParentStealCaptureRadiusThresholdProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(30.0d));
            IFWCaptureThief.ParentStealCaptureWrongDirectionThresholdProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(5.0d));
        }

        /// <summary>
        /// Constructor subscribing to the size and visibility changes
        /// </summary>
        public CircularContainer()
        {
            // Rebuilds the clip from the new ActualWidth and ActualHeight each time the control is
            // resized.
            SizeChanged += OnSizeChanged;
            // The handler below is empty, so visibility changes currently have no effect.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion Constructor

        #region Override

        /// <summary>
        /// Returning null means no automation peer is created, so UI Automation exposes no element
        /// for this control.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }

        /// <summary>
        /// Adds or removes the drag and drop behavior depending on the container interface
        /// </summary>
        protected override void ManageDragAndDropBehavior(IFWOrientation refOrientation)
        {
            // With no view model, any attached behavior is left as it is.
            if (ContainerInterface == null)
                return;

            // The orientation argument is not used; an added behavior always gets Top.
            if (ContainerInterface.IsDragDropEnabled)
                AddDragAndDropBehavior(IFWOrientation.Top);
            else
                RemoveDragAndDropBehavior();
        }

        #endregion Override

        #region Protected implementation

        /// <summary>
        /// Parts are looked up by name with an "as" cast, so a missing part or one of the wrong
        /// type becomes null, and every user of these fields checks for null.
        /// </summary>
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            m_PARTContentHolder = GetTemplateChild("PART_ContentHolder") as FrameworkElement;

            m_PARTIntermidiateContainer = GetTemplateChild("PART_IntermidiateContainer") as FrameworkElement;
        }
        /// <summary>
        /// Builds the transforms on the parts found by GetTemplateParts; if the intermediate
        /// container is missing, no rotation follows StartAngularPosition.
        /// </summary>
        protected override void InitializeTemplateParts()
        {
            base.InitializeTemplateParts();

            InitContentHolderTransform();
        }
        /// <summary>
        /// Unsubscribes from the old view model before the base swap and subscribes to the new one
        /// after it, so only the current view model's width and height changes reach this control.
        /// UpdateLayout then forces a synchronous pass, so ActualWidth and DesiredSize are current
        /// before content positioning reads them.
        /// </summary>
        protected override void OnContainerInterfaceChanged(IFWGenericCircularPanelContainerVM oldContainerInterface, IFWGenericCircularPanelContainerVM newContainerInterface)
        {
            if (oldContainerInterface != null)
            {
                oldContainerInterface.WidthChanged -= OnContainerInterfaceSizeChanged;
                oldContainerInterface.HeightChanged -= OnContainerInterfaceSizeChanged;
            }

            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            if (newContainerInterface != null)
            {
                newContainerInterface.WidthChanged += OnContainerInterfaceSizeChanged;
                newContainerInterface.HeightChanged += OnContainerInterfaceSizeChanged;
            }

            InvalidateMeasure();
            InvalidateArrange();
            UpdateLayout();
            UpdateContentPositionning();
        }

        /// <summary>
        /// A view-model width or height change alters both the measure constraint and the item
        /// size, so this runs the same forced-layout-then-position sequence as a view-model swap.
        /// </summary>
        protected virtual void OnContainerInterfaceSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            InvalidateMeasure();
            InvalidateArrange();
            UpdateLayout();
            UpdateContentPositionning();
        }

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            // A resize of the visual host part re-runs positioning without waiting for this
            // control's own arrange.
            if (m_refPARTVisualHost != null)
                m_refPARTVisualHost.SizeChanged += OnVisualHostSizeChanged;
        }
        protected override void UnbindFromTemplateParts()
        {
            // Mirrors BindToTemplateParts, so the handler is removed before the parts are
            // released.
            if (m_refPARTVisualHost != null)
                m_refPARTVisualHost.SizeChanged -= OnVisualHostSizeChanged;

            base.UnbindFromTemplateParts();
        }

        private void OnVisualHostSizeChanged(Object sender, SizeChangedEventArgs args)
        {
            UpdateContentPositionning();
        }

        /// <summary>
        /// On size changed event, update the clip
        /// </summary>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClip();
        }

        /// <summary>
        /// On is visible changed
        /// </summary>
        protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {   
        }

        #region Common

        /// <summary>
        /// Update the container's clip geometry
        /// </summary>
        public virtual void UpdateClip()
        {
            // Container clip
            if (m_PARTIntermidiateContainer != null)
            {
                // When clipped, the arc geometry spans the full ActualWidth and ActualHeight,
                // starting at ClipStartAngle and sweeping ClipAngularSize; otherwise any clip is
                // removed.
                if (!IsClipped)
                    m_PARTIntermidiateContainer.Clip = null;
                else
                    m_PARTIntermidiateContainer.Clip = IFWArc.BuildGeometry(ActualWidth, ActualHeight, 0, ClipStartAngle, ClipAngularSize, 0);
            }
        }

        protected virtual void InitContentHolderTransform()
        {
            if (m_PARTIntermidiateContainer != null)
            {
                // Starts from the current StartAngularPosition, so a start angle set before the
                // template was applied is still honored.
                m_containerRotation = new RotateTransform(-StartAngularPosition);

                // Rotates about the centre of the container, which is the centre of the circle.
                m_PARTIntermidiateContainer.RenderTransformOrigin = new Point(0.5, 0.5);
                m_PARTIntermidiateContainer.RenderTransform = m_containerRotation;
            }

            if (m_PARTContentHolder != null)
            {
                m_contentTranslation = new TranslateTransform();
                m_contentRotation = new RotateTransform();

                TransformGroup transfGroup = new TransformGroup();
                // Children apply in order: a fixed 90° turn, then the translation, then the
                // rotation by minus half the size, all about the holder's centre. With the
                // container at minus start, the net turn is minus (start + size / 2); e.g. start
                // 40 and size 30 give −40 and −15, so −55, which is minus CenterAngularPosition.
                transfGroup.Children.Add(new RotateTransform() { Angle = 90 });
                transfGroup.Children.Add(m_contentTranslation);
                transfGroup.Children.Add(m_contentRotation);

                m_PARTContentHolder.RenderTransform = transfGroup;
                m_PARTContentHolder.RenderTransformOrigin = new Point(0.5, 0.5);

                // Same forced layout and positioning as on a view-model change, so the new
                // transforms receive values at once.
                InvalidateMeasure();
                InvalidateArrange();
                UpdateLayout();
                UpdateContentPositionning();
            }
        }

        #endregion Common

        #region IFWDragAndDropContainerControl

        /// <summary>
        /// Returns the drag behavior attached to this container if it exists
        /// </summary>
        protected IFWCircularDragBehavior GetCircularDragBehavior()
        {
            // Returns the first IFWCircularDragBehavior attached to this control, or null if there
            // is none.
            if (Interaction.GetBehaviors(this) != null)
                return Interaction.GetBehaviors(this).OfType<IFWCircularDragBehavior>().FirstOrDefault();
            return null;
        }

        protected override void AddDragAndDropBehavior(IFWOrientation refOrientation)
        {
            // An existing behavior is reconfigured in place, and only a newly created one is added
            // at the end, so repeated calls never stack behaviors.
            Boolean bIsNewBehavior = false;
            IFWCircularDragBehavior dragBehavior = GetCircularDragBehavior();
            if (dragBehavior == null)
            {
                dragBehavior = new IFWCircularDragBehavior();
                bIsNewBehavior = true;
            }

            dragBehavior.UseChildCaptureThiefProperties = true;
            dragBehavior.DraggedData = this;
            dragBehavior.Orientation = refOrientation;
            dragBehavior.MinDisplacement = 12.0d;
            dragBehavior.DragStartedCommand = new IFWDelegateCommand(OnDragStarted);
            dragBehavior.DragCompletedCommand = new IFWDelegateCommand(OnDragCompleted);
            dragBehavior.DragCanceledCommand = IFWDragDropCommands.ItemDropped;
            dragBehavior.IsGhostCenteredOnTouches = false;

            // While dragging, the cursor copy is scaled to 120% around its centre at 70% opacity.
            ScaleTransform stTransform = new ScaleTransform(1.2d, 1.2d);
            Setter setterTransform = new Setter(RenderTransformProperty, stTransform);
            dragBehavior.DragCursorStyle = new Style();
            dragBehavior.DragCursorStyle.Setters.Add(setterTransform);

            Setter setterOpacity = new Setter(OpacityProperty, 0.7);
            dragBehavior.DragCursorStyle.Setters.Add(setterOpacity);

            Setter transformOriginSetter = new Setter(RenderTransformOriginProperty, new Point(0.5, 0.5));
            dragBehavior.DragCursorStyle.Setters.Add(transformOriginSetter);

            if (bIsNewBehavior)
                Interaction.GetBehaviors(this).Add(dragBehavior);

            // Records the orientation passed in, even though the behavior above was given that
            // same value.
            m_refLastDragAndDropBehavior = refOrientation;
        }

        protected override void RemoveDragAndDropBehavior()
        {
            // Detaches the behavior returned by GetDragBehavior, if any; when nothing is found,
            // the call does nothing.
            IFWSurfaceDragBehavior dragBehavior = GetDragBehavior();
            if (dragBehavior != null)
                Interaction.GetBehaviors(this).Remove(dragBehavior);
        }

        #endregion IFWDragAndDropContainerControl

        protected override Size MeasureOverride(Size constraint)
        {
            Size newConstraint = constraint;
            // Squares the constraint on its larger side, e.g. 300×200 becomes 300×300; an infinite
            // side makes both sides infinite.
            newConstraint.Width = Math.Max(newConstraint.Width, newConstraint.Height);
            newConstraint.Height = newConstraint.Width;

            IFWGenericCircularPanelContainerVM panelCollectionControl = ContainerInterface as IFWGenericCircularPanelContainerVM;
            if (panelCollectionControl != null)
            {
                // A view-model size replaces the square only when both width and height pass the
                // positive check.
                if (IFWMathHelper.IsPositiveNumeric(panelCollectionControl.Width) &&
                    IFWMathHelper.IsPositiveNumeric(panelCollectionControl.Height))
                {
                    newConstraint.Width = panelCollectionControl.Width;
                    newConstraint.Height = panelCollectionControl.Height;
                }
            }

            return base.MeasureOverride(newConstraint);
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Positioning after the base arrange uses the ActualWidth and ActualHeight of this
            // pass.
            Size res = base.ArrangeOverride(arrangeBounds);
            UpdateContentPositionning();
            return res;
        }

        /// <summary>
        /// Sizes the holder to the largest rectangle with the item's aspect ratio that fits the
        /// sector. Example: 400×400 control, size 60, InnerRadius 0.25, view model 100×50 (ratio 2)
        /// gives half-angle 30°, radius 200, inner 50, usable 190, bounds 164.5 and 190, height ≈
        /// 57.4, width ≈ 114.8 (under 130, so not cut), Y ≈ −132.6 and rotation −30.
        /// </summary>
        protected virtual void UpdateContentPositionning()
        {
            if (m_PARTContentHolder == null || ContainerInterface == null)
                return;

            // The holder's own desired size is the fallback when the view model gives no positive
            // width and height.
            Size itemTargetSize = m_PARTContentHolder.DesiredSize;

            IFWGenericCircularPanelContainerVM panelVM = ContainerInterface as IFWGenericCircularPanelContainerVM;
            if (panelVM != null)
            {
                if (IFWMathHelper.IsPositiveNumeric(panelVM.Width) &&
                    IFWMathHelper.IsPositiveNumeric(panelVM.Height))
                {
                    itemTargetSize.Width = panelVM.Width;
                    itemTargetSize.Height = panelVM.Height;
                }
            }

            // The ratio is width over height; if either side is near zero, the method returns and
            // leaves the holder's size and transforms unchanged.
            double ratioRectangle = 1;
            if (itemTargetSize.Height > 0.0001 && 
                itemTargetSize.Width > 0.0001 )
            {
                ratioRectangle = itemTargetSize.Width / itemTargetSize.Height;
                
            } else return; //Throws div by zero

            // The angle is capped at 90°, so the half-angle in radians is at most 45°.
            double itemAngleRad = Math.Min(90, ActualAngularSize) * 0.5 / c_angleConvertionCoeff;
            double actualRadiusLength = Math.Min(ActualHeight, ActualWidth) * 0.5;
            double innerRadiusLength = InnerRadius * actualRadiusLength;

            // Keeps a 10-unit margin inside the rim; a smaller side under 20 makes this negative
            // and stops positioning.
            double maxCachedHeight = actualRadiusLength - 10;
            if (maxCachedHeight < 0) { return; } // We just can't have more room than we have on this circular container. Shouldn't happen anyway.

            // Radial depth and chord width of the sector out to the usable radius, at the
            // half-angle.
            double maxHeightWithoutCropping = maxCachedHeight * Math.Cos(itemAngleRad);
            double maxWidthWithoutCropping = 2 * maxCachedHeight * Math.Sin(itemAngleRad);

            // Chooses h so that h / maxWidth + w / maxHeight = 1, where w = h × ratio.
            double targetHeight = maxWidthWithoutCropping * maxHeightWithoutCropping / (maxHeightWithoutCropping + maxWidthWithoutCropping * ratioRectangle);
            double targetWidth = targetHeight * ratioRectangle;


            // Radial room from the inner radius to the usable rim, minus another 10. The width is
            // compared here because, after the 90° turn, the holder's width runs along the radius.
            double croppingHeight = maxCachedHeight - innerRadiusLength - 10;
            if (targetWidth > croppingHeight)
            {
                targetWidth = croppingHeight;
                targetHeight = croppingHeight / ratioRectangle;
            }

            // A target that fails the positive check leaves that side NaN, which WPF treats as
            // automatic sizing.
            Size proposedSize = new Size(double.NaN, double.NaN);
            if (IFWMathHelper.IsPositiveNumeric(targetHeight))
                proposedSize.Height = targetHeight;
            if (IFWMathHelper.IsPositiveNumeric(targetWidth))
                proposedSize.Width = targetWidth;

            m_PARTContentHolder.Height = proposedSize.Height;
            m_PARTContentHolder.Width = proposedSize.Width;
            
            // Turns the holder to the arc's bisector; the Y offset puts its centre at usable
            // radius minus half its width, so its outer edge sits 10 units inside the rim.
            m_contentRotation.Angle = -ActualAngularSize * 0.5;
            m_contentTranslation.Y = -maxCachedHeight + (targetWidth * 0.5);
        }

        /// <summary>
        /// Box around the sector. Up to 180°, height is the chord 2r·sin(half) and width is r −
        /// inner·cos(half); e.g. r 200, size 60, inner 50 give height 200 and width ≈ 156.7.
        /// </summary>
        protected virtual Size GetOuterBoundingBox()
        {
            double radius = Math.Min(ActualHeight, ActualWidth) * 0.5;
            double innerRadius = InnerRadius * radius;

            // Converts degrees to radians inline, the same conversion c_angleConvertionCoeff
            // performs.
            double angleRad = ActualAngularSize * 0.5 / 180.0 * Math.PI;

            double height = 0;
            double width = 0;

            if (ActualAngularSize <= 180)
            {
                height = Math.Max(0, 2 * radius * Math.Sin(angleRad));
                width = Math.Max(0, radius - innerRadius * Math.Cos(angleRad));
            }
            else
            {
                // Past 180° the sector covers the full diameter; e.g. 270° gives width 200 +
                // 200·sin 90° = 400 when r is 200.
                height = Math.Max(0, 2 * radius);
                width = Math.Max(0, radius + radius * Math.Sin((ActualAngularSize - 180.0) / 180.0 * Math.PI));
            }

            return new Size(width, height);
        }
        #endregion Protected implementation
    }
}

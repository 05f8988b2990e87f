/*
 * Lays out the children of an items control as a ring of 3D items in a Viewport3D, turned by the
 * RotationAngle dependency property. Each generated child gets an IFWCarouselPanelItemHelper, kept
 * in m_helpersFromItems, whose fake container sits in a ContainerUIElement3D and whose main
 * container sits in a ModelVisual3D; both containers share one spin-and-tilt transform group.
 * Rotation comes from three places: IScrollInfo offsets set by the owning ScrollViewer, selection
 * changes on the parent Selector (which animate the ring to the selected item), and direct sets of
 * RotationAngle. Property callbacks fan out to per-helper update methods, and RearrangeItems
 * re-sorts the fake containers after every angle change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Controls.TouchVisualizations;
using System.Windows.Media.Effects;
using System.ComponentModel;
using SellaNex.Events;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using SellaNex.Layouts3D.Carousel;
using SellaNex.Layouts3D.Base;
using SellaNex.Notifiers;
using SellaNex.Maths;

namespace SellaNex.Layouts3D
{
    /// <summary>
    /// Ring panel that is also its own IScrollInfo. The scroll offset along the Orientation axis
    /// and RotationAngle are kept in step, at RotationVelocityRatio offset units per degree.
    /// </summary>
    [Category("IFW"), Description("A layout presenting its children as a 3D carousel.")]
    public class IFWCarouselPanel : IFWPanel3DBase, IScrollInfo
    {
        internal double m_world3DRadius = 1.0; // m_world3DRadius is the radius of the circle that would have a length of Diameter when projected on the 2D screen

        /// <summary>
        /// Offset reported to the scroll owner. An offset of 1 stands for RotationAngle 0, so the
        /// default of 1 matches the default angle. SetHorizontalOffset and SetVerticalOffset fold
        /// their input into [1, RotationVelocityRatio*360+1] before turning it into an angle.
        /// </summary>
        private double m_scrollOffset = 1;

        /// <summary>
        /// Assigned through the ScrollOwner setter. When it is a SurfaceScrollViewer, its
        /// IsScrolling state and its captured touches also decide whether the front item may be
        /// auto-selected.
        /// </summary>
        private ScrollViewer m_scrollOwner = null;
        /// <summary>
        /// Set by SetHorizontalOffset and SetVerticalOffset, and cleared by the first RotationAngle
        /// change callback that follows. That callback then skips writing ScrollOffset back and
        /// invalidating the owner, so an offset that came from the scroll owner is not overwritten
        /// by a value recomputed from the angle it produced.
        /// </summary>
        private bool m_isJustScrolled = false;

        /// <summary>
        /// Found in OnLoaded, only when this panel is an items host. While it is null,
        /// selection-driven rotation, tap selection and forced front selection all do nothing.
        /// </summary>
        private Selector m_parentSelector = null;

        /// <summary>
        /// Holds each item's FakeContainer3D. RearrangeItems clears this list and refills it in
        /// drawing order after every rotation.
        /// </summary>
        private ContainerUIElement3D m_fakeItemsContainer = null;
        /// <summary>
        /// Holds each item's MainContainer3D. RearrangeItems does not reorder it; children are only
        /// added and removed, in AddModelForElement and RemoveModelForElement.
        /// </summary>
        private ModelVisual3D m_mainItemsContainer = null;

        /// <summary>
        /// Flat square drawn under the ring. It only reaches the viewport through
        /// ManageInnerShadow.
        /// </summary>
        private ModelVisual3D m_shadowContainer = null;
        private GeometryModel3D m_shadowModel = null;

        /// <summary>
        /// Spin of the ring: about Y for Horizontal and about X for Vertical. The same instance is
        /// shared by the item containers and by the shadow.
        /// </summary>
        private AxisAngleRotation3D m_rotation3d = null;
        /// <summary>
        /// Tilt of the ring, about the axis that is not the spin axis. Its Angle follows
        /// ObservationAngle.
        /// </summary>
        private AxisAngleRotation3D m_observationRotation = null;
        /// <summary>
        /// X and Z scale of the unit shadow square. It equals the shadow's half-width in world
        /// units.
        /// </summary>
        private ScaleTransform3D m_shadowScale = null;
        /// <summary>
        /// Drops the shadow below the ring centre. UpdateInnerShadowPosition sets it to half the
        /// tallest item height.
        /// </summary>
        private TranslateTransform3D m_shadowTranslate = null;

        /// <summary>
        /// Keyed by the fake container that Generate3DItemContainer returns. Most loops index it
        /// directly without ContainsKey, so every container in Containers3D must have an entry, or
        /// a KeyNotFoundException is thrown.
        /// </summary>
        private readonly Dictionary<Visual3D, IFWCarouselPanelItemHelper> m_helpersFromItems = null;

        /// <summary>
        /// Non-null only while a selection rotation started by OnSelectionChanged is running. It is
        /// cleared when that animation completes or when a scroll offset cuts it short. IsScrolling
        /// counts a non-null value as scrolling.
        /// </summary>
        private DoubleAnimation m_selectionRotationAnimation = null;
        /// <summary>
        /// Watches SurfaceScrollViewer.IsScrollingProperty on the scroll owner, so the front item
        /// can be selected when a touch scroll ends.
        /// </summary>
        private IFWPropertyChangeNotifier m_isScrollingNotifier = null;
        
        // Calculation helpers
        private double m_focalLength;
        /// <summary>
        /// World units per screen pixel at a distance of camera Z minus m_world3DRadius from the
        /// camera. It is recomputed by UpdateTransforms.
        /// </summary>
        internal double m_transform2D3DCoeff;
        /// <summary>
        /// Arc limits, in degrees, derived from the tangent points of the ring as seen from the
        /// camera. They are set by UpdateFrontVisibilityAngles; the second is always 360 minus the
        /// first.
        /// </summary>
        internal double m_frontVisibilityAngle1, m_frontVisibilityAngle2;

        private double ScrollOffset
        {
            get
            {
                return m_scrollOffset;
            }
            set
            {
                if (m_scrollOffset != value)
                {
                    m_scrollOffset = value;
                }
            }
        }

        /// <summary>
        /// True while a selection animation exists or a SurfaceScrollViewer owner reports
        /// IsScrolling. A plain ScrollViewer owner never makes this true by itself.
        /// </summary>
        internal bool IsScrolling
        {
            get
            {
                return (m_selectionRotationAnimation != null || ((m_scrollOwner is SurfaceScrollViewer) && ((SurfaceScrollViewer)m_scrollOwner).IsScrolling));
            }
        }
        #region Dependency properties

        #region Diameter

        /// <summary>
        /// Diameter is the on-screen size in device-independent pixels. UpdateTransforms converts
        /// it to m_world3DRadius from the viewport's ActualWidth; for example, 300 on an 800-wide
        /// viewport gives about 1.55 world units.
        /// </summary>
        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register("Diameter", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(300.0, OnDiameterChanged));

        /// <summary>
        /// Gets or sets the Diameter property.  This dependency property 
        /// indicates the diameter of the carousel.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Diameter property.
        /// </summary>
        private static void OnDiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            double oldDiameter = (double)e.OldValue;
            double newDiameter = target.Diameter;
            target.OnDiameterChanged(oldDiameter, newDiameter);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// Diameter property.
        /// </summary>
        protected virtual void OnDiameterChanged(double oldDiameter, double newDiameter)
        {
            // UpdateTransforms has to run first, because UpdateFrontVisibilityAngles reads the
            // m_world3DRadius it recomputes.
            UpdateTransforms();
            UpdateFrontVisibilityAngles();
        }
        #endregion

        #region IsItemsLookingAtCamera

        public static readonly DependencyProperty IsItemsLookingAtCameraProperty = DependencyProperty.Register("IsItemsLookingAtCamera", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false, OnIsItemsLookingAtCameraChanged));

        /// <summary>
        /// Gets or sets the IsItemsLookingAtCamera property.  This dependency property 
        /// indicates if the items face the camera.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public bool IsItemsLookingAtCamera
        {
            get { return (bool)GetValue(IsItemsLookingAtCameraProperty); }
            set { SetValue(IsItemsLookingAtCameraProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsItemsLookingAtCamera property.
        /// </summary>
        private static void OnIsItemsLookingAtCameraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsItemsLookingAtCamera = (bool)e.OldValue;
            bool newIsItemsLookingAtCamera = target.IsItemsLookingAtCamera;
            target.OnIsItemsLookingAtCameraChanged(oldIsItemsLookingAtCamera, newIsItemsLookingAtCamera);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// IsItemsLookingAtCamera property.
        /// </summary>
        protected virtual void OnIsItemsLookingAtCameraChanged(bool oldIsItemsLookingAtCamera, bool newIsItemsLookingAtCamera)
        {
            // Correction transforms are reset before they are rebuilt. UpdateTransforms then
            // resizes the inner shadow, which includes half the widest item only when items face
            // the camera, and item shadows are refreshed last.
            ResetCorrectionTransforms();
            UpdateCorrectionTransforms();
            UpdateTransforms();
            UpdateItemsShadow();
        }
        #endregion

        #region ObservationAngle

        public static readonly DependencyProperty ObservationAngleProperty = DependencyProperty.Register("ObservationAngle", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(0.0, OnObservationAngleChanged));

        /// <summary>
        /// Gets or sets the ObservationAngle property.  This dependency property 
        /// indicates the tilt angle of the carousel.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public double ObservationAngle
        {
            get { return (double)GetValue(ObservationAngleProperty); }
            set { SetValue(ObservationAngleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ObservationAngle property.
        /// </summary>
        private static void OnObservationAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            double oldO = (double)e.OldValue;
            double newO = target.ObservationAngle;
            target.OnObservationAngleChanged(oldO, newO);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// ObservationAngle property.
        /// </summary>
        protected virtual void OnObservationAngleChanged(double oldObservationAngle, double newObservationAngle)
        {
            // Requires m_observationRotation, which exists only after CreateViewport3D has run.
            // The tilt reaches the item containers and the shadow together because they share this
            // rotation object.
            m_observationRotation.Angle = newObservationAngle;
            UpdateCorrectionTransforms();
        }
        #endregion

        #region RotationVelocityRatio

        /// <summary>
        /// Offset units per degree of rotation. With the default 10, one full turn spans offsets 1
        /// to 3601 inside an extent of 3602.
        /// </summary>
        public static readonly DependencyProperty RotationVelocityRatioProperty = DependencyProperty.Register("RotationVelocityRatio", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata((double)10, OnRotationVelocityRatioChanged));

        /// <summary>
        /// Gets or sets the RotationVelocityRatio property.  This dependency property 
        /// indicates the ratio between the scroll offset and the rotation angle.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public double RotationVelocityRatio
        {
            get { return (double)GetValue(RotationVelocityRatioProperty); }
            set { SetValue(RotationVelocityRatioProperty, value); }
        }

        /// <summary>
        /// Handles changes to the RotationVelocityRatio property.
        /// </summary>
        private static void OnRotationVelocityRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            double oldO = (double)e.OldValue;
            double newO = target.RotationVelocityRatio;
            target.OnRotationVelocityRatioChanged(oldO, newO);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// RotationVelocityRatio property.
        /// </summary>
        protected virtual void OnRotationVelocityRatioChanged(double oldRotationVelocity, double newRotationVelocity)
        {
            // The scroll extent is derived from this ratio, so the owner has to re-read its scroll
            // info.
            if (m_scrollOwner != null)
            {
                m_scrollOwner.InvalidateScrollInfo();
            }
        }
        #endregion
        #region RotationAngle

        /// <summary>
        /// Degrees, not clamped. An animation can drive it below 0 or past 360, and it is brought
        /// back into [0, 360) only when a selection animation ends, is replaced by a scroll, or the
        /// selection is cleared.
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register("RotationAngle", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(0.0, OnRotationAngleChanged));

        /// <summary>
        /// Gets or sets the RotationAngle property.  This dependency property 
        /// indicates the current rotation of the carousel.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public double RotationAngle
        {
            get { return (double)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the RotationAngle property.
        /// </summary>
        private static void OnRotationAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            double oldAngle = (double)e.OldValue;
            double newAngle = target.RotationAngle;
            target.OnRotationAngleChanged(oldAngle, newAngle);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// RotationAngle property.
        /// </summary>
        protected virtual void OnRotationAngleChanged(double oldAngle, double newAngle)
        {
            if (m_rotation3d != null)
            {
                // The shared rotation object means the item containers and the inner shadow all
                // turn together.
                m_rotation3d.Angle = -newAngle;
            }

            // Correction transforms are refreshed on every angle, because each helper's correction
            // is recomputed from the current rotation.
            UpdateCorrectionTransforms();

            if (!m_isJustScrolled)
            {
                // Maps the angle back to a scroll offset; for example, 90° with ratio 10 gives
                // 901.
                ScrollOffset = newAngle * RotationVelocityRatio + 1;

                if (m_scrollOwner != null)
                {
                    m_scrollOwner.InvalidateScrollInfo();
                }
            }
            // Cleared on both branches, so only the first callback after a scroll skips the
            // write-back.
            m_isJustScrolled = false;

            // Runs for each change of the effective value, including every frame of a selection
            // animation, so the drawing order always follows the current angle.
            RearrangeItems();
        }
        #endregion

        #region IsForcingFrontItemSelection

        /// <summary>
        /// When true, the item nearest the current angle is made the selection whenever rotation
        /// settles.
        /// </summary>
        public static readonly DependencyProperty IsForcingFrontItemSelectionProperty = DependencyProperty.Register("IsForcingFrontItemSelection", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false, OnIsForcingFrontItemSelectionChanged));

        /// <summary>
        /// Gets or sets the IsForcingFrontItemSelection property.  This dependency property 
        /// indicates if the item on front is always selected.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public bool IsForcingFrontItemSelection
        {
            get { return (bool)GetValue(IsForcingFrontItemSelectionProperty); }
            set { SetValue(IsForcingFrontItemSelectionProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsForcingFrontItemSelection property.
        /// </summary>
        private static void OnIsForcingFrontItemSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsForcingFrontItemSelection = (bool)e.OldValue;
            bool newIsForcingFrontItemSelection = target.IsForcingFrontItemSelection;
            target.OnIsForcingFrontItemSelectionChanged(oldIsForcingFrontItemSelection, newIsForcingFrontItemSelection);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// IsForcingFrontItemSelection property.
        /// </summary>
        protected virtual void OnIsForcingFrontItemSelectionChanged(bool oldIsForcingFrontItemSelection, bool newIsForcingFrontItemSelection)
        {
            // Turning the option off also calls here, but ForceFrontItemSelection does nothing
            // while the option is false.
            ForceFrontItemSelection();
        }
        #endregion
        #region RecenterTime

        /// <summary>
        /// Milliseconds. It is read each time a selection animation is built, so a change applies
        /// to the next animation only.
        /// </summary>
        public static readonly DependencyProperty RecenterTimeProperty = DependencyProperty.Register("RecenterTime", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata((double)300));

        /// <summary>
        /// Gets or sets the RecenterTime property.  
        /// This dependency property indicates the duration for center an item (in milliseconds).
        /// </summary>
        [Category("Layout"), Description("Gets or sets the RecenterTime property.  This dependency property indicates the duration for center an item (in milliseconds).")]
        public double RecenterTime
        {
            get { return (double)GetValue(RecenterTimeProperty); }
            set { SetValue(RecenterTimeProperty, value); }
        }

        #endregion

        #region SelectionAnimationEasingFunction

        /// <summary>
        /// Null keeps the QuarticEase with EaseInOut that OnSelectionChanged builds by default.
        /// </summary>
        public static readonly DependencyProperty SelectionAnimationEasingFunctionProperty = DependencyProperty.Register("SelectionAnimationEasingFunction", typeof(IEasingFunction), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata((IEasingFunction)null));

        /// <summary>
        /// Gets or sets the SelectionAnimationEasingFunction property.  This dependency property 
        /// indicates the easing function of the selection animation.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public IEasingFunction SelectionAnimationEasingFunction
        {
            get { return (IEasingFunction)GetValue(SelectionAnimationEasingFunctionProperty); }
            set { SetValue(SelectionAnimationEasingFunctionProperty, value); }
        }

        #endregion

        #region Orientation

        /// <summary>
        /// Picks the spin axis, and with it which scroll direction is active and which offset
        /// carries the angle.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        /// <summary>
        /// Gets or sets the Orientation property.  This dependency property 
        /// indicates the rotation direction of the carousel.
        /// </summary>
        [Category("Layout"), Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Orientation property.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            Orientation oldOrientation = (Orientation)e.OldValue;
            Orientation newOrientation = target.Orientation;
            target.OnOrientationChanged(oldOrientation, newOrientation);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the 
        /// Orientation property.
        /// </summary>
        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
            // The axes are swapped first. ManageInnerShadow then removes the inner shadow in
            // Vertical orientation, where it is never shown.
            UpdateOrientation();
            UpdateReflection();
            ManageInnerShadow();
        }
        #endregion
        #region IsReflectionDisplayed

        /// <summary>
        /// Reflections are handled per item; the panel only forwards changes to each helper.
        /// </summary>
        public static readonly DependencyProperty IsReflectionDisplayedProperty = DependencyProperty.Register("IsReflectionDisplayed", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false, OnIsReflectionDisplayedChanged));

        public bool IsReflectionDisplayed
        {
            get { return (bool)GetValue(IsReflectionDisplayedProperty); }
            set { SetValue(IsReflectionDisplayedProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsReflectionDisplayed property.
        /// </summary>
        private static void OnIsReflectionDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsReflectionDisplayed = (bool)e.OldValue;
            bool newIsReflectionDisplayed = target.IsReflectionDisplayed;
            target.OnIsReflectionDisplayedChanged(oldIsReflectionDisplayed, newIsReflectionDisplayed);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsReflectionDisplayed property.
        /// </summary>
        protected virtual void OnIsReflectionDisplayedChanged(bool oldIsReflectionDisplayed, bool newIsReflectionDisplayed)
        {
            UpdateReflection();
        }
        #endregion

        #region ReflectionMask

        /// <summary>
        /// Brush passed on to every helper's reflection through UpdateReflectionMask.
        /// </summary>
        public static readonly DependencyProperty ReflectionMaskProperty = DependencyProperty.Register("ReflectionMask", typeof(Brush), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(null, OnReflectionMaskChanged));

        public Brush ReflectionMask
        {
            get { return (Brush)GetValue(ReflectionMaskProperty); }
            set { SetValue(ReflectionMaskProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ReflectionMask property.
        /// </summary>
        private static void OnReflectionMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            Brush oldReflectionMask = (Brush)e.OldValue;
            Brush newReflectionMask = target.ReflectionMask;
            target.OnReflectionMaskChanged(oldReflectionMask, newReflectionMask);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ReflectionMask property.
        /// </summary>
        protected virtual void OnReflectionMaskChanged(Brush oldReflectionMask, Brush newReflectionMask)
        {
            UpdateReflectionMask();
        }
        #endregion

        #region IsDoubleSided
        /// <summary>
        /// Defaults to true. Only the correction transforms depend on it.
        /// </summary>
        public static readonly DependencyProperty IsDoubleSidedProperty = DependencyProperty.Register("IsDoubleSided", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(true, OnIsDoubleSidedChanged));

        public bool IsDoubleSided
        {
            get { return (bool)GetValue(IsDoubleSidedProperty); }
            set { SetValue(IsDoubleSidedProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsDoubleSided property.
        /// </summary>
        private static void OnIsDoubleSidedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsDoubleSided = (bool)e.OldValue;
            bool newIsDoubleSided = target.IsDoubleSided;
            target.OnIsDoubleSidedChanged(oldIsDoubleSided, newIsDoubleSided);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsDoubleSided property.
        /// </summary>
        protected virtual void OnIsDoubleSidedChanged(bool oldIsDoubleSided, bool newIsDoubleSided)
        {
            UpdateCorrectionTransforms();
        }
        #endregion

        #region IsInnerShadowVisible

        /// <summary>
        /// Also needs Orientation to be Horizontal before the shadow is shown.
        /// </summary>
        public static readonly DependencyProperty IsInnerShadowVisibleProperty = DependencyProperty.Register("IsInnerShadowVisible", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false, OnIsInnerShadowVisibleChanged));

        public bool IsInnerShadowVisible
        {
            get { return (bool)GetValue(IsInnerShadowVisibleProperty); }
            set { SetValue(IsInnerShadowVisibleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsInnerShadowVisible property.
        /// </summary>
        private static void OnIsInnerShadowVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsInnerShadowVisible = (bool)e.OldValue;
            bool newIsInnerShadowVisible = target.IsInnerShadowVisible;
            target.OnIsInnerShadowVisibleChanged(oldIsInnerShadowVisible, newIsInnerShadowVisible);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsInnerShadowVisible property.
        /// </summary>
        protected virtual void OnIsInnerShadowVisibleChanged(bool oldIsInnerShadowVisible, bool newIsInnerShadowVisible)
        {
            // Adds the shadow container to the viewport or removes it.
            ManageInnerShadow();
        }
        #endregion

        #region InnerShadowBrush

        public static readonly DependencyProperty InnerShadowBrushProperty = DependencyProperty.Register("InnerShadowBrush", typeof(Brush), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(null, OnInnerShadowBrushChanged));

        public Brush InnerShadowBrush
        {
            get { return (Brush)GetValue(InnerShadowBrushProperty); }
            set { SetValue(InnerShadowBrushProperty, value); }
        }

        /// <summary>
        /// Handles changes to the InnerShadowBrush property.
        /// </summary>
        private static void OnInnerShadowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            var oldInnerShadowBrush = (Brush)e.OldValue;
            var newInnerShadowBrush = target.InnerShadowBrush;
            target.OnInnerShadowBrushChanged(oldInnerShadowBrush, newInnerShadowBrush);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the InnerShadowBrush property.
        /// </summary>
        protected virtual void OnInnerShadowBrushChanged(Brush oldInnerShadowBrush, Brush newInnerShadowBrush)
        {
            if (m_shadowModel != null)
            {
                // Only applies once CreateViewport3D has built the model; before that,
                // CreateViewport3D reads InnerShadowBrush itself.
                m_shadowModel.Material = new DiffuseMaterial(newInnerShadowBrush);
            }
        }
        #endregion

        #region InnerShadowScale

        /// <summary>
        /// Multiplier on the shadow's half-width; the default is 1.4.
        /// </summary>
        public static readonly DependencyProperty InnerShadowScaleProperty = DependencyProperty.Register("InnerShadowScale", typeof(double), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(1.4, OnInnerShadowScaleChanged));

        public double InnerShadowScale
        {
            get { return (double)GetValue(InnerShadowScaleProperty); }
            set { SetValue(InnerShadowScaleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the InnerShadowScale property.
        /// </summary>
        private static void OnInnerShadowScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            var oldInnerShadowScale = (double)e.OldValue;
            var newInnerShadowScale = target.InnerShadowScale;
            target.OnInnerShadowScaleChanged(oldInnerShadowScale, newInnerShadowScale);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the InnerShadowScale property.
        /// </summary>
        protected virtual void OnInnerShadowScaleChanged(double oldInnerShadowScale, double newInnerShadowScale)
        {
            // UpdateTransforms recomputes m_shadowScale from the radius and this scale.
            UpdateTransforms();
        }
        #endregion
        #region IsItemsShadowVisible

         /// <summary>
         /// Item shadows are drawn by the helpers; the panel only forwards changes.
         /// </summary>
         public static readonly DependencyProperty IsItemsShadowVisibleProperty = DependencyProperty.Register("IsItemsShadowVisible", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false, OnIsItemsShadowVisibleChanged));

        public bool IsItemsShadowVisible
        {
            get { return (bool)GetValue(IsItemsShadowVisibleProperty); }
            set { SetValue(IsItemsShadowVisibleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsItemsShadowVisible property.
        /// </summary>
        private static void OnIsItemsShadowVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            bool oldIsItemsShadowVisible = (bool)e.OldValue;
            bool newIsItemsShadowVisible = target.IsItemsShadowVisible;
            target.OnIsItemsShadowVisibleChanged(oldIsItemsShadowVisible, newIsItemsShadowVisible);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsItemsShadowVisible property.
        /// </summary>
        protected virtual void OnIsItemsShadowVisibleChanged(bool oldIsItemsShadowVisible, bool newIsItemsShadowVisible)
        {
            UpdateItemsShadow();
        }
        #endregion

        #region ItemsShadowBrush

        public static readonly DependencyProperty ItemsShadowBrushProperty = DependencyProperty.Register("ItemsShadowBrush", typeof(Brush), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(null, OnItemsShadowBrushChanged));

        public Brush ItemsShadowBrush
        {
            get { return (Brush)GetValue(ItemsShadowBrushProperty); }
            set { SetValue(ItemsShadowBrushProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ItemsShadowBrush property.
        /// </summary>
        private static void OnItemsShadowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCarouselPanel target = (IFWCarouselPanel)d;
            Brush oldItemsShadowBrush = (Brush)e.OldValue;
            Brush newItemsShadowBrush = target.ItemsShadowBrush;
            target.OnItemsShadowBrushChanged(oldItemsShadowBrush, newItemsShadowBrush);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ItemsShadowBrush property.
        /// </summary>
        protected virtual void OnItemsShadowBrushChanged(Brush oldItemsShadowBrush, Brush newItemsShadowBrush)
        {
            UpdateItemsShadow();
        }
        #endregion
        #region PreserveContentLayout

        /// <summary>
        /// Read only in Generate3DItemContainer and has no change callback, so a new value affects
        /// only containers generated afterwards.
        /// </summary>
        public static readonly DependencyProperty PreserveContentLayoutProperty = DependencyProperty.Register("PreserveContentLayout", typeof(bool), typeof(IFWCarouselPanel)
            , new FrameworkPropertyMetadata(false));

        public bool PreserveContentLayout
        {
            get { return (bool)GetValue(PreserveContentLayoutProperty); }
            set { SetValue(PreserveContentLayoutProperty, value); }
        }

        #endregion

        #endregion

        #region Routed events

        /// <summary>
        /// The AnimationStarted event is fired when a selection animation begins.
        /// </summary>
        public static readonly RoutedEvent AnimationStartedEvent = EventManager.RegisterRoutedEvent("AnimationStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWCarouselPanel));
        /// <summary>
        /// The AnimationEnded event is fired when a selection animation ends.
        /// </summary>
        public static readonly RoutedEvent AnimationEndedEvent = EventManager.RegisterRoutedEvent("AnimationEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWCarouselPanel));

        /// <summary>
        /// Raised when OnSelectionChanged starts a visible rotation animation.
        /// </summary>
        public event RoutedEventHandler AnimationStarted
        {
            add
            {
                AddHandler(AnimationStartedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationStartedEvent, value);
            }
        }
        protected RoutedEventArgs RaiseAnimationStartedEvent()
        {
            return RaiseAnimationStartedEvent(this);
        }

        /// <summary>
        /// Static, so other code in the assembly can raise the event on any target. A null target
        /// raises nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseAnimationStartedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = AnimationStartedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        /// <summary>
        /// Raised only when a selection animation runs to completion. A scroll that cuts the
        /// animation short unhooks its Completed handler, so no end event follows.
        /// </summary>
        public event RoutedEventHandler AnimationEnded
        {
            add
            {
                AddHandler(AnimationEndedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationEndedEvent, value);
            }
        }
        protected RoutedEventArgs RaiseAnimationEndedEvent()
        {
            return RaiseAnimationEndedEvent(this);
        }

        /// <summary>
        /// Same pattern as RaiseAnimationStartedEvent, but for the end event.
        /// </summary>
        internal static RoutedEventArgs RaiseAnimationEndedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = AnimationEndedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion


        /// <summary>
        /// The dictionary has to exist before Generate3DItemContainer first runs, because that
        /// method adds to it. Touch visualizations are switched off for the whole panel.
        /// </summary>
        public IFWCarouselPanel()
        {
            IsVirtualisationManaged = false;
            m_helpersFromItems = new Dictionary<Visual3D, IFWCarouselPanelItemHelper>();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            TouchVisualizer.SetShowsVisualizations(this, false);
        }

        #region FrameworkElement events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs before the selection steps so the radius is current by the time
            // UpdateFrontVisibilityAngles reads it.
            UpdateTransforms();

            if (IsItemsHost)
            {
                // ItemsHost will be the panel created by the ItemsPresenter
                // Its direct parent is guaranteed to be an ItemsPresenter
                // Its parent is guaranteed to be the owner of the items

                m_parentSelector = ItemsControl.GetItemsOwner(this) as Selector;
                if (m_parentSelector != null)
                {
                    // The default selection of 0 is applied before subscribing, so this first
                    // selection does not start a rotation animation.
                    if (m_parentSelector.SelectedIndex == -1)
                    {
                        m_parentSelector.SelectedIndex = 0;
                    }

                    m_parentSelector.SelectionChanged += OnSelectionChanged;
                }
            }

            // Snaps selection to the item nearest the current angle, when that option is on.
            ForceFrontItemSelection();

            UpdateFrontVisibilityAngles();
            UpdateCorrectionTransforms();
            UpdateReflection();
        }

        /// <summary>
        /// Detaching here and reattaching in OnLoaded keeps a panel that is unloaded and reloaded
        /// from subscribing twice.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_parentSelector != null)
            {
                m_parentSelector.SelectionChanged -= OnSelectionChanged;
                m_parentSelector = null;
            }
        }

        #endregion

        #region VirtualizingPanel overrides

        protected override Viewport3D CreateViewport3D()
        {
            var viewport3D = base.CreateViewport3D();

            m_fakeItemsContainer = new ContainerUIElement3D();

            // All rotations are made in the opposite direction (angle and axis) w.r.t. the correction transforms
            m_rotation3d = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0.0);
            // The 20° starting tilt is replaced straight away by ObservationAngle.
            m_observationRotation = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 20.0);
            m_observationRotation.Angle = ObservationAngle;
            // One group instance is shared by both item containers, so spin and tilt stay
            // identical for the fake and main containers.
            var rotationGroup = new Transform3DGroup();
            rotationGroup.Children.Add(new RotateTransform3D(m_rotation3d));
            rotationGroup.Children.Add(new RotateTransform3D(m_observationRotation));
            m_fakeItemsContainer.Transform = rotationGroup;

            m_mainItemsContainer = new ModelVisual3D
            {
                Transform = rotationGroup
            };

            // Inner shadow construction
            m_shadowContainer = new ModelVisual3D();
            m_shadowModel = new GeometryModel3D();
            // Unit square from -1 to 1 in X and Z on the Y=0 plane, made of two triangles, with
            // the texture mapped corner to corner. Because of this, the X and Z scale below equals
            // the shadow's half-width.
            var shadowMesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection(new Point3D[]{
                    new Point3D(-1.0, 0.0,  1.0),
                    new Point3D( 1.0, 0.0,  1.0),
                    new Point3D( 1.0, 0.0, -1.0),
                    new Point3D(-1.0, 0.0, -1.0)
                }),
                TextureCoordinates = new PointCollection(new Point[]{
                    new Point(0.0, 0.0),
                    new Point(1.0, 0.0),
                    new Point(1.0, 1.0),
                    new Point(0.0, 1.0)
                }),
                TriangleIndices = new Int32Collection(new Int32[]{ 0, 1, 2, 0, 2, 3 })
            };
            m_shadowModel.Material = new EmissiveMaterial(InnerShadowBrush);
            m_shadowModel.Geometry = shadowMesh;

            m_shadowContainer.Content = m_shadowModel;
            var shadowTransform = new Transform3DGroup();
            // Starts from the default m_world3DRadius of 1. UpdateTransforms resizes it once the
            // viewport width is known.
            m_shadowScale = new ScaleTransform3D(m_world3DRadius * InnerShadowScale, 1.0, m_world3DRadius * InnerShadowScale);
            m_shadowTranslate = new TranslateTransform3D(0.0, -1.0, 0.0);
            shadowTransform.Children.Add(m_shadowScale);
            shadowTransform.Children.Add(m_shadowTranslate);
            // Transform3DGroup applies its children in order: scale and drop act first in the
            // shadow's own frame, then the same spin and tilt objects as the items, so the shadow
            // follows the ring.
            shadowTransform.Children.Add(new RotateTransform3D(m_rotation3d));
            shadowTransform.Children.Add(new RotateTransform3D(m_observationRotation));
            m_shadowContainer.Transform = shadowTransform;

            ManageInnerShadow();

            // Only the two item containers are added here; the shadow is added separately by
            // ManageInnerShadow.
            viewport3D.Children.Add(m_fakeItemsContainer);
            viewport3D.Children.Add(m_mainItemsContainer);

            return viewport3D;
        }

        protected override Camera CreateCamera()
        {
            var camera = new PerspectiveCamera(

                // The camera is on the Z axis in the positive direction 
                // looking down the Z axis.
                new Point3D(0, 0, 10),
                new Vector3D(0, 0, -1),
                new Vector3D(0, 1, 0),

                // field of view of the perspectiveCamera
                45);

            // Distance at which the 45° view is exactly one unit wide: 0.5 / tan(22.5°) ≈ 1.207.
            // UpdateTransforms divides by this value, so CreateCamera must have run first.
            m_focalLength = 0.5 / Math.Tan((camera.FieldOfView / 360.0) * Math.PI);

            return camera;
        }

        public override Visual3D Generate3DItemContainer(UIElement visual)
        {
            // The returned fake container becomes the item's container. The rest of this class
            // relies on ItemToContainer3DMap mapping each element to that fake container, which is
            // also the key into m_helpersFromItems.
            IFWCarouselPanelItemHelper res = new IFWCarouselPanelItemHelper(visual, this, PreserveContentLayout);
            res.SizeChanged += Item_SizeChanged;
            res.Tapped += Item_Tapped;
            m_helpersFromItems.Add(res.FakeContainer3D, res);
            return res.FakeContainer3D;
        }

        private void Item_Tapped(object sender, EventArgs e)
        {
            // IndexFromContainer gives -1 for an element that is not a container of the Selector.
            // That sets SelectedIndex to -1, which OnSelectionChanged turns into a stop and
            // normalise, without rotating.
            var helper = (IFWCarouselPanelItemHelper)sender;
            if (m_parentSelector != null)
            {
                int index = m_parentSelector.ItemContainerGenerator.IndexFromContainer(helper.Element);
                m_parentSelector.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Each item appears twice: its fake container in the ContainerUIElement3D and its main
        /// container in the ModelVisual3D. A container with no helper only gets the first.
        /// </summary>
        protected override void AddModelForElement(Visual3D container3D)
        {
            if (m_fakeItemsContainer != null)
            {
                m_fakeItemsContainer.Children.Add(container3D);
            }

            if (m_mainItemsContainer != null && m_helpersFromItems != null &&
                m_helpersFromItems.ContainsKey(container3D))
            {
                m_mainItemsContainer.Children.Add(m_helpersFromItems[container3D].MainContainer3D);
            }
        }

        /// <summary>
        /// ItemToContainer3DMap must still hold the element, or the indexer throws. The helper is
        /// unhooked and disposed before its entry is removed.
        /// </summary>
        protected override void RemoveModelForElement(UIElement element)
        {
            if (m_fakeItemsContainer != null)
            {
                m_fakeItemsContainer.Children.Remove(ItemToContainer3DMap[element]);
            }

            if (m_mainItemsContainer != null && m_helpersFromItems != null && m_helpersFromItems.ContainsKey(ItemToContainer3DMap[element]))
            {
                m_mainItemsContainer.Children.Remove(m_helpersFromItems[ItemToContainer3DMap[element]].MainContainer3D);
                m_helpersFromItems[ItemToContainer3DMap[element]].SizeChanged -= Item_SizeChanged;
                m_helpersFromItems[ItemToContainer3DMap[element]].Tapped -= Item_Tapped;
                m_helpersFromItems[ItemToContainer3DMap[element]].Dispose();
                m_helpersFromItems.Remove(ItemToContainer3DMap[element]);
            }
        }
        #endregion
        
        #region ItemsControl overrides
        protected override void OnContainerAdded(UIElement visual)
        {
            // Base angles, sizes and drawing order are recomputed for the new count before the
            // angle is snapped.
            UpdateBaseAngles();
            UpdateTransforms();
            RearrangeItems();

            if (IsForcingFrontItemSelection && m_parentSelector != null && m_parentSelector.SelectedIndex >= 0)
            {
                // Snaps straight to the selected item's angle without animation; for example,
                // index 2 of 5 children gives 144°.
                RotationAngle = m_parentSelector.SelectedIndex * (360.0 / (base.Children.Count));
            }

            UpdateInnerShadowPosition();
        }

        protected override void OnContainerRemoved(UIElement visual)
        {
            // Base angles and drawing order are recomputed before the selection is adjusted.
            UpdateBaseAngles();
            UpdateTransforms();
            RearrangeItems();

            if (IsForcingFrontItemSelection && m_parentSelector != null)
            {
                // Snapping here uses the full Children.Count, while the reselection below divides
                // by Children.Count - 1.
                if (m_parentSelector.SelectedIndex >= 0 &&
                    m_parentSelector.ItemContainerGenerator.ContainerFromIndex(m_parentSelector.SelectedIndex) == visual)
                {
                    // The selected container has been just been removed,
                    // reposition the panel on this space
                    RotationAngle = m_parentSelector.SelectedIndex * (360.0 / (base.Children.Count));
                }
                // Fix highlight issue when the selected item is removed
                else if (visual.IsVisible && IsForcingFrontItemSelection && m_parentSelector != null && (base.Children.Count - 1) > 0
                    && !(m_scrollOwner is SurfaceScrollViewer && ((SurfaceScrollViewer)m_scrollOwner).AreAnyTouchesCapturedWithin))
                {
                    if (m_scrollOwner != null && m_scrollOwner is SurfaceScrollViewer)
                    {
                        (m_scrollOwner as SurfaceScrollViewer).StopFlick();
                    }

                    m_parentSelector.SelectedIndex = -1;
                    // For example, with Children.Count 6 the slots are 360/5 = 72° wide, so angle
                    // 150 gives Round(2.08) = 2, and then 2 % 5 = 2. Setting -1 first forces
                    // SelectionChanged even when the index is unchanged.
                    m_parentSelector.SelectedIndex = (int)Math.Round(RotationAngle / (360.0 / (base.Children.Count - 1))) % (base.Children.Count - 1);
                }
                
            }

            UpdateInnerShadowPosition();
        }

        #endregion

        #region FrameworkElement overrides

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);

            // The 2D-to-3D conversion depends on the viewport's ActualWidth, so it is redone on
            // every measure. The owner then re-reads extent and offset.
            UpdateTransforms();

            if (m_scrollOwner != null)
            {
                m_scrollOwner.InvalidateScrollInfo();
            }

            return size;
        }

        #endregion

        #region Private methods

        private void ManageInnerShadow()
        {
            // Does nothing until the viewport exists. Orientation and visibility changes call this
            // again later.
            if (Viewport == null)
            {
                return;
            }

            if (IsInnerShadowVisible && Orientation == Orientation.Horizontal)
            {
                if (!Viewport.Children.Contains(m_shadowContainer))
                {
                    // Inserted at position 0 so the item containers, which come after it in the
                    // list, are drawn over it.
                    Viewport.Children.Insert(0, m_shadowContainer);
                }
                
            }
            else
            {
                if (Viewport.Children.Contains(m_shadowContainer))
                {
                    Viewport.Children.Remove(m_shadowContainer);
                }
            }
        }
        
        private void ForceFrontItemSelection()
        {
            // Skipped while a SurfaceScrollViewer owner has touches captured, so a finger that is
            // still dragging the ring is not fought. Any flick motion is stopped before the new
            // selection starts its own animation.
            if (IsForcingFrontItemSelection && m_parentSelector != null && base.Children != null && Children.Count > 0
                && !(m_scrollOwner is SurfaceScrollViewer && ((SurfaceScrollViewer)m_scrollOwner).AreAnyTouchesCapturedWithin))
            {
                if (m_scrollOwner != null && m_scrollOwner is SurfaceScrollViewer)
                {
                    (m_scrollOwner as SurfaceScrollViewer).StopFlick();
                }
                // Clearing the selection first makes the next assignment raise SelectionChanged
                // even when the index is the same. OnSelectionChanged then centres that item
                // exactly.
                m_parentSelector.SelectedIndex = -1;
                // Math.Round rounds halves to even. With 8 items (45° per slot), angle 100 gives
                // 2.22, so index 2; angle 292.5 gives 6.5, so 6; angle 337.5 gives 7.5, so 8, and
                // 8 % 8 is 0.
                m_parentSelector.SelectedIndex = (int)(Math.Round(RotationAngle / (360.0 / (base.Children.Count)))) % (base.Children.Count);
            }
        }

        private void UpdateBaseAngles()
        {

            // Returns early until the base class maps are available.
            if (Children == null || m_helpersFromItems == null || ItemToContainer3DMap == null)
            {
                return ;
            }

            int j = 0;
            // Angles are spread evenly in child order; for example, 5 children get 0, 72, 144, 216
            // and 288. Every child must have entries in both maps, or the indexers throw.
            double mu = 360.0 / Children.Count;
            foreach (UIElement element in base.Children)
            {
                m_helpersFromItems[ItemToContainer3DMap[element]].BaseAngle = j * mu;
                j++;
            }
        }

        private void UpdateTransforms()
        {
            // Returns early until the viewport and containers exist, such as when Diameter is set
            // before CreateViewport3D.
            if (Viewport == null || Containers3D == null || m_helpersFromItems == null)
            {
                return ;
            }

            // width3D = realZ * realWidth / realFocalLength
            double realWidth;

            Point3D camPos = ((PerspectiveCamera)Camera).Position;

            // World units per pixel on the Z=0 plane, at a distance of camera Z. With Z 10, an
            // 800-wide viewport and focal length 1.207 this is about 0.01036, so Diameter 300
            // gives a radius of about 1.553.
            realWidth = camPos.Z / Viewport.ActualWidth / m_focalLength;
            m_world3DRadius = Diameter * realWidth / 2;

            // Same conversion at a distance of Z minus the radius; with the numbers above, (10 -
            // 1.553) / 800 / 1.207 ≈ 0.00875.
            m_transform2D3DCoeff = (((PerspectiveCamera)Camera).Position.Z - m_world3DRadius) / Viewport.ActualWidth / m_focalLength;
            double maxItemWidth = 0.0;
            foreach (Visual3D v3d in Containers3D)
            {
                // Each helper rebuilds its own transforms here, after m_world3DRadius and
                // m_transform2D3DCoeff are updated. Its Width is read afterwards.
                m_helpersFromItems[v3d].UpdateTransforms();

                maxItemWidth = Math.Max(m_helpersFromItems[v3d].Width, maxItemWidth);
            }
            // The conditional is halved before it is added, so the result is radius plus half the
            // widest item Width, times InnerShadowScale. For example, (1.553 + 0.8 / 2) * 1.4 ≈
            // 2.73 when facing the camera, and 1.553 * 1.4 ≈ 2.17 otherwise.
            m_shadowScale.ScaleX = (m_world3DRadius + ((IsItemsLookingAtCamera) ? maxItemWidth : 0.0) / 2) * InnerShadowScale;
            m_shadowScale.ScaleZ = m_shadowScale.ScaleX;
        }
        private void UpdateCorrectionTransforms()
        {
            // Returns early until the base class has built its containers.
            if (Containers3D == null || m_helpersFromItems == null)
            {
                return;
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].UpdateCorrectionTransforms();
            }
        }
        private void UpdateOrientation()
        {
            if (Containers3D == null || m_helpersFromItems == null )
            {
                return ;
            }


            // Vertical spins about X and tilts about Y; Horizontal uses the reverse. The rotation
            // objects are shared, so the shadow follows as well.
            if (Orientation == Orientation.Vertical)
            {
                m_rotation3d.Axis = new Vector3D(1,0,0);
                m_observationRotation.Axis = new Vector3D(0, 1, 0);
            }
            else
            {
                m_rotation3d.Axis = new Vector3D(0, 1, 0);
                m_observationRotation.Axis = new Vector3D(1, 0, 0);
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].UpdateOrientation();
            }


            // CanHorizontallyScroll, CanVerticallyScroll and the extents all depend on
            // Orientation.
            if (m_scrollOwner != null)
            {
                m_scrollOwner.InvalidateScrollInfo();
            }
        }
        private void UpdateFrontVisibilityAngles()
        {
            // From the camera at distance Z, the tangent points of a ring of radius r lie at
            // acos(r / Z) either side of the camera-facing direction. With r 1.553 and Z 10 this
            // gives about 81.1° and 278.9°. A radius larger than Z makes Math.Acos return NaN.
            m_frontVisibilityAngle1 = Math.Abs(Math.Acos(m_world3DRadius / ((PerspectiveCamera)Camera).Position.Z)) * 180f / Math.PI;
            m_frontVisibilityAngle2 = 360 - m_frontVisibilityAngle1;
        }
        private void UpdateReflection()
        {
            // Each of these per-helper loops returns early until the containers exist, and indexes
            // m_helpersFromItems without checking for the key.
            if (Containers3D == null || m_helpersFromItems == null )
            {
                return ;
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].UpdateReflection();
            }
        }
        private void UpdateItemsShadow()
        {
            if (Containers3D == null || m_helpersFromItems == null)
            {
                return;
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].UpdateShadow();
            }
        }
        private void UpdateReflectionMask()
        {
            if (Containers3D == null || m_helpersFromItems == null )
            {
                return ;
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].UpdateReflectionMask();
            }
        }
        private void ResetCorrectionTransforms()
        {
            if (Containers3D == null || m_helpersFromItems == null )
            {
                return ;
            }

            foreach (Visual3D v3d in Containers3D)
            {
                m_helpersFromItems[v3d].ResetCorrectionTransforms();
            }
        }
            // update m_fakeItemsContainer
        private void RearrangeItems()
        {
            // Rebuilds the fake container's child list from farthest to nearest: first the item
            // 180° from the selected one, then pairs walking outward from it on both sides, and
            // finally the selected item.
            if (HasBeenDisposed)
            {
                return;
            }

            int numChildren = Children.Count;
            // With no children there is nothing to order; the fake container is left as it was.
            if (numChildren == 0 || m_fakeItemsContainer == null || m_helpersFromItems == null)
            {
                return;
            }

            double degreesPerIndex = 360.0 / numChildren;
            // Do not use the same value and do not change also these formulae, or weird behaviours will occur for scrolling !!!!!
            int frontItemIndex = (int)(Math.Floor(((180 + RotationAngle % (360) + 360) + degreesPerIndex / 2) % (360) / degreesPerIndex));
            // Half a slot is added so each index owns the ±half-slot range around its angle. With
            // 8 items (45° each) and angle 0, frontItemIndex is floor(562.5 % 360 / 45) = 4 and
            // selectedIndex is floor(22.5 / 45) = 0.
            int selectedIndex = (int)(Math.Floor(((RotationAngle % (360) + 360) + degreesPerIndex / 2) % (360) / degreesPerIndex));

            m_fakeItemsContainer.Children.Clear();

            // first, assume every item are behind the front item, those in front of that item will
            // be added later in this method
            int i = (frontItemIndex - 1 + numChildren) % numChildren;
            // i walks down and j walks up from frontItemIndex; with 8 items at angle 0 they start
            // at 3 and 5.
            int j = (frontItemIndex + 1) % numChildren;

            bool backItemsPushed = false, frontItemsPushed = false; // Those booleans avoid the additional useless loop

            // Guards the indexing below; a NaN angle, for example, would give an out-of-range
            // index.
            if (ItemToContainer3DMap == null || Children == null || frontItemIndex < 0 || frontItemIndex >= numChildren || selectedIndex < 0 || selectedIndex >= numChildren)
            {
                return;
            }
            if (ItemToContainer3DMap.ContainsKey(Children[frontItemIndex]))
            {
                var frontItemChild = ItemToContainer3DMap[Children[frontItemIndex]];
                m_fakeItemsContainer.Children.Add(frontItemChild);
                if (m_helpersFromItems.ContainsKey(frontItemChild))
                {
                    // frontItemIndex and selectedIndex coincide only when there is a single child.
                    // In that case neither walk adds anything and the final block is skipped, so
                    // the one item is added once and marked as front.
                    m_helpersFromItems[frontItemChild].IsOnFront = ((numChildren == 1) ? true : false);
                }
            }
            
            // With 8 items at angle 0, the loop adds 3 and 5, then 2 and 6, then 1 and 7, and
            // stops when i and j both reach 0. The full order is 4, 3, 5, 2, 6, 1, 7, 0. With 3
            // items, j starts on the selected index and only i moves.
            while (!backItemsPushed || !frontItemsPushed) // Until both sides have reached the central item
            {
                if (i < 0 || i >= Children.Count || j < 0 || j >= Children.Count)
                {
                    // i and j are kept in [0, numChildren) by the modulo steps; this check guards
                    // the Children indexer.
                    throw new Exception("Wrong indices i = " + i + "; j = " + j);
                }
                if (i != selectedIndex)
                {
                    if (ItemToContainer3DMap.ContainsKey(Children[i]))
                    {
                        var c = ItemToContainer3DMap[Children[i]];
                        m_fakeItemsContainer.Children.Add(c);
                        if (m_helpersFromItems.ContainsKey(c))
                        {
                            m_helpersFromItems[c].IsOnFront = false;
                        }
                    }
                    i = (i - 1 + numChildren) % numChildren;
                }
                if (j != selectedIndex)
                {
                    if (ItemToContainer3DMap.ContainsKey(Children[j]))
                    {
                        var c = ItemToContainer3DMap[Children[j]];
                        m_fakeItemsContainer.Children.Add(c);
                        if (m_helpersFromItems.ContainsKey(c))
                        {
                            m_helpersFromItems[c].IsOnFront = false;
                        }
                    }
                    j = (j + 1) % numChildren;
                }
                // A side stops once it reaches the selected index or returns to frontItemIndex.
                // With 2 items both walks start on the selected index and stop at once.
                backItemsPushed = (i == selectedIndex || i == frontItemIndex);
                frontItemsPushed = (j == selectedIndex || j == frontItemIndex);
            }
                // push the selected one on front, so that the selected item will be place on the top of the others.
            if (numChildren > 1 && ItemToContainer3DMap.ContainsKey(Children[selectedIndex]))
            {
                var c = ItemToContainer3DMap[Children[selectedIndex]];
                m_fakeItemsContainer.Children.Add(c);
                if (m_helpersFromItems.ContainsKey(c))
                {
                    m_helpersFromItems[c].IsOnFront = true;
                }
            }
        }

        private void UpdateInnerShadowPosition()
        {
            if (Containers3D == null || m_helpersFromItems == null || m_shadowTranslate == null)
            {
                return ;
            }

            // With no containers the maximum stays 0, so the shadow sits at the ring centre
            // height.
            double maxItemHeight = 0.0;
            foreach (Visual3D v3d in Containers3D)
            {
                maxItemHeight = Math.Max(maxItemHeight, m_helpersFromItems[v3d].Height);
            }
            // The translation comes before the rotations in the shadow's group, so this offset is
            // along the ring's own vertical axis, before tilt.
            m_shadowTranslate.OffsetY = -maxItemHeight / 2;
        }

        private void Item_SizeChanged(object sender, EventArgs e)
        {
            // Item heights feed the shadow drop, so any size change moves the shadow.
            UpdateInnerShadowPosition();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_parentSelector.SelectedIndex == -1)
            {
                // A cleared selection stops any running rotation where it is and normalises the
                // angle; for example, -30 becomes 330.
                double currentAngle = RotationAngle;
                this.BeginAnimation(RotationAngleProperty, null);
                RotationAngle = ((currentAngle % 360) + 360) % 360;

                return;
            }

            // Target angle for the selected slot; for example, index 7 of 8 gives 315.
            double angle = m_parentSelector.SelectedIndex * 360.0 / Children.Count;
            double angleAbsDiff = Math.Abs(angle - RotationAngle);
            // On an exact half turn the ring always turns toward larger angles. For example, a
            // target of 0 from 180 becomes 360, while a target of 180 from 0 is left alone.
            if (Math.Abs(angleAbsDiff - 180) < 0.000001 && (angle) < RotationAngle)
            {
                angle += 360;
            }
            // Takes the short way round. From 0 to 315 the target becomes -45. From 330 to 45 the
            // start moves to -30 instead, which looks the same but leaves a forward turn of 75°.
            if (angleAbsDiff > 180)
            {
                if (angle > RotationAngle)
                {
                    angle -= 360;
                }
                else
                {
                    RotationAngle -= 360;
                }
            }

            if (!IFWMathHelper.Equal(RotationAngle, angle))
            {
                // Hidden panels jump straight to the normalised angle, with no animation and no
                // events.
                if (IsVisible)
                {
                    // A DoubleAnimation with only To starts from the current value, so a running
                    // turn continues smoothly into the new one.
                    m_selectionRotationAnimation =
                        new DoubleAnimation() 
                    {
                        EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut }
                        , To = angle
                    };
                    if (SelectionAnimationEasingFunction != null)
                    {
                        m_selectionRotationAnimation.EasingFunction = SelectionAnimationEasingFunction;
                    }
                    m_selectionRotationAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(RecenterTime));
                    m_selectionRotationAnimation.Completed += OnSelectionAnimationCompleted;
                    // While the animation runs, each frame passes through OnRotationAngleChanged,
                    // which also writes the scroll offset.
                    this.BeginAnimation(RotationAngleProperty, m_selectionRotationAnimation);

                    RaiseAnimationStartedEvent();
                }
                else
                {
                    RotationAngle = ((angle % 360) + 360) % 360;
                }
            }
        }

        private void OnSelectionAnimationCompleted(object sender, EventArgs e)
        {
            // Runs only for the animation still current; one cancelled by SetHorizontalOffset or
            // SetVerticalOffset has already been unhooked.
            if (m_selectionRotationAnimation != null)
            {
                double currentAngle = RotationAngle;
                this.BeginAnimation(RotationAngleProperty, null);
                
                // The animation's end value may be -45 or 360. After the animation is removed it
                // is stored normalised, as 315 or 0.
                RotationAngle = ((currentAngle % 360) + 360) % 360;

                m_selectionRotationAnimation.Completed -= OnSelectionAnimationCompleted;
                m_selectionRotationAnimation = null;

                if (Children != null && m_parentSelector != null && (Children.Count > 0))
                {
                    double angle = m_parentSelector.SelectedIndex * 360.0 / Children.Count;
                    // Integer parts are compared; for example, index 3 of 8 is 135°, and a resting
                    // angle of 135.4 matches. A mismatch re-selects the nearest item, when that
                    // option is on.
                    if (((int)angle % 360) != (int)(RotationAngle))
                    {
                        ForceFrontItemSelection();

                    }
                }
                RaiseAnimationEndedEvent();
            }
        }

        private void OnIsScrollingPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            // Acts only when scrolling has just stopped, so a flick that ends between items
            // settles on the nearest one.
            if (IsForcingFrontItemSelection && !(bool)e.NewValue)
            {
                ForceFrontItemSelection();
            }
        }
        #endregion

        #region IScrollInfo Members
        public bool CanHorizontallyScroll
        {
            get
            {
                return (Orientation == Orientation.Horizontal);
            }
            // The setter is a no-op; the getter always follows Orientation.
            set
            {
                // Ignore this set because our scrolling behavior cannot be changed by WPF's logic
                return;
            }
        }
        public bool CanVerticallyScroll
        {
            get
            {
                return (Orientation == Orientation.Vertical);
            }
            set
            {
                // Ignore this set because our scrolling behavior cannot be changed by WPF's logic
                return;
            }
        }

        /// <summary>
        /// The scrolling axis spans one turn plus a margin of 1 at each end. Offsets run from 1 to
        /// RotationVelocityRatio*360+1; with a ratio of 10, that is 1 to 3601 out of 3602.
        /// </summary>
        public double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return 1;
                }
                else
                {
                    return RotationVelocityRatio * 360.0 + 2;
                }

            }
        }

        public double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    return 1;
                }
                else
                {
                    return RotationVelocityRatio * 360.0 + 2;
                }

            }
        }

        /// <summary>
        /// Carries the angle only in Horizontal orientation; it is 0 otherwise.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return ScrollOffset;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The rectangle is returned unchanged, so bringing an item into view never rotates the
        /// ring.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// Line, page and mouse-wheel commands are all ignored. Rotation only comes from offsets,
        /// selection and direct sets of RotationAngle.
        /// </summary>
        public void LineDown()
        {
        }

        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public void LineUp()
        {
        }

        public void MouseWheelDown()
        {
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void MouseWheelUp()
        {
        }

        public void PageDown()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void PageUp()
        {
        }

        public ScrollViewer ScrollOwner
        {
            get
            {
                return m_scrollOwner;
            }
            set
            {
                // The old notifier is detached and disposed before the owner is replaced, so only
                // one notifier is ever watching.
                if (m_scrollOwner != null 
                    && m_scrollOwner is SurfaceScrollViewer 
                    && m_isScrollingNotifier != null)
                {
                    m_isScrollingNotifier.ValueChanged -= OnIsScrollingPropertyChanged;
                    m_isScrollingNotifier.Dispose();
                    m_isScrollingNotifier = null;
                }

                m_scrollOwner = value;

                if (m_scrollOwner is SurfaceScrollViewer)
                {
                    // Only a SurfaceScrollViewer gets an IsScrolling watcher; with any other
                    // owner, scroll ends do not trigger front selection.
                    m_isScrollingNotifier = new IFWPropertyChangeNotifier(m_scrollOwner, SurfaceScrollViewer.IsScrollingProperty);
                    m_isScrollingNotifier.ValueChanged += OnIsScrollingPropertyChanged;
                }

            }
        }

        public void SetHorizontalOffset(double offset)
        {
            if (Orientation == Orientation.Horizontal)
            {
                // Raised before any RotationAngle assignment. The first change callback that
                // follows clears it, which may be the normalising assignment below when an
                // animation is stopped.
                m_isJustScrolled = true;
                // A scroll overrides a running selection turn: the turn stops where it is and is
                // unhooked without raising AnimationEnded.
                if (m_selectionRotationAnimation != null)
                {
                    double currentAngle = RotationAngle;
                    this.BeginAnimation(RotationAngleProperty, null);
                    
                    RotationAngle = ((currentAngle % 360) + 360) % 360;
                    m_selectionRotationAnimation.Completed -= OnSelectionAnimationCompleted;
                    m_selectionRotationAnimation = null;
                }
                ScrollOffset = offset;
                // Offsets outside one turn are folded back. With ratio 10, 3611 becomes 3611 -
                // 3600 - 1 = 10, that is 0.9°, and 0.5 becomes 3601 - 0.5 = 3600.5, that is
                // 359.95°.
                if (ScrollOffset < 1)
                {
                    ScrollOffset = RotationVelocityRatio * 360.0 + 1 - ScrollOffset;
                }
                else if (ScrollOffset > RotationVelocityRatio * 360.0 + 1)
                {
                    ScrollOffset = ScrollOffset - RotationVelocityRatio * 360.0 - 1;
                }
                // Inverse of the mapping in OnRotationAngleChanged: an offset of 901 with ratio 10
                // gives 90°.
                RotationAngle = (ScrollOffset - 1) / RotationVelocityRatio;
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Mirrors SetHorizontalOffset for Vertical orientation; in Horizontal orientation the
            // offset is ignored.
            if (Orientation == Orientation.Vertical)
            {
                m_isJustScrolled = true;
                if (m_selectionRotationAnimation != null)
                {
                    double currentAngle = RotationAngle;
                    this.BeginAnimation(RotationAngleProperty, null);
                    
                    RotationAngle = ((currentAngle % 360) + 360) % 360;
                    m_selectionRotationAnimation.Completed -= OnSelectionAnimationCompleted;
                    m_selectionRotationAnimation = null;
                }
                ScrollOffset = offset;
                if (ScrollOffset < 1)
                {
                    ScrollOffset = RotationVelocityRatio * 360.0 + 1 - ScrollOffset;
                }
                else if (ScrollOffset > RotationVelocityRatio * 360.0 + 1)
                {
                    ScrollOffset = ScrollOffset - RotationVelocityRatio * 360.0 - 1;
                }
                RotationAngle = (ScrollOffset - 1) / RotationVelocityRatio;
            }
        }

        public double VerticalOffset
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    return ScrollOffset;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A viewport of 1 against an extent of RotationVelocityRatio*360+2 leaves exactly the
        /// offsets 0 to RotationVelocityRatio*360+1 reachable.
        /// </summary>
        public double ViewportHeight
        {
            get
            {
                return 1;
            }
        }

        public double ViewportWidth
        {
            get
            {
                return 1;
            }
        }
        #endregion

        #region IDisposable members

        public override void Dispose()
        {
            // The base class is disposed first; afterwards RearrangeItems returns early on
            // HasBeenDisposed.
            base.Dispose();

            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            // Removes any selection animation so no further frames or Completed callbacks reach
            // the panel.
            BeginAnimation(RotationAngleProperty, null);

            if (m_parentSelector != null)
            {
                m_parentSelector.SelectionChanged -= OnSelectionChanged;
                m_parentSelector = null;
            }

            if (m_helpersFromItems != null)
            {
                // Only the dictionary entries are dropped here; helpers are not individually
                // disposed or unhooked.
                m_helpersFromItems.Clear();
            }

            if (m_fakeItemsContainer != null && m_fakeItemsContainer.Children != null)
            {
                m_fakeItemsContainer.Children.Clear();
                m_fakeItemsContainer = null;
            }

            if (m_shadowContainer != null)
            {
                m_shadowContainer.Content = null;
                m_shadowContainer.Transform = null;
            }
            m_shadowModel = null;
        }
        #endregion
    }
}

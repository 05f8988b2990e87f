/*
 * Holds the view-model state of a 3D subscene: camera centre, rotation and field of view, ambient
 * and directional light colours, an interaction mode, and a stack of camera-focused views. Every
 * settable property follows the same sequence on a real change: store the new value, call a
 * virtual Handle hook, raise the string-named PropertyChanged notification, then raise a typed
 * event carrying the old and new values. Setting Root subscribes OnTreeEventDispatched to that
 * visual's dispatched tree events. In that handler, FocusCamera requests push a view onto the
 * focus chain and matching UnfocusCamera requests pop it. FocusedViewControl is set from the
 * chain's last entry on each push and pop and cleared on reset, and its change hook recomputes the
 * two CanUnfocus flags from the chain length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Class implements an IFWRootController3D.
    /// 
    /// @ingroup IFW_Component_Assets_Extensions_Namespaces_Assets_Composites
    /// </summary>
    public class IFWRootController3D:IFWTreeViewModel
    {
        /// <summary>
        /// Static, so every controller shares these two instances. OnTreeEventDispatched recognises
        /// focus and unfocus requests by comparing the incoming TreeEvent against them with ==.
        /// </summary>
        public static IFWTreeEvent s_refFocusCameraEvent = new IFWTreeEvent("FocusCamera", IFWRoutingMode.Direct);
        public static IFWTreeEvent s_refUnfocusCameraEvent = new IFWTreeEvent("UnfocusCamera", IFWRoutingMode.Direct);
        /// <summary>
        /// The six gesture events differ from the two above in being IFWDispatchableTreeEvent
        /// instances created with the eDispatched dispatching mode. All eight use Direct routing
        /// and are shared by every instance.
        /// </summary>
        public static IFWTreeEvent s_refUpGestureEvent = new IFWDispatchableTreeEvent("UpGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);
        public static IFWTreeEvent s_refDownGestureEvent = new IFWDispatchableTreeEvent("DownGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);
        public static IFWTreeEvent s_refLeftGestureEvent = new IFWDispatchableTreeEvent("LeftGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);
        public static IFWTreeEvent s_refRightGestureEvent = new IFWDispatchableTreeEvent("RightGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);
        public static IFWTreeEvent s_refPushGestureEvent = new IFWDispatchableTreeEvent("PushGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);
        public static IFWTreeEvent s_refPullGestureEvent = new IFWDispatchableTreeEvent("PullGesture", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);

        /// <summary>
        /// Backing store for ServicesLocator. A subclass writing this protected field directly
        /// skips HandleServicesLocatorChanged and both notifications, because those run only from
        /// the property setter.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        /// <summary>
        /// Backing store for Root. OnTreeEventDispatched is subscribed to the visual held here, so
        /// replacing the field directly instead of through Root would leave that subscription on
        /// the old visual and the focus chain unreset.
        /// </summary>
        protected IFWVisualVM m_refRoot;
        /// <summary>
        /// Backing store for InteractionMode. It has no initialiser, so it starts at the enum's
        /// default value.
        /// </summary>
        protected IFWSpace3DInteractionModes m_refInteractionMode;
        /// <summary>
        /// Camera centre and rotation start at (0, 0, 5) and (0, 180, 0). A new controller reports
        /// these initial values without raising any change events for them.
        /// </summary>
        protected double m_refCameraCenterX;
        protected double m_refCameraCenterY;
        protected double m_refCameraCenterZ=5;
        protected double m_refCameraRotationX;
        protected double m_refCameraRotationY=180;
        protected double m_refCameraRotationZ;
        /// <summary>
        /// Default horizontal field of view of 85 degrees, inside the 40 to 120 range declared on
        /// CameraHorizontalFieldOfView.
        /// </summary>
        protected double m_refCameraHorizontalFieldOfView=85;
        /// <summary>
        /// All six light channel fields start at 1, the top of the 0 to 1 range declared on their
        /// properties, so each light begins with every channel at its maximum.
        /// </summary>
        protected double m_refAmbiantLightColorRed=1;
        protected double m_refAmbiantLightColorGreen=1;
        protected double m_refAmbiantLightColorBlue=1;
        protected double m_refDirectionalLightColorRed=1;
        protected double m_refDirectionalLightColorGreen=1;
        protected double m_refDirectionalLightColorBlue=1;
        /// <summary>
        /// Backing store for FocusedViewControl. The focus logic assigns it the ViewControl of the
        /// last entry in m_lstCameraFocusChain after each push and pop, and null in
        /// ResetCameraFocus.
        /// </summary>
        protected IIFWFocusableViewControl3D m_refFocusedViewControl;
        /// <summary>
        /// Ordered focus stack: the last entry is the camera-focused view, and earlier entries stay
        /// marked as on the focus path. OnTreeEventDispatched appends entries,
        /// TryPerformUnfocusCamera removes them from the end, and ResetCameraFocus or a focus
        /// request asking for a chain reset empties the list.
        /// </summary>
        protected List<IIFWFocusableViewVM> m_lstCameraFocusChain = new List<IIFWFocusableViewVM>();
        /// <summary>
        /// Backing fields for CanUnfocusCamera and CanMultipleUnfocusCamera.
        /// HandleFocusedViewControlChanged derives them from the chain length; callers do not set
        /// them.
        /// </summary>
        protected bool m_refCanUnfocusCamera;
        protected bool m_refCanMultipleUnfocus;
        public bool m_refCanMultipleUnfocusCamera { get; set; }

        #region Constructor
        /// <summary>
        /// Root Controller 3D constructor.
        /// </summary>
        public IFWRootController3D(IIFWServicesLocator refServicesLocator,IFWVisualVM refVisual)
        {
            // Both values go through their property setters, so the change hooks run during
            // construction. Assigning Root subscribes to the visual's dispatched tree events and
            // calls ResetCameraFocus. On the still-empty chain, that call leaves
            // FocusedViewControl null and, if the root's view is focusable, calls
            // FocusCamera(false) on it. A null argument leaves the field untouched: null replacing
            // null fails the equality checks, so no hook or event runs.
            ServicesLocator = refServicesLocator;
            // ValidateRootChange and HandleRootChanged are virtual. An override in a derived class
            // therefore runs here, before that derived class's own constructor body has executed.
            Root = refVisual;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Fires when the ServicesLocator changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        /// <summary>
        /// Raises the ServicesLocatorChanged event.
        /// </summary>
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // Handlers receive this controller as sender together with the previous and new
            // locator. Nothing is raised when no handler is attached.
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "ServicesLocator" property.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        #region ServicesLocator - Defines or sets the ServicesLocator Interface of the Composite.
        /// <summary>
        /// Defines or sets the ServicesLocator Interface of the Composite.
        /// </summary>
        [IFWEditable]
        [IFWShowHeader]
        [Browsable(false)]
        [IstarSync(skip = true)]
        public virtual IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                // Interface-typed operands compare by reference here. Assigning the same locator
                // instance again does nothing: no hook and no events.
                if (m_refServicesLocator != value)
                {
                    IIFWServicesLocator OldValue = m_refServicesLocator;
                    m_refServicesLocator = value;
                    // The field already holds the new value when the virtual hook runs, so an
                    // override that reads ServicesLocator sees the new locator. PropertyChanged
                    // and the typed event follow only after the hook returns. Every other setter
                    // in this class uses the same order.
                    HandleServicesLocatorChanged(OldValue, m_refServicesLocator);
                    // NotifyPropertyChanged is inherited from the base view model and takes the
                    // property name as a string literal. Renaming the property means updating this
                    // literal as well.
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(OldValue, m_refServicesLocator);
                }
            }
        }
        #endregion ServicesLocator - Defines or sets the ServicesLocator Interface of the Composite.

        /// <summary>
        /// Fires when the Root changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVisualVM> RootChanged;

        /// <summary>
        /// Raises the RootChanged event.
        /// </summary>
        protected void RaiseRootChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (RootChanged != null)
            {
                RootChanged(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the change of the "Root" property.
        /// </summary>
        protected virtual bool ValidateRootChange(IFWVisualVM refOldValue, IFWVisualVM refRequestedValue)
        {
            // By default a change is accepted only when a different instance is supplied, so
            // re-assigning the same visual does nothing. An override can return false to veto any
            // assignment; the setter then leaves the field, the subscription and the focus chain
            // untouched.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handle the change of the "Root" property.
        /// </summary>
        protected virtual void HandleRootChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                // A new delegate over the same method and target is passed for removal. In .NET,
                // two such delegates compare equal, so an equality-based lookup in
                // RemoveTreeEventHandler can match the handler added when this visual became the
                // root.
                refOldValue.RemoveTreeEventHandler(IFWCompositeVM.EventDispatchedTreeEvent, new EventDispatchedHandler(OnTreeEventDispatched));
            }
            if (refNewValue != null)
            {
                // This subscription is what feeds focus and unfocus requests into
                // OnTreeEventDispatched. While Root is null, no requests arrive.
                refNewValue.AddTreeEventHandler(IFWCompositeVM.EventDispatchedTreeEvent, new EventDispatchedHandler(OnTreeEventDispatched));
            }

            // The chain refers to views under the previous root, so it is cleared on every
            // accepted change, including changes to or from null.
            ResetCameraFocus();
        }

        /// <summary>
        /// Defines the visual root of the 3D subscene.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the root of the 3D subscene", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWVisualVM Root
        {
            get { return m_refRoot; }
            set
            {
                // Unlike the other setters, this one delegates the equality test to the virtual
                // ValidateRootChange, so derived classes can refuse a value.
                if (ValidateRootChange(m_refRoot, value))
                {
                    IFWVisualVM OldValue = m_refRoot;
                    // m_refRoot is updated before HandleRootChanged runs. ResetCameraFocus, called
                    // inside that hook, therefore already reads the new Root's View.
                    m_refRoot = value;
                    HandleRootChanged(OldValue, m_refRoot);
                    NotifyPropertyChanged("Root");
                    RaiseRootChanged(OldValue, m_refRoot);
                }
            }
        }

        /// <summary>
        /// Fires when the InteractionMode changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSpace3DInteractionModes> InteractionModeChanged;

        /// <summary>
        /// Raises the InteractionModeChanged event.
        /// </summary>
        protected void RaiseInteractionModeChanged(IFWSpace3DInteractionModes refOldValue, IFWSpace3DInteractionModes refNewValue)
        {
            if (InteractionModeChanged != null)
            {
                InteractionModeChanged(this, new IFWPropertyChangedEventArgs<IFWSpace3DInteractionModes>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handle the change of the "InteractionMode" property.
        /// </summary>
        protected virtual void HandleInteractionModeChanged(IFWSpace3DInteractionModes refOldValue, IFWSpace3DInteractionModes refNewValue)
        {
        }

        #region Interaction Mode - Defines or sets the interaction mode of the Composite.
        /// <summary>
        /// Defines or sets the interaction mode of the Composite.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Interaction mode", IsBrowsable = true, Category = "Behavior")]
        [Browsable(true)]
        public IFWSpace3DInteractionModes InteractionMode
        {
            get { return  m_refInteractionMode; }
            set
            {
                // Enum values compare by value, so the hook and notifications run only when the
                // mode actually changes.
                if (m_refInteractionMode != value)
                {
                    IFWSpace3DInteractionModes OldValue = m_refInteractionMode;
                    m_refInteractionMode = value;
                    // The base hook is empty. A derived class overrides it to react to a mode
                    // change and receives the field already updated.
                    HandleInteractionModeChanged(OldValue, m_refInteractionMode);
                    NotifyPropertyChanged("InteractionMode");
                    RaiseInteractionModeChanged(OldValue, m_refInteractionMode);
                }
            }
        }
        #endregion Interaction Mode - Defines or sets the interaction mode of the composite.

        #region CameraCenterX - Defines the X coordinate of the camera center
        /// <summary>
        /// Fires when the CameraCenterX changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraCenterXChanged;

        /// <summary>
        /// Raises the CameraCenterXChanged event.
        /// </summary>
        protected void RaiseCameraCenterXChanged(double refOldValue, double refNewValue)
        {
            if (CameraCenterXChanged != null)
            {
                CameraCenterXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraCenterX" property.
        /// </summary>
        protected virtual void HandleCameraCenterXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the x coordinate of the camera center.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera center X", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraCenterX
        {
            get { return m_refCameraCenterX; }
            set
            {
                // OldValue is captured before the comparison so the hook and both events receive
                // the prior value. The test is plain double inequality: assigning the stored value
                // again is ignored, but NaN never equals itself, so assigning NaN repeatedly
                // raises the change notifications every time.
                var OldValue = m_refCameraCenterX;
                if (OldValue != value)
                {
                    // Any double is stored as given. Nothing in this setter clamps the value to
                    // the range in the attribute or rounds it to the 0.05 precision declared
                    // there.
                    m_refCameraCenterX = value;
                    HandleCameraCenterXChanged(OldValue, m_refCameraCenterX);
                    NotifyPropertyChanged("CameraCenterX");
                    RaiseCameraCenterXChanged(OldValue, m_refCameraCenterX);
                }
            }
        }
        #endregion CameraCenterX - Defines the x coordinate of the camera center

        #region CameraCenterY - Defines the Y coordinate of the camera center
        /// <summary>
        /// Fires when the CameraCenterY changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraCenterYChanged;

        /// <summary>
        /// Raises the CameraCenterYChanged event.
        /// </summary>
        protected void RaiseCameraCenterYChanged(double refOldValue, double refNewValue)
        {
            if (CameraCenterYChanged != null)
            {
                CameraCenterYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraCenterY" property.
        /// </summary>
        protected virtual void HandleCameraCenterYChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the y coordinate of the camera center.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera center Y", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraCenterY
        {
            get { return m_refCameraCenterY; }
            set
            {
                // Same compare-then-notify sequence as CameraCenterX. The field starts at 0, so
                // assigning 0 to a fresh controller raises nothing.
                var OldValue = m_refCameraCenterY;
                if (OldValue != value)
                {
                    m_refCameraCenterY = value;
                    HandleCameraCenterYChanged(OldValue, m_refCameraCenterY);
                    NotifyPropertyChanged("CameraCenterY");
                    RaiseCameraCenterYChanged(OldValue, m_refCameraCenterY);
                }
            }
        }
        #endregion CameraCenterY - Defines the Y coordinate of the camera center

        #region CameraCenterZ - Defines the Z coordinate of the camera center
        /// <summary>
        /// Fires when the CameraCenterZ changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraCenterZChanged;

        /// <summary>
        /// Raises the CameraCenterZChanged event.
        /// </summary>
        protected void RaiseCameraCenterZChanged(double refOldValue, double refNewValue)
        {
            if (CameraCenterZChanged != null)
            {
                CameraCenterZChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraCenterZ" property.
        /// </summary>
        protected virtual void HandleCameraCenterZChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the z coordinate of the camera center.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera center Z", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraCenterZ
        {
            get { return m_refCameraCenterZ; }
            set
            {
                // The field starts at 5. For a fresh controller, the first change notification
                // comes from any value other than 5; assigning 5 raises nothing.
                var OldValue = m_refCameraCenterZ;
                if (OldValue != value)
                {
                    m_refCameraCenterZ = value;
                    HandleCameraCenterZChanged(OldValue, m_refCameraCenterZ);
                    NotifyPropertyChanged("CameraCenterZ");
                    RaiseCameraCenterZChanged(OldValue, m_refCameraCenterZ);
                }
            }
        }
        #endregion CameraCenterZ - Defines the Z coordinate of the camera center

        #region CameraRotationX - Indicates the rotation of the camera around the X axis
        /// <summary>
        /// Fires when the CameraRotationX changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraRotationXChanged;

        /// <summary>
        /// Raises the CameraRotationXChanged event.
        /// </summary>
        protected void RaiseCameraRotationXChanged(double refOldValue, double refNewValue)
        {
            if (CameraRotationXChanged != null)
            {
                CameraRotationXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraRotationX" property.
        /// </summary>
        protected virtual void HandleCameraRotationXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Indicates the rotation of the camera around the X axis.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera rotation X", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraRotationX
        {
            get { return m_refCameraRotationX; }
            set
            {
                // Rotation values are compared exactly as doubles, with no normalisation of
                // angles.
                var OldValue = m_refCameraRotationX;
                if (OldValue != value)
                {
                    m_refCameraRotationX = value;
                    HandleCameraRotationXChanged(OldValue, m_refCameraRotationX);
                    NotifyPropertyChanged("CameraRotationX");
                    RaiseCameraRotationXChanged(OldValue, m_refCameraRotationX);
                }
            }
        }
        #endregion CameraRotationX - Indicates the rotation of the camera around the X axis

        #region CameraRotationY - Indicates the rotation of the camera around the Y axis
        /// <summary>
        /// Fires when the CameraRotationY changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraRotationYChanged;

        /// <summary>
        /// Raises the CameraRotationYChanged event.
        /// </summary>
        protected void RaiseCameraRotationYChanged(double refOldValue, double refNewValue)
        {
            if (CameraRotationYChanged != null)
            {
                CameraRotationYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraRotationY" property.
        /// </summary>
        protected virtual void HandleCameraRotationYChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Indicates the rotation of the camera around the Y axis.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera rotation Y", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraRotationY
        {
            get { return m_refCameraRotationY; }
            set
            {
                // The starting value is 180 and angles are not wrapped. Assigning 540 to a
                // controller at 180 therefore counts as a change, and 540 is stored and reported.
                var OldValue = m_refCameraRotationY;
                if (OldValue != value)
                {
                    m_refCameraRotationY = value;
                    HandleCameraRotationYChanged(OldValue, m_refCameraRotationY);
                    NotifyPropertyChanged("CameraRotationY");
                    RaiseCameraRotationYChanged(OldValue, m_refCameraRotationY);
                }
            }
        }
        #endregion CameraRotationY - Indicates the rotation of the camera around the Y axis

        #region CameraRotationZ - Indicates the rotation of the camera around the Z axis
        /// <summary>
        /// Fires when the CameraRotationZ changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraRotationZChanged;

        /// <summary>
        /// Raises the CameraRotationZChanged event.
        /// </summary>
        protected void RaiseCameraRotationZChanged(double refOldValue, double refNewValue)
        {
            if (CameraRotationZChanged != null)
            {
                CameraRotationZChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraRotationZ" property.
        /// </summary>
        protected virtual void HandleCameraRotationZChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Indicates the rotation of the camera around the Z axis.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = Double.NegativeInfinity, Max = Double.PositiveInfinity, Precision = 0.05)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Camera rotation Z", IsBrowsable = true, Category = "Camera")]
        [Browsable(true)]
        public virtual double CameraRotationZ
        {
            get { return m_refCameraRotationZ; }
            set
            {
                // Same pattern as the other two rotation axes: the field starts at 0, and the
                // value is stored without wrapping or clamping.
                var OldValue = m_refCameraRotationZ;
                if (OldValue != value)
                {
                    m_refCameraRotationZ = value;
                    HandleCameraRotationZChanged(OldValue, m_refCameraRotationZ);
                    NotifyPropertyChanged("CameraRotationZ");
                    RaiseCameraRotationZChanged(OldValue, m_refCameraRotationZ);
                }
            }
        }
        #endregion CameraRotation - Indicates the rotation of the camera around the Z axis

        #region Camera Horizontal Field of View - Defines the horizontal field of view of the camera in degrees
        /// <summary>
        /// Fires when the HorizontalFieldOfView changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CameraHorizontalFieldOfViewChanged;

        /// <summary>
        /// Raises the CameraHorizontalFieldOfViewChanged event.
        /// </summary>
        protected void RaiseCameraHorizontalFieldOfViewChanged(double refOldValue, double refNewValue)
        {
            if (CameraHorizontalFieldOfViewChanged != null)
            {
                CameraHorizontalFieldOfViewChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the change of the "CameraHorizontalFieldOfView" property.
        /// </summary>
        protected virtual void HandleCameraHorizontalFieldOfViewChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the horizontal field of view of the camera in degrees.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 40, Max = 120, Precision = 0.5)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName="Camera field of view",IsBrowsable=true,Category="Camera")]
        [Browsable(true)]
        public virtual double CameraHorizontalFieldOfView
        {
            get { return m_refCameraHorizontalFieldOfView; }
            set
            {
                // The 40 to 120 range and the 0.5 precision appear only in the attribute. This
                // setter would store 30 or 150 unchanged and raise the usual hook and
                // notifications.
                var OldValue = m_refCameraHorizontalFieldOfView;
                if (OldValue != value) 
                {
                    m_refCameraHorizontalFieldOfView = value;
                    HandleCameraHorizontalFieldOfViewChanged(OldValue, m_refCameraHorizontalFieldOfView);
                    NotifyPropertyChanged("CameraHorizontalFieldOfView");
                    RaiseCameraHorizontalFieldOfViewChanged(OldValue, m_refCameraHorizontalFieldOfView);
                }
            }
        }
        #endregion Camera Horizontal Field of View - Defines the horizontal field of view of the camera in degrees

        #region Stereoscopic 3D - Change handlers of the stereoscopic 3D settings
        /// <summary>
        /// Handle the change of the stereoscopic 3D strength.
        /// </summary>
        protected virtual void HandleStereo3DStrengthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Handle the change of the stereoscopic 3D offset.
        /// </summary>
        protected virtual void HandleStereo3DOffsetChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Handle the change of the stereoscopic 3D second offset.
        /// </summary>
        protected virtual void HandleStereo3DOffset2Changed(double refOldValue, double refNewValue)
        {
        }
        #endregion Stereoscopic 3D - Change handlers of the stereoscopic 3D settings

        #region Ambiant Light color red - Intensity of the red in the ambiant light
        /// <summary>
        /// Fires when the ambiant light red changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AmbiantLightColorRedChanged;

        /// <summary>
        /// Raises the when the ambiant light red changed event.
        /// </summary>
        protected void RaiseAmbiantLightColorRedChanged(double refOldValue, double refNewValue)
        {
            if (AmbiantLightColorRedChanged != null)
            {
                AmbiantLightColorRedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the ambiant light red changed.
        /// </summary>
        protected virtual void HandleAmbiantLightColorRedChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the ambiant light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Ambiant Light Color red", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double AmbiantLightColorRed
        {
            get { return m_refAmbiantLightColorRed; }
            set
            {
                // The channel value is stored as given. The attribute's 0 to 1 range and 0.01
                // precision are not checked here, so 1.5, for example, would be kept and reported
                // to listeners.
                var OldValue = m_refAmbiantLightColorRed;
                if (OldValue != value)
                {
                    m_refAmbiantLightColorRed = value;
                    HandleAmbiantLightColorRedChanged(OldValue, m_refAmbiantLightColorRed);
                    NotifyPropertyChanged("AmbiantLightColorRed");
                    RaiseAmbiantLightColorRedChanged(OldValue, m_refAmbiantLightColorRed);
                }
            }
        }
        #endregion Ambiant Light color red - Intensity of the red in the ambiant light

        #region Ambiant Light color green - Intensity of the green in the ambiant light
        /// <summary>
        /// Fires when the ambiant light green changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AmbiantLightColorGreenChanged;

        /// <summary>
        /// Raises the when the ambiant light green changed event.
        /// </summary>
        protected void RaiseAmbiantLightColorGreenChanged(double refOldValue, double refNewValue)
        {
            if (AmbiantLightColorGreenChanged != null)
            {
                AmbiantLightColorGreenChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the ambiant light green changed.
        /// </summary>
        protected virtual void HandleAmbiantLightColorGreenChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the ambiant light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Ambiant Light Color green", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double AmbiantLightColorGreen
        {
            get { return m_refAmbiantLightColorGreen; }
            set
            {
                // Same rules as the red channel: plain inequality decides whether anything is
                // raised, and the stored value is not limited to 0 to 1.
                var OldValue = m_refAmbiantLightColorGreen;
                if (OldValue != value)
                {
                    m_refAmbiantLightColorGreen = value;
                    HandleAmbiantLightColorGreenChanged(OldValue, m_refAmbiantLightColorGreen);
                    NotifyPropertyChanged("AmbiantLightColorGreen");
                    RaiseAmbiantLightColorGreenChanged(OldValue, m_refAmbiantLightColorGreen);
                }
            }
        }
        #endregion Ambiant Light color green - Intensity of the green in the ambiant light

        #region Ambiant Light color blue - Intensity of the blue in the ambiant light
        /// <summary>
        /// Fires when the ambiant light blue changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AmbiantLightColorBlueChanged;

        /// <summary>
        /// Raises the when the ambiant light blue changed event.
        /// </summary>
        protected void RaiseAmbiantLightColorBlueChanged(double refOldValue, double refNewValue)
        {
            if (AmbiantLightColorBlueChanged != null)
            {
                AmbiantLightColorBlueChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the ambiant light blue changed.
        /// </summary>
        protected virtual void HandleAmbiantLightColorBlueChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the ambiant light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Ambiant Light Color blue", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double AmbiantLightColorBlue
        {
            get { return m_refAmbiantLightColorBlue; }
            set
            {
                // Same rules as the other ambient channels. A fresh controller already holds 1, so
                // assigning 1 raises nothing.
                var OldValue = m_refAmbiantLightColorBlue;
                if (OldValue != value)
                {
                    m_refAmbiantLightColorBlue = value;
                    HandleAmbiantLightColorBlueChanged(OldValue, m_refAmbiantLightColorBlue);
                    NotifyPropertyChanged("AmbiantLightColorBlue");
                    RaiseAmbiantLightColorBlueChanged(OldValue, m_refAmbiantLightColorBlue);
                }
            }
        }
        #endregion Ambiant Light color blue - Intensity of the blue in the ambiant light
        
        #region Directional Light color red - Intensity of the red in the directional light
        /// <summary>
        /// Fires when the Directional light red changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DirectionalLightColorRedChanged;

        /// <summary>
        /// Raises the when the Directional light red changed event.
        /// </summary>
        protected void RaiseDirectionalLightColorRedChanged(double refOldValue, double refNewValue)
        {
            if (DirectionalLightColorRedChanged != null)
            {
                DirectionalLightColorRedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the Directional light red changed.
        /// </summary>
        protected virtual void HandleDirectionalLightColorRedChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the Directional light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Directional Light Color red", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double DirectionalLightColorRed
        {
            get { return m_refDirectionalLightColorRed; }
            set
            {
                // Directional channels follow the ambient ones: default 1, no clamping, and the
                // hook runs before both notifications.
                var OldValue = m_refDirectionalLightColorRed;
                if (OldValue != value)
                {
                    m_refDirectionalLightColorRed = value;
                    HandleDirectionalLightColorRedChanged(OldValue, m_refDirectionalLightColorRed);
                    NotifyPropertyChanged("DirectionalLightColorRed");
                    RaiseDirectionalLightColorRedChanged(OldValue, m_refDirectionalLightColorRed);
                }
            }
        }
        #endregion Directional Light color red - Intensity of the red in the Directional light

        #region Directional Light color green - Intensity of the green in the Directional light
        /// <summary>
        /// Fires when the Directional light green changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DirectionalLightColorGreenChanged;

        /// <summary>
        /// Raises the when the Directional light green changed event.
        /// </summary>
        protected void RaiseDirectionalLightColorGreenChanged(double refOldValue, double refNewValue)
        {
            if (DirectionalLightColorGreenChanged != null)
            {
                DirectionalLightColorGreenChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the Directional light green changed.
        /// </summary>
        protected virtual void HandleDirectionalLightColorGreenChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the Directional light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Directional Light Color green", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double DirectionalLightColorGreen
        {
            get { return m_refDirectionalLightColorGreen; }
            set
            {
                // Same compare, store, hook, then notify sequence as the directional red channel.
                var OldValue = m_refDirectionalLightColorGreen;
                if (OldValue != value)
                {
                    m_refDirectionalLightColorGreen = value;
                    HandleDirectionalLightColorGreenChanged(OldValue, m_refDirectionalLightColorGreen);
                    NotifyPropertyChanged("DirectionalLightColorGreen");
                    RaiseDirectionalLightColorGreenChanged(OldValue, m_refDirectionalLightColorGreen);
                }
            }
        }
        #endregion Directional Light color green - Intensity of the green in the Directional light

        #region Directional Light color blue - Intensity of the blue in the Directional light
        /// <summary>
        /// Fires when the Directional light blue changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DirectionalLightColorBlueChanged;

        /// <summary>
        /// Raises the when the Directional light blue changed event.
        /// </summary>
        protected void RaiseDirectionalLightColorBlueChanged(double refOldValue, double refNewValue)
        {
            if (DirectionalLightColorBlueChanged != null)
            {
                DirectionalLightColorBlueChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the when the Directional light blue changed.
        /// </summary>
        protected virtual void HandleDirectionalLightColorBlueChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Defines the intensitity of the Directional light
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWShowHeader]
        [IFWEditable]
        [IFWComposer(DisplayedName = "Directional Light Color blue", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        public virtual double DirectionalLightColorBlue
        {
            get { return m_refDirectionalLightColorBlue; }
            set
            {
                // Same sequence as the other directional channels. Each channel raises its own
                // typed event, so a listener following the whole colour must subscribe to all
                // three.
                var OldValue = m_refDirectionalLightColorBlue;
                if (OldValue != value)
                {
                    m_refDirectionalLightColorBlue = value;
                    HandleDirectionalLightColorBlueChanged(OldValue, m_refDirectionalLightColorBlue);
                    NotifyPropertyChanged("DirectionalLightColorBlue");
                    RaiseDirectionalLightColorBlueChanged(OldValue, m_refDirectionalLightColorBlue);
                }
            }
        }
        #endregion Directional Light color blue - Intensity of the blue in the Directional light

        #region FocusedViewControl - Indicates the currently focused view control
        /// <summary>
        /// Fires when the FocusedViewControl changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWFocusableViewControl3D> FocusedViewControlChanged;

        /// <summary>
        /// Raises the FocusedViewControlChanged event.
        /// </summary>
        protected void RaiseFocusedViewControlChanged(IIFWFocusableViewControl3D refOldValue, IIFWFocusableViewControl3D refNewValue)
        {
            if (FocusedViewControlChanged != null)
            {
                FocusedViewControlChanged(this, new IFWPropertyChangedEventArgs<IIFWFocusableViewControl3D>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handle the when the focused view control changed.
        /// </summary>
        protected virtual void HandleFocusedViewControlChanged(IIFWFocusableViewControl3D refOldValue, IIFWFocusableViewControl3D refNewValue)
        {            
            // The flags are derived from the chain length, not from the two arguments, so
            // m_lstCameraFocusChain must be updated before FocusedViewControl is assigned. With an
            // empty chain both flags become false; with one entry, CanUnfocusCamera is true and
            // CanMultipleUnfocusCamera false; with two or more entries both are true.
            CanUnfocusCamera = m_lstCameraFocusChain.Count() > 0;
            CanMultipleUnfocusCamera = m_lstCameraFocusChain.Count() > 1;
        }
        /// <summary>
        /// Gets or sets the focused view control
        /// </summary>
        public IIFWFocusableViewControl3D FocusedViewControl
        {
            get { return m_refFocusedViewControl; }
            set
            {
                var OldValue = m_refFocusedViewControl;
                // Reference comparison: re-assigning the same control does not run the hook. The
                // CanUnfocus flags are therefore recomputed only when the focused control actually
                // changes. If the chain grows or shrinks while its last ViewControl stays the same
                // instance, the flags keep their earlier values.
                if (m_refFocusedViewControl != value)
                {
                    // The field is updated before the hook, so HandleFocusedViewControlChanged and
                    // its overrides already read the new control through the property.
                    m_refFocusedViewControl = value;
                    HandleFocusedViewControlChanged(OldValue, m_refFocusedViewControl);
                    NotifyPropertyChanged("FocusedViewControl");
                    RaiseFocusedViewControlChanged(OldValue, m_refFocusedViewControl);
                }
            }
        }
        #endregion FocusedViewControl - Indicates the currently focused view control

        #region CanUnfocusCamera
        /// <summary>
        /// Fires when CanUnfocusCamera changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanUnfocusChanged;

        /// <summary>
        /// Raises the CanUnfocusChanged event.
        /// </summary>
        protected void RaiseCanUnfocusChanged(bool refOldValue, bool refNewValue)
        {
            if (CanUnfocusChanged != null)
            {
                CanUnfocusChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defines or sets if the focused view can be refocused or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable]
        [IFWShowHeader]
        [Browsable(true)]
        [IFWComposer(DisplayedName = "Can unfocus camera", IsBrowsable = true, Category = "Focusing")]
        public virtual bool CanUnfocusCamera
        {
            get { return m_refCanUnfocusCamera; }
            // The setter is protected and has no Handle hook. Within this class, only
            // HandleFocusedViewControlChanged writes it. It is true with a single chain entry,
            // whereas TryPerformUnfocusCamera needs at least two entries before it does anything.
            protected set
            {
                var OldValue = m_refCanUnfocusCamera;
                if (OldValue != value)
                {
                    m_refCanUnfocusCamera = value;
                    NotifyPropertyChanged("CanUnfocusCamera");
                    RaiseCanUnfocusChanged(OldValue, m_refCanUnfocusCamera);
                }
            }

        }
        #endregion CanUnfocusCamera

        #region CanMultipleUnfocusCamera
        /// <summary>
        /// Fires when CanMultipleUnfocusCamera changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanMultipleUnfocusCameraChanged;

        /// <summary>
        /// Raises the CanMultipleUnfocusCameraChanged event.
        /// </summary>
        protected void RaiseCanMultipleUnfocusChanged(bool refOldValue, bool refNewValue)
        {
            if (CanMultipleUnfocusCameraChanged != null)
            {
                CanMultipleUnfocusCameraChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// True when the chain holds two or more views. This is the same threshold
        /// TryPerformUnfocusCamera checks before popping an entry.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable]
        [IFWShowHeader]
        [Browsable(true)]
        [IFWComposer(DisplayedName = "Can do multiple camera aunfocus", IsBrowsable = true, Category = "Focusing")]
        public virtual bool CanMultipleUnfocusCamera
        {
            get { return m_refCanMultipleUnfocus; }
            protected set
            {
                var OldValue = m_refCanMultipleUnfocus;
                if (OldValue != value)
                {
                    // As with CanUnfocusCamera, no hook runs. PropertyChanged is raised first,
                    // then CanMultipleUnfocusCameraChanged.
                    m_refCanMultipleUnfocus = value;
                    NotifyPropertyChanged("CanMultipleUnfocusCamera");
                    RaiseCanMultipleUnfocusChanged(OldValue, m_refCanMultipleUnfocus);
                }
            }

        }
        #endregion CanMultipleUnfocusCamera

        #endregion Properties

        #region Methods
        /// <summary>
        /// Event Handler upon Tree EventDispatched event
        /// </summary>
        /// <param name="source"></param>
        /// <param name="refDispatchedEventArgs"></param>
        public void OnTreeEventDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
        {
            // Only dispatched events whose payload is an IFWTreeEventArgs are examined. Any other
            // payload is ignored, and so is any tree event other than the two camera-focus events.
            if (refDispatchedEventArgs.DispatchedEvent is IFWTreeEventArgs)
            {
                // The incoming TreeEvent is matched with == against the static
                // s_refFocusCameraEvent; the unfocus branch below does the same with
                // s_refUnfocusCameraEvent.
                if ((refDispatchedEventArgs.DispatchedEvent as IFWTreeEventArgs).TreeEvent == s_refFocusCameraEvent)
                {
                    // The as-cast yields null when the payload is not a
                    // RequestedFocusCameraEventArgs, and such requests are dropped. Requests whose
                    // FocusableView does not allow camera focus are dropped as well.
                    var Args = refDispatchedEventArgs.DispatchedEvent as RequestedFocusCameraEventArgs;
                    if (Args != null && Args.FocusableView.AllowCameraFocus)
                    {
                        // A reset request clears both flags on every view in the current chain
                        // before emptying it, so the requesting view becomes the sole entry.
                        // Example: chain [A, B] and a reset request from C gives [C], with A and B
                        // neither focused nor on the path.
                        if (Args.ResetCameraFocusChain)
                        {
                            foreach (var FocusableView in m_lstCameraFocusChain)
                            {
                                FocusableView.SetIsCameraFocused(false);
                                FocusableView.SetIsOnCameraFocusPath(false);
                            }
                            m_lstCameraFocusChain.Clear();                            
                        }
                        else if(m_lstCameraFocusChain.Count > 0) //not deeper focusing view, set possible existing focused as in chain
                        {
                            // Without a reset, the current top view is demoted: it loses camera
                            // focus but stays on the focus path. Example: chain [A, B] and a
                            // request from C gives [A, B, C], with B on the path and C focused.
                            // When the chain is empty, this step is skipped.
                            m_lstCameraFocusChain.Last().SetIsCameraFocused(false);
                            m_lstCameraFocusChain.Last().SetIsOnCameraFocusPath(true);
                        }
                        // There is no duplicate check, so a view already in the chain is appended
                        // again. TryPerformUnfocusCamera tests Contains before clearing a popped
                        // view's path flag for this reason.
                        m_lstCameraFocusChain.Add(Args.FocusableView);
                        // Assigned after Add so HandleFocusedViewControlChanged computes the
                        // CanUnfocus flags from the new length. For example, going from one entry
                        // to two makes CanMultipleUnfocusCamera true.
                        FocusedViewControl = m_lstCameraFocusChain.Last().ViewControl;
                        // The view's own flags are set after FocusedViewControl has changed.
                        // Listeners of FocusedViewControlChanged therefore run before this view is
                        // marked as focused and on the path.
                        Args.FocusableView.SetIsCameraFocused(true);
                        Args.FocusableView.SetIsOnCameraFocusPath(true);
                        return;
                    }
                }
                else if ((refDispatchedEventArgs.DispatchedEvent as IFWTreeEventArgs).TreeEvent == s_refUnfocusCameraEvent)
                {
                    // An unfocus request is honoured only when the requesting view's control is
                    // the focused control and also the control of the chain's last entry. A
                    // request from a view lower in the chain, or one arriving while nothing is
                    // focused, is ignored.
                    if (FocusedViewControl != null && FocusedViewControl == (refDispatchedEventArgs.DispatchedEvent as RequestedUnfocusCameraEventArgs).FocusableView.ViewControl && FocusedViewControl == m_lstCameraFocusChain.Last().ViewControl)
                    {
                        // Even a matching request does nothing unless the chain holds at least two
                        // entries.
                        TryPerformUnfocusCamera();   
                    }
                }
            }
        }

        /// <summary>
        /// Pops the top view and refocuses the one beneath it. Example: chain [A, B, C] with C
        /// focused becomes [A, B]; C loses both flags, B becomes camera-focused, and
        /// FocusedViewControl becomes B's control. With zero or one entry nothing happens, so the
        /// bottom view can only be cleared by ResetCameraFocus.
        /// </summary>
        protected void TryPerformUnfocusCamera()
        {
            if (FocusedViewControl != null && m_lstCameraFocusChain.Count > 1) //need at least 2 in the list to be able to unfocus (like close 1 of 2 popup in a stack)
            {
                // The top entry is kept in a local before RemoveAt, so its flags can still be
                // cleared after it has left the list.
                var PreviousFocusableView = m_lstCameraFocusChain.Last();
                m_lstCameraFocusChain.RemoveAt(m_lstCameraFocusChain.Count() - 1);

                PreviousFocusableView.SetIsCameraFocused(false);
                // If the popped view also occurs earlier in the chain because it was pushed twice,
                // it stays marked as on the path; otherwise the flag is cleared.
                PreviousFocusableView.SetIsOnCameraFocusPath(m_lstCameraFocusChain.Contains(PreviousFocusableView));

                //set focused the next focus view upstair the list
                if (m_lstCameraFocusChain.Count() != 0) //should never be empty
                {
                    // The count was at least two before the pop, so one entry remains here.
                    // Assigning FocusedViewControl recomputes the flags when the control differs;
                    // for example, popping from two entries to one leaves CanUnfocusCamera true
                    // and CanMultipleUnfocusCamera false.
                    FocusedViewControl = m_lstCameraFocusChain.Last().ViewControl;
                    // Only IsCameraFocused is set on the new top view. Its on-path flag is already
                    // true, because every view is marked on the path when pushed and again when
                    // demoted by a later push.
                    m_lstCameraFocusChain.Last().SetIsCameraFocused(true);
                }
                else //should never occur
                {
                    ResetCameraFocus();
                }
            }
        }
        #endregion Methods

        #region VM Interface
        /// <summary>
        /// Each gesture method only raises GestureRequested with its fixed name: Up, Down, Left,
        /// Right, Push or Pull. Listeners tell the gestures apart by that string.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Up gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Up", Description = "Perform the Up gesture.", IsBrowsable = true)]
        public void Up()
        {
            RaiseGestureRequested("Up");
        }

        /// <summary>
        /// Down Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Down gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Down", Description = "Perform the Down gesture.", IsBrowsable = true)]
        public void Down()
        {
            RaiseGestureRequested("Down");
        }

        /// <summary>
        /// Left Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Left gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Left", Description = "Perform the Left gesture.", IsBrowsable = true)]
        public void Left()
        {
            RaiseGestureRequested("Left");
        }

        /// <summary>
        /// Right Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Right gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Right", Description = "Perform the Right gesture.", IsBrowsable = true)]
        public void Right()
        {
            RaiseGestureRequested("Right");
        }

        /// <summary>
        /// Push Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Push gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Push", Description = "Perform the Push gesture.", IsBrowsable = true)]
        public void Push()
        {
            RaiseGestureRequested("Push");
        }

        /// <summary>
        /// Pull Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Perform the Pull gesture.")]
        [IFWComposer(Category = "Gestures", DisplayedName = "Pull", Description = "Perform the Pull gesture.", IsBrowsable = true)]
        public void Pull()
        {
            RaiseGestureRequested("Pull");
        }

        /// <summary>
        /// UnfocusCamera Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Unfocus the current item.")]
        [IFWComposer(Category = "Focusing", DisplayedName = "Unfocus camera", Description = "Unfocus the current item.", IsBrowsable = true)]
        public void UnfocusCamera()
        {
            // Unlike a dispatched UnfocusCamera request, this entry point does not check which
            // view asked. It pops the top of the chain whenever the chain holds two or more
            // entries.
            TryPerformUnfocusCamera();
        }

        /// <summary>
        /// ResetFocusCamera Interface
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Unfocus the currently focused item.")]
        [IFWComposer(Category = "View", SubCategory = " ", Family = " ", DisplayedName = "Reset camera focus", Description = "Reset the current view focus.", IsBrowsable = true)]
        public void ResetCameraFocus()
        {
            // Clears both flags on every chain entry before emptying the list. FocusedViewControl
            // is then set to null, which recomputes both CanUnfocus flags to false only if a
            // control was focused; when it was already null, the flags keep their previous values.
            foreach (var FocusableView in m_lstCameraFocusChain)
            {
                FocusableView.SetIsCameraFocused(false);
                FocusableView.SetIsOnCameraFocusPath(false);
            }
            m_lstCameraFocusChain.Clear();
            FocusedViewControl = null;
            // When called from HandleRootChanged, Root already returns the new visual. It is
            // therefore the new root's View that receives FocusCamera(false), and only if that
            // view implements IIFWFocusableViewVM.
            if (Root != null && Root.View is IIFWFocusableViewVM)
            {
                (Root.View as IIFWFocusableViewVM).FocusCamera(false);
            }
        }

        /// <summary>
        /// Event raised when a gesture is requested
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> GestureRequested;

        /// <summary>
        /// Raise the gesture requestedevent
        /// </summary>
        /// <param name="strGestureName"></param>
        public void RaiseGestureRequested(string strGestureName)
        {
            // Raised synchronously on the caller's thread, with this controller as sender and the
            // gesture name as payload. Nothing happens when no listener is attached.
            if (GestureRequested != null)
            {
                GestureRequested(this, new IFWGenericEventArgs<string>(strGestureName));
            }
        }

        #endregion VM Interface

        #region Dispose
        /// <summary>
        /// Disposes of the resources held by the object before destruction.
        /// </summary>
        public override void Dispose()
        {
            // Forwards to the base class only. The focus chain, the focus flags and the Root
            // subscription are not changed here.
            base.Dispose();
        }
        #endregion Dispose
    }
}

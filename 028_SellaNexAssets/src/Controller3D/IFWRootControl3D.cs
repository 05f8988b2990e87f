/*
 * Hosts a WPF Viewport3D that renders a root view model as a 3D entity, driven by an
 * IFWRootController3D that the constructor creates and that supplies camera, light, focus and
 * gesture state through events. Assigning the controller sets the read-only Root and the
 * ViewModel, and a Root change builds the 3D entity through the view controls library. The entity
 * can only be placed once OnApplyTemplate has produced the viewport, so template setup builds it
 * again. Template setup also starts a 10 ms DispatcherTimer whose ticks animate the entity and
 * recompute the camera, either from the controller's values or from a camera tracked through
 * TrackCamera, blending linearly during a transition. Focus changes pass from the controller's
 * focused control to the focused view, which drive the interaction masks, the controls bar styling
 * and the left and right gesture buttons.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Controls.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using SellaNex.Assets.Common;
using System.Windows.Shapes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Styles.Strato.Controls;
using System;
using System.IO;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.IO;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Acts as the IIFWFocusContext3D handed to focused 3D controls, exposing itself, its viewport
    /// and its masks. It creates its own IFWRootController3D in the constructor and keeps it until
    /// Dispose. The controller, the root view and the visual view model are each reference counted:
    /// the change callbacks below call AddReference on the incoming value and RemoveReference on
    /// the outgoing one, so every assignment is balanced by a later replacement or clearing.
    /// </summary>
    public class IFWRootControl3D :
        Control,
        IIFWFocusContext3D,
        IIFWVisualControl,
        IDisposable,
        IIFWServicesClient
    {
        #region DEPENDENCY PROPERTIES
        /// <summary>
        /// Identifies the ServicesLocator dependency property.
        /// </summary>
        public static readonly DependencyProperty
            ServicesLocatorProperty = DependencyProperty.Register
                                             ("ServicesLocator",
                                              typeof(IIFWServicesLocator),
                                              typeof(IFWRootControl3D),
                                              new FrameworkPropertyMetadata(null,
                                                                            new PropertyChangedCallback(OnServicesLocatorChanged)));

        /// <summary>
        /// Gets or sets the ServicesLocator property.
        /// This dependency property indicates the services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Each static change callback in this class follows one pattern. It casts the sender,
        /// takes the old value from the event args, reads the new value back through the property,
        /// and passes both to an instance method of the same name.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            var newServicesLocator = control.ServicesLocator;
            control.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Identifies the ViewModel dependency property.
        /// </summary>
        public static readonly DependencyProperty
            ViewModelProperty = DependencyProperty.Register
                                             ("ViewModel",
                                              typeof(IFWVisualVM),
                                              typeof(IFWRootControl3D),
                                              new FrameworkPropertyMetadata(null,
                                                                            new PropertyChangedCallback(OnViewModelChanged)));

        /// <summary>
        /// Gets or sets the ViewModel property. This dependency property
        /// indicates the viewmodel being displayed by this component. This is the
        /// visual component, representing the 'Glue' between Domain component,
        /// Asset views and renderers.
        /// </summary>
        [Category("ViewModel Properties")]
        [Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel being displayed by this component. This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.")]
        public IFWVisualVM ViewModel
        {
            get { return (IFWVisualVM)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Forwards to the instance OnViewModelChanged, which flips visibility and reference counts
        /// on the outgoing and incoming view models.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldAsset = (IFWVisualVM)e.OldValue;
            var newAsset = control.ViewModel;
            control.OnViewModelChanged(oldAsset, newAsset);
        }

        /// <summary>
        /// Identifies the Controller dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ControllerPropertyKey =
                DependencyProperty.RegisterReadOnly
                                          ("Controller",
                                           typeof(IFWRootController3D),
                                           typeof(IFWRootControl3D),
                                           new FrameworkPropertyMetadata(null,
                                                                         new PropertyChangedCallback(OnControllerChanged)));

        /// <summary>
        /// Identifies the Controller dependency property.
        /// </summary>
        public static readonly DependencyProperty ControllerProperty = ControllerPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the Controller property.
        /// This dependency property indicates the Controller items provider
        /// being displayed by this view control.
        /// </summary>
        [Category("IFWAbstractViewControl Properties")]
        [Description("Gets the Controller property. This dependency property indicates the Controller items provider being displayed by this view control.")]
        public IFWRootController3D Controller
        {
            // Read-only from outside. SetController is the only writer: it is called with a new
            // controller in the constructor and with null in Dispose. Between those two calls it
            // is non-null, which several members below rely on.
            get { return (IFWRootController3D)GetValue(ControllerProperty); }
        }
        
        /// <summary>
        /// Sets the value of the read-only Controller property.
        /// </summary>
        protected void SetController(IFWRootController3D value)
        {
            // Writing through the key fires OnControllerChanged. That callback unbinds and
            // releases the previous controller, then binds the new one and copies its Root and
            // view model into this control.
            SetValue(ControllerPropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual OnControllerChanged so subclasses can extend binding to a new
        /// controller.
        /// </summary>
        private static void OnControllerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldValue = (IFWRootController3D)e.OldValue;
            var newValue = control.Controller;
            control.OnControllerChanged(oldValue, newValue);
        }

        /// <summary>
        /// Identifies the Root dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey RootPropertyKey =
                DependencyProperty.RegisterReadOnly
                                          ("Root",
                                           typeof(IFWAbstractViewVM),
                                           typeof(IFWRootControl3D),
                                           new FrameworkPropertyMetadata(null,
                                                                         new PropertyChangedCallback(OnRootChanged)));

        /// <summary>
        /// Identifies the Root dependency property.
        /// </summary>
        public static readonly DependencyProperty RootProperty = RootPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the Root property.
        /// This dependency property indicates the Root items provider
        /// being displayed by this view control.
        /// </summary>
        [Category("IFWAbstractViewControl Properties")]
        [Description("Gets the Root property. This dependency property indicates the Root items provider being displayed by this view control.")]
        public IFWAbstractViewVM Root
        {
            // Holds the controller Root's View. It is set when the controller is assigned and
            // again whenever that Root raises ViewChanged.
            get { return (IFWAbstractViewVM)GetValue(RootProperty); }
        }

        /// <summary>
        /// Sets the value of the read-only Root property.
        /// </summary>
        protected void SetRoot(IFWAbstractViewVM value)
        {
            // Writing through the key fires OnRootChanged, which disposes the old 3D entity and
            // builds a new one for the new value.
            SetValue(RootPropertyKey, value);            
        }

        private static void OnRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D) d;
            var oldValue = (IFWAbstractViewVM) e.OldValue;
            var newValue = control.Root;
            control.OnRootChanged(oldValue, newValue);
        }

        /// <summary>
        /// Identifies the FocusedControl dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusedControlProperty = DependencyProperty.Register(
        "FocusedControl", typeof(IIFWFocusableViewControl3D), typeof(IFWRootControl3D), new FrameworkPropertyMetadata(null, OnFocusedControlChanged));

        /// <summary>
        /// Gets or sets the FocusedControl property. This dependency property 
        /// indicates the control being focused.
        /// </summary>
        [Description("Gets or sets the FocusedControl property. This dependency property indicates the control being focused.")]
        [Category("IFWRootControl3D Properties")]
        public IIFWFocusableViewControl3D FocusedControl
        {
            // Normally written by UpdateFocusedControl from the controller's FocusedViewControl.
            // Assigning it starts camera focus on the new control and stops it on the old one.
            get { return (IIFWFocusableViewControl3D)GetValue(FocusedControlProperty); }
            set { SetValue(FocusedControlProperty, value); }
        }

        private static void OnFocusedControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldFocusedControl = (IIFWFocusableViewControl3D)e.OldValue;
            var newFocusedControl = control.FocusedControl;
            control.OnFocusedControlChanged(oldFocusedControl, newFocusedControl);
        }

        /// <summary>
        /// Identifies the FocusedView dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusedViewProperty = DependencyProperty.Register(
        "FocusedView", typeof(IIFWFocusableViewVM), typeof(IFWRootControl3D), new FrameworkPropertyMetadata(null, OnFocusedViewChanged));

        /// <summary>
        /// Gets or sets the FocusedView property. This dependency property 
        /// indicates the control being focused.
        /// </summary>
        [Category("IFWRootControl3D Properties")]
        [Description("Gets or sets the FocusedView property. This dependency property indicates the control being focused.")]
        public IIFWFocusableViewVM FocusedView
        {
            // Set from the focused control's FocusableViewVM and cleared when focus leaves that
            // control. Only values implementing IIFWControlsBarAssetView affect the controls bar.
            get { return (IIFWFocusableViewVM)GetValue(FocusedViewProperty); }
            set { SetValue(FocusedViewProperty, value); }
        }

        private static void OnFocusedViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldFocusedView = (IIFWFocusableViewVM)e.OldValue;
            var newFocusedView = control.FocusedView;
            control.OnFocusedViewChanged(oldFocusedView, newFocusedView);
        }

        /// <summary>
        /// Identifies the IsLowerInteractionMaskActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLowerInteractionMaskActiveProperty = DependencyProperty.Register(
        "IsLowerInteractionMaskActive", typeof(bool), typeof(IFWRootControl3D), new FrameworkPropertyMetadata(false, OnIsLowerInteractionMaskActiveChanged));

        /// <summary>
        /// Gets or sets the IsLowerInteractionMaskActive property. This dependency property 
        /// indicates that the space will handle all the touches (a transparent mask is set in 
        /// from of the scene).
        /// </summary>
        [Category("IFWRootControl3D Properties")]
        [Description("Gets or sets the IsLowerInteractionMaskActive property. This dependency property indicates that the space will handle all the touches (a transparent mask is set in from of the scene).")]
        public bool IsLowerInteractionMaskActive
        {
            // Takes effect only while a control is focused and Root's relation is
            // ChildDynamicPeerAttached or ChildDynamicPeerContained; in every other case
            // UpdateInteractionMaskVisibility ignores it.
            get { return (bool)GetValue(IsLowerInteractionMaskActiveProperty); }
            set { SetValue(IsLowerInteractionMaskActiveProperty, value); }
        }

        private static void OnIsLowerInteractionMaskActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldIsLowerInteractionMaskActive = (bool)e.OldValue;
            var newIsLowerInteractionMaskActive = control.IsLowerInteractionMaskActive;
            control.OnIsLowerInteractionMaskActiveChanged(oldIsLowerInteractionMaskActive, newIsLowerInteractionMaskActive);
        }

        /// <summary>
        /// Identifies the IsUpperInteractionMaskActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsUpperInteractionMaskActiveProperty = DependencyProperty.Register(
        "IsUpperInteractionMaskActive", typeof(bool), typeof(IFWRootControl3D), new FrameworkPropertyMetadata(false, OnIsUpperInteractionMaskActiveChanged));

        /// <summary>
        /// Gets or sets the IsUpperInteractionMaskActive property. This dependency property 
        /// indicates that the space will handle all the touches (a transparent mask is set in 
        /// from of the scene).
        /// </summary>
        [Category("IFWRootControl3D Properties")]
        [Description("Gets or sets the IsUpperInteractionMaskActive property. This dependency property indicates that the space will handle all the touches (a transparent mask is set in from of the scene).")]
        public bool IsUpperInteractionMaskActive
        {
            // Subject to the same conditions as IsLowerInteractionMaskActive, but applied to the
            // upper mask.
            get { return (bool)GetValue(IsUpperInteractionMaskActiveProperty); }
            set { SetValue(IsUpperInteractionMaskActiveProperty, value); }
        }

        private static void OnIsUpperInteractionMaskActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWRootControl3D)d;
            var oldIsUpperInteractionMaskActive = (bool)e.OldValue;
            var newIsUpperInteractionMaskActive = control.IsUpperInteractionMaskActive;
            control.OnIsUpperInteractionMaskActiveChanged(oldIsUpperInteractionMaskActive, newIsUpperInteractionMaskActive);
        }

        #endregion Dependency Properties

        #region PARTS

        /// <summary>
        /// Inspected part that represents the interaction mask set in the lower part of the scene.
        /// </summary>
        protected Rectangle m_PARTLowerInteractionMask;

        /// <summary>
        /// Inspected part that represents the interaction mask set in the upper part of the scene.
        /// </summary>
        protected Rectangle m_PARTUpperInteractionMask;

        /// <summary>
        /// Inspected part that represents the interaction mask of the container.
        /// </summary>
        protected Rectangle m_PARTContainerInteractionMask;

        /// <summary>
        /// Inspected part that represents the IFWControlsBar.
        /// </summary>
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        /// <summary>
        /// Inspected part that represents the IFWControlsBar - left button.
        /// </summary>
        protected IFWImageButton m_refPARTLeftBtn;

        /// <summary>
        /// Inspected part that represents the IFWControlsBar - right button.
        /// </summary>
        protected IFWImageButton m_refPARTRightBtn;

        /// <summary>
        /// Built by PrepareViewport when the template is applied and null before that, so every
        /// user checks it for null. CleanUpViewport empties its members but leaves the description
        /// object itself in this field.
        /// </summary>
        protected ViewportDescription m_refViewport;

        #endregion PARTS

        #region Properties

        /// <summary>
        /// <see cref="IIFWFocusContext3D"/>
        /// </summary>
        public IFWSpace3DInteractionModes InteractionMode
        {
            get
            {
                // Reads straight through Controller, so it is only valid between construction and
                // Dispose, while a controller is assigned.
                return Controller.InteractionMode;
            }
        }

        /// <summary>
        /// <see cref="IIFWFocusContext3D"/>
        /// </summary>
        public FrameworkElement Host2D
        {
            // The control is its own 2D host, so focused 3D controls position overlays relative to
            // this element.
            get { return this; }            
        }

        /// <summary>
        /// <see cref="IIFWFocusContext3D"/>
        /// </summary>
        public FrameworkElement LowerInteractionMask
        {
            get
            {
                // Returns the template part, which is null until OnApplyTemplate runs or when the
                // template defines no such rectangle.
                return m_PARTLowerInteractionMask;
            }
        }

        /// <summary>
        /// <see cref="IIFWFocusContext3D"/>
        /// </summary>
        public FrameworkElement UpperInteractionMask
        {
            get
            {
                return m_PARTUpperInteractionMask;
            }
        }

        /// <summary>
        /// <see cref="IIFWFocusContext3D"/>
        /// </summary>
        public Viewport3D Viewport3D
        {
            get
            {
                // Dereferences m_refViewport without a check, so it must not be read before the
                // template has been applied. After CleanUpViewport it returns null.
                return m_refViewport.Viewport;
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Root 3D entity displayed in the viewport.
        /// </summary>
        protected IFWControl3D m_refRootEntity;

        /// <summary>
        /// Camera currently tracked.
        /// </summary>
        protected Camera3D m_refTargetCamera;

        /// <summary>
        /// Field that saves the last tick time serving as the dissolution animation reference.
        /// </summary>
        protected DateTime m_timLastTickTime = DateTime.Now;

        /// <summary>
        /// Field that controls the timing of the animated camera transition.
        /// </summary>
        protected DispatcherTimer m_timAnimationUpdate;

        /// <summary>
        /// Indicates if an animated camera transition is currently being performed.
        /// </summary>
        protected bool m_bIsAnimationRunning;

        /// <summary>
        /// Used to accumulate time on camera smoothening.
        /// </summary>
        protected double m_dAnimationCurrentTime;

        /// <summary>
        /// Camera position recorded on the last update that ran without a transition; a transition
        /// blends from here toward the current target.
        /// </summary>
        protected Point3D m_refLastReachedCameraPosition = new Point3D();

        /// <summary>
        /// Look vector recorded together with the position above, used as the start of a blended
        /// transition.
        /// </summary>
        protected Vector3D m_refLastReachedCameraLookVector = new Vector3D();

        /// <summary>
        /// Up vector recorded together with the position above, used as the start of a blended
        /// transition.
        /// </summary>
        protected Vector3D m_refLastReachedCameraUpVector = new Vector3D();

        /// <summary>
        /// Transition length in milliseconds. ConfigureCameraAnimation overwrites it, and
        /// TrackCamera passes 500.
        /// </summary>
        protected double m_dAnimationCurrentDuration = 500;

        /// <summary>
        /// Saves the last time of the camera update
        /// </summary>
        private DateTime m_refLastCameraUpdateTime = DateTime.Now;

        #endregion Private Application Fields

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refVisual"></param>
        public IFWRootControl3D(IIFWServicesLocator refServicesLocator, IFWVisualVM refVisual)
        {
            // Save the services locator
            ServicesLocator = refServicesLocator;

            // Controller instanciation
            var refController = new IFWRootController3D(ServicesLocator, refVisual);
            // Runs OnControllerChanged synchronously, which binds events and sets Root and
            // ViewModel. Template parts do not exist yet, so the UpdateRootEntity triggered here
            // finds no viewport and does nothing. The entity is created later from
            // GetTemplateParts.
            SetController(refController);
        }

     
        /// <summary>
        /// Timer tick handler. It measures wall-clock time since the previous tick, lets the root
        /// entity advance its own animation by that span, then recomputes the camera. With a 10 ms
        /// interval at DataBind priority the measured span is usually 10 ms or more, so Animate
        /// receives the real elapsed time rather than the nominal interval.
        /// </summary>
        protected void OnAnimationUpdateTick(object sender, EventArgs e)
        {
            var timTickTime = DateTime.Now;
            var refTimeSpan = timTickTime - m_timLastTickTime;
            m_timLastTickTime = timTickTime;

            // The entity is null before the template is applied and after a root switch to null,
            // so the animation step is skipped in those cases.
            if (m_refRootEntity != null)
            {
                m_refRootEntity.Animate(timTickTime, refTimeSpan);
            }

            // UpdateCameraProperties keeps its own last-update clock, because controller events
            // also call it between ticks.
            UpdateCameraProperties();
        }


        #region HANDLERS

        /// <summary>
        /// Invoked on Root view changed.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">event args</param>
        protected void OnControllerRootViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            // The controller's Root swapped its view, so the rendered entity is rebuilt through
            // OnRootChanged.
            SetRoot(args.NewValue);
        }

        /// <summary>
        /// Invoked on Controller focused view control changed.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">event args</param>
        protected void OnControllerFocusedViewControlChanged(object sender, IFWPropertyChangedEventArgs<IIFWFocusableViewControl3D> args)
        {
            // Re-reads the focused control from the controller instead of using args, so the value
            // always matches the controller.
            UpdateFocusedControl();
        }

        /// <summary>
        /// Showing or hiding controls only changes the bar's visibility, which also depends on
        /// focus, root relation and gestures, so the full check is rerun.
        /// </summary>
        protected virtual void OnFocusableViewShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateNavigationBarVisibility();
        }

        /// <summary>
        /// This handler and the four after it push a single changed style value from the focused
        /// view straight to the controls bar.
        /// </summary>
        private void OnFocusableViewControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        private void OnFocusableViewControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        private void OnFocusableViewControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        private void OnFocusableViewControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        private void OnFocusableViewControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Invoked on FocusedControl supported gestures changed.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">event args</param>
        protected void OnFocusedControlSupportedGesturesChanged(object sender, IFWPropertyChangedEventArgs<Dictionary<string, bool>> args)
        {
            // Both depend on the gesture dictionary: the bar collapses when it is empty, and each
            // button follows its own key.
            UpdateNavigationBarVisibility();
            UpdateGestureControllers();
        }

        /// <summary>
        /// Invoked when a viewport camera property changes.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">event args</param>
        protected void OnCollectionViewCameraPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // All seven camera events share this handler. The changed value is ignored and the
            // full camera pose is rebuilt from the controller.
            UpdateCameraProperties();
        }

        /// <summary>
        /// Relays a controller-requested gesture name to the focused control. When no control has
        /// focus the request is dropped.
        /// </summary>
        public void OnCollectionViewGestureRequested(object sender, IFWGenericEventArgs<string> e)
        {
            if (FocusedControl != null)
            {
                FocusedControl.RaiseGestureEvent(e.Param);
            }
        }

        /// <summary>
        /// All three ambient color events lead to one recompute of the whole light color.
        /// </summary>
        protected void OnCollectionViewAmbientLightPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateAmbiantLightProperties();
        }

        /// <summary>
        /// All three directional color events lead to one recompute of the whole light color.
        /// </summary>
        protected void OnCollectionViewDirectionalLightPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateDirectionalLightProperties();
        }

        protected void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
        }

        /// <summary>
        /// The outgoing view model is hidden and detached before its reference is released. The
        /// incoming one is referenced before it is attached and shown. Setting ViewModel to null,
        /// as Dispose and OnControllerChanged do, therefore releases exactly the reference taken
        /// when it was assigned.
        /// </summary>
        protected virtual void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.IsVisible = false;
                oldViewModel.VisualControl = null;

                oldViewModel.RemoveReference();
            }

            if (newViewModel != null)
            {
                newViewModel.AddReference();

                newViewModel.VisualControl = this;
                newViewModel.IsVisible = true;
            }
        }

        /// <summary>
        /// Order matters in both directions. For the old controller, Root and ViewModel are cleared
        /// first so their own callbacks dispose the entity and release their references; then its
        /// events are detached and the reference dropped. For the new controller, the reference and
        /// event bindings come first, and the initial update inside BindToControllerEvents sets
        /// FocusedControl before Root and ViewModel are copied.
        /// </summary>
        protected virtual void OnControllerChanged(IFWRootController3D refOldValue, IFWRootController3D refNewValue)
        {
            if (refOldValue != null)
            {
                // Remove controller's item
                SetRoot(null);
                // Fires OnViewModelChanged, which hides the old visual view model and releases its
                // reference.
                ViewModel = null;

                // Unbind from old controller events
                UnbindFromControllerEvents(refOldValue);

                // Remove reference
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Add reference
                refNewValue.AddReference();

                // Bind to new controller events
                BindToControllerEvents(refNewValue);

                // Set controller's item
                SetRoot(refNewValue.Root.View);
                // The controller's Root serves both as the visual view model here and, through its
                // View, as the Root property set just above.
                ViewModel = refNewValue.Root;
            }
        }

        /// <summary>
        /// On the old root the entity is disposed and removed from the viewport before the field is
        /// cleared and the reference released. On the new root, UpdateRootEntity builds the entity
        /// only when the viewport already exists; otherwise GetTemplateParts builds it later.
        /// </summary>
        protected virtual void OnRootChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clean up old root
                CleanUpRootEntity();

                // Unlink from old root's events
                (refOldValue as IFWAbstractContainableViewVM).ContainerContentRelationChanged -= OnRootContainerContentRelationChanged;
                // Detached so snapshot requests from a replaced root no longer reach this control.
                refOldValue.SnapshotRequested -= OnRootSnapshotRequested;

                // Remove entity reference
                m_refRootEntity = null;

                // Remove reference
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Add reference
                refNewValue.AddReference();
                
                // Link to new root's events
                (refNewValue as IFWAbstractContainableViewVM).ContainerContentRelationChanged += OnRootContainerContentRelationChanged;
                refNewValue.SnapshotRequested += OnRootSnapshotRequested;

                // Initialize new root
                UpdateRootEntity();
            }

            // Both visibilities depend on Root's ContainerContentRelation, so they are refreshed
            // after any root switch, including a switch to null.
            UpdateInteractionMaskVisibility();
            UpdateNavigationBarVisibility();
        }

        /// <summary>
        /// A change in how the root relates to its container can switch between container mode and
        /// child-peer mode, which changes the masks and the bar.
        /// </summary>
        protected void OnRootContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateInteractionMaskVisibility();
            UpdateNavigationBarVisibility();
        }

        /// <summary>
        /// The root view model asks for a snapshot; TakeSnapshot does nothing unless the control is
        /// loaded and visible.
        /// </summary>
        protected void OnRootSnapshotRequested(object sender, EventArgs e)
        {
            TakeSnapshot();
        }

        /// <summary>
        /// On losing focus, gesture events are detached, the tracked camera is dropped and
        /// FocusedView is cleared, which also unhooks controls bar events, before the old control
        /// is told to stop camera focus. The new control receives this object as its focus context
        /// before its FocusableViewVM becomes FocusedView. Masks, bar and buttons are then
        /// refreshed for the new state, including no focus at all.
        /// </summary>
        protected virtual void OnFocusedControlChanged(IIFWFocusableViewControl3D oldFocusedControl, IIFWFocusableViewControl3D newFocusedControl)
        {
            if (oldFocusedControl != null)
            {
                // Unlink from old focused control's events
                oldFocusedControl.SupportedGesturesChanged -= OnFocusedControlSupportedGesturesChanged;

                // Without a target camera, UpdateCameraProperties falls back to the controller's
                // camera center and rotations.
                m_refTargetCamera = null;
                FocusedView = null;
                oldFocusedControl.StopCameraFocus();
                                
            }

            if (newFocusedControl != null)
            {
                newFocusedControl.StartCameraFocus(this);

                // Link to new focused control's events
                newFocusedControl.SupportedGesturesChanged += OnFocusedControlSupportedGesturesChanged;
                FocusedView = newFocusedControl.FocusableViewVM;
            }


            // Mask visibility requires a focused control, and the bar and buttons read its gesture
            // dictionary, so all three are refreshed.
            UpdateInteractionMaskVisibility();
            UpdateNavigationBarVisibility();
            UpdateGestureControllers();
        }

        /// <summary>
        /// Only focused views implementing IIFWControlsBarAssetView are wired. For any other view,
        /// the controls bar keeps its last styling and its visibility is settled by the
        /// focused-control change that set this property.
        /// </summary>
        protected virtual void OnFocusedViewChanged(IIFWFocusableViewVM oldFocusedView, IIFWFocusableViewVM newFocusedView)
        {
            if (oldFocusedView != null && oldFocusedView is IIFWControlsBarAssetView)
            {
                (oldFocusedView as IIFWControlsBarAssetView).ShowControlsChanged -= OnFocusableViewShowControlsChanged;
                (oldFocusedView as IIFWControlsBarAssetView).ControlsFillColorChanged -= OnFocusableViewControlsFillColorChanged;
                (oldFocusedView as IIFWControlsBarAssetView).ControlsOutlineColorChanged -= OnFocusableViewControlsOutlineColorChanged;
                (oldFocusedView as IIFWControlsBarAssetView).ControlsRadiusChanged -= OnFocusableViewControlsRadiusChanged;
                (oldFocusedView as IIFWControlsBarAssetView).ControlsFlatChanged -= OnFocusableViewControlsFlatChanged;
                (oldFocusedView as IIFWControlsBarAssetView).ControlsShadowChanged -= OnFocusableViewControlsShadowChanged;
            }

            if (newFocusedView != null && newFocusedView is IIFWControlsBarAssetView)
            {
                (newFocusedView as IIFWControlsBarAssetView).ShowControlsChanged += OnFocusableViewShowControlsChanged;            
                (newFocusedView as IIFWControlsBarAssetView).ControlsFillColorChanged += OnFocusableViewControlsFillColorChanged;
                (newFocusedView as IIFWControlsBarAssetView).ControlsOutlineColorChanged += OnFocusableViewControlsOutlineColorChanged;
                (newFocusedView as IIFWControlsBarAssetView).ControlsRadiusChanged += OnFocusableViewControlsRadiusChanged;
                (newFocusedView as IIFWControlsBarAssetView).ControlsFlatChanged += OnFocusableViewControlsFlatChanged;
                (newFocusedView as IIFWControlsBarAssetView).ControlsShadowChanged += OnFocusableViewControlsShadowChanged;

                // After subscribing, the view's current settings are applied once so the bar
                // matches immediately instead of waiting for the next change event.
                UpdateNavigationBarVisibility();

                UpdateControlsFillColor((newFocusedView as IIFWControlsBarAssetView).ControlsFillColor);
                UpdateControlsOutlineColor((newFocusedView as IIFWControlsBarAssetView).ControlsOutlineColor);
                UpdateControlsRadius((newFocusedView as IIFWControlsBarAssetView).ControlsRadius);
                UpdateControlsFlat((newFocusedView as IIFWControlsBarAssetView).ControlsFlat);
                UpdateControlsShadow((newFocusedView as IIFWControlsBarAssetView).ControlsShadow);
            }
        }

        /// <summary>
        /// Either mask flag rerenders both masks, since one method computes all three together.
        /// </summary>
        protected virtual void OnIsLowerInteractionMaskActiveChanged(bool oldIsUpperInteractionMaskActive, bool newIsUpperInteractionMaskActive)
        {
            UpdateInteractionMaskVisibility();
        }

        protected virtual void OnIsUpperInteractionMaskActiveChanged(bool oldIsUpperInteractionMaskActive, bool newIsUpperInteractionMaskActive)
        {
            UpdateInteractionMaskVisibility();
        }


        #endregion HANDLERS

        #region TEMPLATE_PARTS_INITIALIZATION

        /// <summary>
        /// Any previous template's button handlers, timer and viewport content are removed before
        /// the new parts are fetched. Reapplying a template therefore leaves no handlers on old
        /// buttons and no second timer running. In the designer nothing is prepared, so no timer or
        /// entity is created there.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            //// Clean up template parts
            UnbindFromTemplateParts();
            // Stops the animation timer and clears the viewport, which disposes the current root
            // entity.
            ClearTemplateParts();

            //// Prepare template parts
            GetTemplateParts();
            // Subscriptions come before initialization, so any button events raised during setup
            // are already handled.
            BindToTemplateParts();
            InitializeTemplateParts();
        }

        /// <summary>
        /// Get all the elements from the Template that has been
        /// configured in XAML for this asset
        /// </summary>
        protected void GetTemplateParts()
        {
            // Get interaction mask parts
            m_PARTLowerInteractionMask = (Rectangle)GetTemplateChild("PART_LowerInteractionMask");
            // GetTemplateChild returns null for a missing name, and a null cast succeeds, so
            // missing parts leave the fields null. A part of the wrong type throws
            // InvalidCastException here.
            m_PARTUpperInteractionMask = (Rectangle)GetTemplateChild("PART_UpperInteractionMask");
            m_PARTContainerInteractionMask = (Rectangle)GetTemplateChild("PART_ContainerInteractionMask");

            // Get 3D viewport template child
            m_refViewport = PrepareViewport("PART_Viewport");

            // Get left and right command buttons from VM
            m_refPARTLeftBtn = (IFWImageButton)GetTemplateChild("PART_LeftBtn");
            m_refPARTRightBtn = (IFWImageButton)GetTemplateChild("PART_RightBtn");

            // A missing controls bar is tolerated; each bar update checks for null.
            m_refPARTControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_ControlsBar");

            // The viewport now exists, so the entity for the current Root can be created; the
            // earlier attempt from the constructor found no viewport.
            UpdateRootEntity();
            UpdateInteractionMaskVisibility();

            // Animation update startup

            m_timAnimationUpdate = new DispatcherTimer(DispatcherPriority.DataBind);
            m_timAnimationUpdate.Interval = TimeSpan.FromMilliseconds(10);
            m_timAnimationUpdate.Tick += new EventHandler(OnAnimationUpdateTick);
            m_timAnimationUpdate.Start();
        }

        /// <summary>
        /// Creates a new description for the named Viewport3D. It installs a fresh
        /// PerspectiveCamera and wraps a white AmbientLight and a white DirectionalLight in their
        /// own ModelVisual3D, added as the viewport's first two children. Controller colors and
        /// camera values are applied afterwards by InitializeTemplateParts.
        /// </summary>
        protected ViewportDescription PrepareViewport(string strViewportPartName)
        {
            ViewportDescription refReturnValue = new ViewportDescription ();

            // A missing part gives null here and makes the camera assignment two lines below throw
            // NullReferenceException.
            refReturnValue.Viewport = (Viewport3D)GetTemplateChild(strViewportPartName);

            refReturnValue.MainCamera = new PerspectiveCamera();

            refReturnValue.Viewport.Camera = refReturnValue.MainCamera;

            refReturnValue.AmbiantLightVisual3D = new ModelVisual3D();
            refReturnValue.MainAmbiantLight = new AmbientLight();
            refReturnValue.MainAmbiantLight.Color = Colors.White;
            refReturnValue.AmbiantLightVisual3D.Content = refReturnValue.MainAmbiantLight;

            refReturnValue.DirectionalLightVisual3D = new ModelVisual3D();
            refReturnValue.MainDirectionalLight = new DirectionalLight();
            refReturnValue.MainDirectionalLight.Color = Colors.White;
            refReturnValue.DirectionalLightVisual3D.Content = refReturnValue.MainDirectionalLight;

            refReturnValue.Viewport.Children.Add(refReturnValue.AmbiantLightVisual3D);
            refReturnValue.Viewport.Children.Add(refReturnValue.DirectionalLightVisual3D);

            return refReturnValue;
        }

        /// <summary>
        /// Disposes the root entity, then detaches the camera, removes every viewport child, which
        /// includes the light visuals and the entity, and unhooks both lights from their visuals.
        /// Every step checks for null, so calling it twice or before any template is harmless for
        /// the viewport members.
        /// </summary>
        public void CleanUpViewport()
        {
            CleanUpRootEntity();

            if (m_refViewport != null)
            {
                if (m_refViewport.Viewport != null)
                {
                    m_refViewport.Viewport.Camera = null;
                    if (m_refViewport.Viewport.Children != null)
                    {
                        // Removes the light visuals and the root entity together; PrepareViewport
                        // adds fresh lights when a template is applied again.
                        m_refViewport.Viewport.Children.Clear();
                    }
                    m_refViewport.AmbiantLightVisual3D.Content = null;
                    m_refViewport.DirectionalLightVisual3D.Content = null;
                }

                // Clearing these members makes Viewport3D return null and stops
                // UpdateCameraProperties from writing to a detached camera.
                m_refViewport.Viewport = null;
                m_refViewport.MainCamera = null;
                m_refViewport.AmbiantLightVisual3D = null;
            }
        }

        /// <summary>
        /// Clear references to template parts
        /// </summary>
        protected void ClearTemplateParts()
        {
            // Remove animation update
            if (m_timAnimationUpdate != null)
            {
                // Stopping ends the ticks. The reference is dropped so a later template creates a
                // new timer instead of restarting this one.
                m_timAnimationUpdate.Stop();
                m_timAnimationUpdate = null;
            }

            CleanUpViewport();
        }

        /// <summary>
        /// Bind to template parts events
        /// </summary>
        protected void BindToTemplateParts()
        {
            // The buttons are optional in the template, hence the checks. UnbindFromTemplateParts
            // removes exactly these handlers.
            if (m_refPARTLeftBtn != null)
                m_refPARTLeftBtn.Click += OnPartLeftButtonClick;
            if (m_refPARTRightBtn != null)
                m_refPARTRightBtn.Click += OnPartRightButtonClick;
        }

        /// <summary>
        /// The button sends the same "Left" name that UpdateGestureControllers looks up to show or
        /// enable it.
        /// </summary>
        protected void OnPartLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if (FocusedControl != null)
            {
                FocusedControl.RaiseGestureEvent("Left");
            }
        }

        /// <summary>
        /// The button sends the same "Right" name that UpdateGestureControllers looks up to show or
        /// enable it.
        /// </summary>
        protected void OnPartRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (FocusedControl != null)
            {
                FocusedControl.RaiseGestureEvent("Right");
            }
        }

        /// <summary>
        /// Unbind to template parts events
        /// </summary>
        protected void UnbindFromTemplateParts()
        {
            // Runs before ClearTemplateParts in both OnApplyTemplate and Dispose, while the fields
            // still point at the old buttons.
            if (m_refPARTLeftBtn != null)
                m_refPARTLeftBtn.Click -= OnPartLeftButtonClick;
            if (m_refPARTRightBtn != null)
                m_refPARTRightBtn.Click -= OnPartRightButtonClick;
        }

        /// <summary>
        /// Copies the controller's camera and light values into the newly created viewport objects
        /// and asks the controller to reset camera focus. ConfigureCameraAnimation(0) then stops
        /// any transition, so the first frame jumps straight to the target pose instead of blending
        /// from a pose recorded before the template existed.
        /// </summary>
        protected void InitializeTemplateParts()
        {
            UpdateCameraProperties();
            UpdateAmbiantLightProperties();
            UpdateDirectionalLightProperties();
            Controller.ResetCameraFocus();
            ConfigureCameraAnimation(0);
        }

        #endregion TEMPLATE_PARTS_INITIALIZATION

        #region VIEW VM BINDING

        /// <summary>
        /// Links to events of the ViewModel.
        /// </summary>
        /// <param name="refRootController3D">the new VM</param>
        protected virtual void BindToControllerEvents(IFWRootController3D refRootController3D)
        {
            // The controller's Root must be non-null, because its ViewChanged event is subscribed
            // first. The closing update pulls the current camera, light and focus values so the
            // control reflects the controller without waiting for a change event.
            if (refRootController3D != null)
            {
                // Root view
                refRootController3D.Root.ViewChanged += OnControllerRootViewChanged;

                // Camera
                refRootController3D.CameraCenterXChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraCenterYChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraCenterZChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationXChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationYChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationZChanged += OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraHorizontalFieldOfViewChanged += OnCollectionViewCameraPropertyChanged;

                // Ambient light
                refRootController3D.AmbiantLightColorRedChanged += OnCollectionViewAmbientLightPropertyChanged;
                refRootController3D.AmbiantLightColorGreenChanged += OnCollectionViewAmbientLightPropertyChanged;
                refRootController3D.AmbiantLightColorBlueChanged += OnCollectionViewAmbientLightPropertyChanged;

                // Directional light
                refRootController3D.DirectionalLightColorRedChanged += OnCollectionViewDirectionalLightPropertyChanged;
                refRootController3D.DirectionalLightColorGreenChanged += OnCollectionViewDirectionalLightPropertyChanged;
                refRootController3D.DirectionalLightColorBlueChanged += OnCollectionViewDirectionalLightPropertyChanged;

                // Focused view control
                refRootController3D.FocusedViewControlChanged += OnControllerFocusedViewControlChanged;

                // Gesture requested
                refRootController3D.GestureRequested += OnCollectionViewGestureRequested;

                // Initial update
                UpdateCameraProperties();
                UpdateAmbiantLightProperties();
                UpdateDirectionalLightProperties();
                // Assigning FocusedControl here runs the full focus cascade: camera focus,
                // FocusedView, masks, bar and buttons.
                UpdateFocusedControl();
            }
        }

        /// <summary>
        /// Unlinks to events of the ViewModel.
        /// </summary>
        /// <param name="refRootController3D">the new VM</param>
        protected virtual void UnbindFromControllerEvents(IFWRootController3D refRootController3D)
        {
            // Mirrors BindToControllerEvents one for one. A handler left attached would let the
            // old controller keep calling into this control and keep it reachable.
            if (refRootController3D != null)
            {
                // Root view
                refRootController3D.Root.ViewChanged -= OnControllerRootViewChanged;

                // Camera
                refRootController3D.CameraCenterXChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraCenterYChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraCenterZChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationXChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationYChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraRotationZChanged -= OnCollectionViewCameraPropertyChanged;
                refRootController3D.CameraHorizontalFieldOfViewChanged -= OnCollectionViewCameraPropertyChanged;

                // Ambient light
                refRootController3D.AmbiantLightColorRedChanged -= OnCollectionViewAmbientLightPropertyChanged;
                refRootController3D.AmbiantLightColorGreenChanged -= OnCollectionViewAmbientLightPropertyChanged;
                refRootController3D.AmbiantLightColorBlueChanged -= OnCollectionViewAmbientLightPropertyChanged;

                // Directional light
                refRootController3D.DirectionalLightColorRedChanged -= OnCollectionViewDirectionalLightPropertyChanged;
                refRootController3D.DirectionalLightColorGreenChanged -= OnCollectionViewDirectionalLightPropertyChanged;
                refRootController3D.DirectionalLightColorBlueChanged -= OnCollectionViewDirectionalLightPropertyChanged;

                // Focused view control
                refRootController3D.FocusedViewControlChanged -= OnControllerFocusedViewControlChanged;

                // Gesture requested
                refRootController3D.GestureRequested -= OnCollectionViewGestureRequested;
            }
        }

        #endregion VIEW VM BINDING

        /// <summary>
        /// Update the space with the ViewModel
        /// </summary>
        protected void UpdateRootEntity()
        {
            // Needs both a viewport and a Root. The entity comes from the IIFWViewControlsLibrary
            // using the key "WPF 3D" and is kept only if it is an IFWControl3D. Callers dispose
            // any previous entity first: OnRootChanged through CleanUpRootEntity and
            // OnApplyTemplate through ClearTemplateParts.
            if (m_refViewport != null && Root != null)
            {
                m_refRootEntity = ServicesLocator.Resolve<IIFWViewControlsLibrary>().CreateViewControl(Root, "WPF 3D") as IFWControl3D;
                if (m_refRootEntity != null)
                {
                    if (m_refViewport.Viewport != null)
                    {
                        // Adding the entity to the viewport is deferred at Background priority.
                        // The lambda reads both fields again when it runs, so a template cleared
                        // or an entity replaced in the meantime is respected.
                        this.Dispatcher.BeginInvoke(new Action(
                            () =>
                            {
                                if (m_refViewport != null && m_refRootEntity != null)
                                {
                                    m_refViewport.Viewport.Children.Add(m_refRootEntity);
                                }
                            }), DispatcherPriority.Background, null);
                    }

                    // The entity gets the description holding the camera and lights before it is
                    // sized and focus is re-read.
                    m_refRootEntity.ViewportDescription = m_refViewport;

                    UpdateRootDimensions();

                    // The controller's focused control may differ once an entity exists, so focus
                    // is re-read.
                    UpdateFocusedControl();
                }
            }
        }

        /// <summary>
        /// Clean up the root entity
        /// </summary>
        protected void CleanUpRootEntity()
        {
            // Disposes the entity and removes it from the viewport children but leaves the field
            // set. OnRootChanged clears the field right after calling this.
            if (m_refRootEntity != null)
            {
                m_refRootEntity.Dispose();

                if (m_refViewport != null && m_refViewport.Viewport != null)
                {
                    m_refViewport.Viewport.Children.Remove(m_refRootEntity);

                }
            }            
        }

        /// <summary>
        /// Update 3D camera
        /// </summary>
        protected void UpdateCameraProperties()
        {
            // Rebuilds the camera pose. The base pose comes from the tracked target camera if
            // there is one, otherwise from the controller. The look and up vectors come from the
            // pose's roll, pitch and yaw, and everything is mapped into the root entity's space
            // when the target camera has a host. The result is blended during a transition and
            // written to the viewport camera and the directional light. Elapsed time is measured
            // per call, since the timer and controller events both land here.
            var timNow = DateTime.Now;

            // Set last update time
            var refTimeSpan = timNow - m_refLastCameraUpdateTime;
            var dMilliseconds = refTimeSpan.TotalMilliseconds;
            m_refLastCameraUpdateTime = timNow;

            if (Controller != null)
            {
                // The default pose built from the controller values, with no host; it is replaced
                // entirely when a target camera is tracked.
                var refCamera = new Camera3D
                    (
                        null,
                        Controller.CameraCenterX,
                        Controller.CameraCenterY,
                        Controller.CameraCenterZ,
                        Controller.CameraRotationZ,
                        Controller.CameraRotationX,
                        Controller.CameraRotationY
                    );

                GeneralTransform3D transMatrix = null;

                if (m_refTargetCamera != null)
                {
                    if (m_refTargetCamera.CameraHost != null)
                    {
                        var refCameraHost = m_refTargetCamera.CameraHost as IFWControl3D;
                        var refRootVisual = m_refRootEntity as Visual3D;

                        if (refCameraHost != null && refRootVisual != null) {
                            try
                            {
                                // TransformToAncestor throws when the host is not under the root
                                // entity in the visual tree. The exception is swallowed, so
                                // transMatrix stays null and the target's local coordinates are
                                // used unchanged.
                                transMatrix = refCameraHost.TransformToAncestor(refRootVisual);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    refCamera = m_refTargetCamera;
                }

                // All three local offsets are zero, so the rotation uses only the camera's own
                // angles.
                double dLocalYaw = 0;
                double dLocalPitch = 0;
                double dLocalRoll = 0;

                var refLookVector = new Vector3D(0, 0, 1);
                var refUpVector = new Vector3D(0, 1, 0);

                // Matrix3D.Rotate appends, so roll about Z applies first, then pitch about X, then
                // yaw about Y, with angles in degrees as the WPF Quaternion constructor takes
                // them. Example: yaw 90 with pitch and roll 0 turns the look vector (0,0,1) into
                // (1,0,0) and leaves up at (0,1,0).
                var refMatrix = new Matrix3D();
                refMatrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), refCamera.Roll + dLocalRoll));
                refMatrix.Rotate(new Quaternion(new Vector3D(1, 0, 0), refCamera.Pitch + dLocalPitch));
                refMatrix.Rotate(new Quaternion(new Vector3D(0, 1, 0), refCamera.Yaw + dLocalYaw));

                refLookVector = refMatrix.Transform(refLookVector);
                refUpVector = refMatrix.Transform(refUpVector);

                var refPosition = new Point3D(refCamera.PositionX, refCamera.PositionY, refCamera.PositionZ);

                if (transMatrix != null)
                {
                    try
                    {
                        // Direction vectors are transformed as differences of transformed points,
                        // so any translation in the transform cancels. Example: a pure shift by
                        // (5,0,0) maps origin to (5,0,0) and look tip to (5,0,1), leaving look
                        // (0,0,1) while the position moves by 5.
                        var p1 = transMatrix.Transform(new Point3D(0, 0, 0));
                        var p2 = transMatrix.Transform(new Point3D(refLookVector.X, refLookVector.Y, refLookVector.Z));
                        var p3 = transMatrix.Transform(new Point3D(refUpVector.X, refUpVector.Y, refUpVector.Z));

                        refLookVector = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
                        refUpVector = new Vector3D(p3.X - p1.X, p3.Y - p1.Y, p3.Z - p1.Z);
                        refPosition = transMatrix.Transform(refPosition);
                    }
                    catch (Exception)
                    {
                        // If a transform step throws, the position falls back to the origin.
                        refPosition = new Point3D();
                    }
                }

                // Perform animated camera transition calculation
                if (m_bIsAnimationRunning)
                {
                    // The coefficient is elapsed transition time over duration, forced to 1 once
                    // the time passes the duration. Example: duration 500, accumulated 250 gives
                    // 0.5, so a move from (0,0,0) to (10,0,0) shows (5,0,0). A later update past
                    // 500 gives 1, clears the running flag, and the next call records the target
                    // as the new reached pose. A negative duration also ends on the first update.
                    double dCurrentAnimationCoef = 0;
                    m_dAnimationCurrentTime += dMilliseconds;

                    if (m_dAnimationCurrentTime > m_dAnimationCurrentDuration)
                    {
                        m_bIsAnimationRunning = false;
                        dCurrentAnimationCoef = 1;
                    }
                    else
                    {
                        dCurrentAnimationCoef = m_dAnimationCurrentTime / m_dAnimationCurrentDuration;
                    }
                    
                    refPosition.X = m_refLastReachedCameraPosition.X + (refPosition.X - m_refLastReachedCameraPosition.X) * dCurrentAnimationCoef;
                    refPosition.Y = m_refLastReachedCameraPosition.Y + (refPosition.Y - m_refLastReachedCameraPosition.Y) * dCurrentAnimationCoef;
                    refPosition.Z = m_refLastReachedCameraPosition.Z + (refPosition.Z - m_refLastReachedCameraPosition.Z) * dCurrentAnimationCoef;

                    // Vectors are interpolated linearly and not renormalized. WPF only uses the
                    // direction of LookDirection and UpDirection, so intermediate lengths below
                    // one do not matter.
                    refLookVector = m_refLastReachedCameraLookVector + ((refLookVector - m_refLastReachedCameraLookVector) * dCurrentAnimationCoef);
                    refUpVector = m_refLastReachedCameraUpVector + ((refUpVector - m_refLastReachedCameraUpVector) * dCurrentAnimationCoef);
                }
                else
                {
                    // The reached pose is recorded only outside a transition, so during one the
                    // blend start stays fixed and the target may keep moving.
                    m_refLastReachedCameraPosition = refPosition;
                    m_refLastReachedCameraLookVector = refLookVector;
                    m_refLastReachedCameraUpVector = refUpVector;
                }

                // Update graphical view renderer
                if (m_refViewport != null && m_refViewport.MainCamera != null)
                {
                    var refOffset = new Point3D();

                    m_refViewport.MainCamera.LookDirection = refLookVector;
                    m_refViewport.MainCamera.UpDirection = refUpVector;

                    if (refOffset.X != 0)
                    {
                        var refCamRight = Vector3D.CrossProduct(refLookVector, refUpVector);

                        refCamRight.Normalize();

                        refPosition.X += refCamRight.X * refOffset.X;
                        refPosition.Y += refCamRight.Y * refOffset.Y;
                        refPosition.Z += refCamRight.Z * refOffset.Z;
                    }

                    m_refViewport.MainCamera.Position = refPosition;
                    //// Set light direction
                    m_refViewport.MainDirectionalLight.Direction = refLookVector;

                    // Update FOV
                    m_refViewport.MainCamera.FieldOfView = Controller.CameraHorizontalFieldOfView;
                }
            }
        }

        /// <summary>
        /// Components are fractions scaled by 255 and truncated, so 0.5 gives 127 and 1 gives 255.
        /// Values are expected between 0 and 1. Black turns the light off by detaching it from its
        /// visual rather than coloring it black, and any non-black value attaches it again.
        /// </summary>
        protected void UpdateAmbiantLightProperties()
        {
            if (Controller != null && m_refViewport != null && m_refViewport.MainAmbiantLight != null)
            {
                if (Controller.AmbiantLightColorRed == 0 && Controller.AmbiantLightColorGreen == 0 && Controller.AmbiantLightColorBlue == 0)
                {
                    m_refViewport.AmbiantLightVisual3D.Content = null;
                    return;
                }

                Color colLightColor = new Color();

                // Update light color
                colLightColor.R = (byte)(255 * Controller.AmbiantLightColorRed);
                colLightColor.G = (byte)(255 * Controller.AmbiantLightColorGreen);
                colLightColor.B = (byte)(255 * Controller.AmbiantLightColorBlue);

                m_refViewport.MainAmbiantLight.Color = colLightColor;

                m_refViewport.AmbiantLightVisual3D.Content = m_refViewport.MainAmbiantLight;
            }
        }

        /// <summary>
        /// Same mapping as the ambient light: fractions are scaled to bytes, and black detaches the
        /// light from its visual until a component becomes non-zero again.
        /// </summary>
        protected void UpdateDirectionalLightProperties()
        {
            if (Controller != null && m_refViewport != null && m_refViewport.MainDirectionalLight != null)
            {
                if (Controller.DirectionalLightColorRed == 0 && Controller.DirectionalLightColorGreen == 0 && Controller.DirectionalLightColorBlue == 0)
                {
                    m_refViewport.DirectionalLightVisual3D.Content = null;
                    return;
                }

                Color colLightColor = new Color();

                // Update light color
                colLightColor.R = (byte)(255 * Controller.DirectionalLightColorRed);
                colLightColor.G = (byte)(255 * Controller.DirectionalLightColorGreen);
                colLightColor.B = (byte)(255 * Controller.DirectionalLightColorBlue);

                m_refViewport.MainDirectionalLight.Color = colLightColor;

                m_refViewport.DirectionalLightVisual3D.Content = m_refViewport.MainDirectionalLight;
            }
        }

        /// <summary>
        /// Updates the FocusedControl property.
        /// </summary>
        protected void UpdateFocusedControl()
        {
            // With no controller, such as after Dispose, focus is cleared, which stops camera
            // focus on the previous control.
            if (Controller != null)
            {
                FocusedControl = Controller.FocusedViewControl;
            }
            else
            {
                FocusedControl = null;
            }
        }

        /// <summary>
        /// Updates the nominal loading state.
        /// </summary>
        protected virtual void UpdateLoadingState()
        {
            // Acts only when the controller, its Root and that Root's View all exist, and switches
            // that view to its nominal state.
            if (Controller != null && Controller.Root != null && Controller.Root.View != null)
            {
                Controller.Root.View.SwitchStateToNominal();
            }
        }

        /// <summary>
        /// Updates the visibility of the interaction masks
        /// </summary>
        protected void UpdateInteractionMaskVisibility()
        {
            // Does nothing when Root is null or not containable, so the masks keep their last
            // visibility. For a child peer, attached or contained, the lower and upper masks show
            // only while a control is focused and their flag is set, and the container mask hides.
            // For any other relation the container mask covers the scene and the other two hide.
            // Hidden keeps layout space, unlike Collapsed.
            if (Root != null && Root is IFWAbstractContainableViewVM)
            {
                var refContainableVM = Root as IFWAbstractContainableViewVM;
                if (refContainableVM.ContainerContentRelation == ContainerContentRelations.ChildDynamicPeerAttached ||
                    refContainableVM.ContainerContentRelation == ContainerContentRelations.ChildDynamicPeerContained)
                {
                    if (m_PARTLowerInteractionMask != null)
                    {
                        m_PARTLowerInteractionMask.Visibility = FocusedControl != null && IsLowerInteractionMaskActive ? Visibility.Visible : Visibility.Hidden;
                    }
                    if (m_PARTUpperInteractionMask != null)
                    {
                        m_PARTUpperInteractionMask.Visibility = FocusedControl != null && IsUpperInteractionMaskActive ? Visibility.Visible : Visibility.Hidden;
                    }
                    if (m_PARTContainerInteractionMask != null)
                    {
                        m_PARTContainerInteractionMask.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    if (m_PARTLowerInteractionMask != null)
                    {
                        m_PARTLowerInteractionMask.Visibility = Visibility.Hidden;
                    }
                    if (m_PARTUpperInteractionMask != null)
                    {
                        m_PARTUpperInteractionMask.Visibility = Visibility.Hidden;
                    }
                    if (m_PARTContainerInteractionMask != null)
                    {
                        m_PARTContainerInteractionMask.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// The bar shows only when all of these hold: the focused view implements
        /// IIFWControlsBarAssetView; Root is containable with relation ChildDynamicPeerAttached,
        /// ChildDynamicPeerContained or Root; the focused control reports at least one gesture; and
        /// the view's ShowControls is true. Every other case collapses it.
        /// </summary>
        private void UpdateNavigationBarVisibility()
        {
            if (m_refPARTControlsBar != null)
            {
                if (FocusedView != null && FocusedView is IIFWControlsBarAssetView &&
                    Root != null && Root is IFWAbstractContainableViewVM &&
                    ((Root as IFWAbstractContainableViewVM).ContainerContentRelation == ContainerContentRelations.ChildDynamicPeerAttached ||
                        (Root as IFWAbstractContainableViewVM).ContainerContentRelation == ContainerContentRelations.ChildDynamicPeerContained ||
                        (Root as IFWAbstractContainableViewVM).ContainerContentRelation == ContainerContentRelations.Root))
                {
                    // Count counts entries, not true values, so a dictionary holding only false
                    // entries still allows the bar, with its buttons shown but disabled.
                    if (FocusedControl != null && FocusedControl.SupportedGestures != null && FocusedControl.SupportedGestures.Count != 0)
                    {
                        m_refPARTControlsBar.Visibility = (FocusedView as IIFWControlsBarAssetView).ShowControls ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        m_refPARTControlsBar.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    m_refPARTControlsBar.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Copies all four channels, including alpha. A null color is ignored and the bar keeps its
        /// previous color.
        /// </summary>
        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BorderColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsRadius(double dRadius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = dRadius;
            }
        }

        /// <summary>
        /// Flat mode hides both volume layers of the bar; non-flat shows them.
        /// </summary>
        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }
        }

        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
            }
        }


        /// <summary>
        /// A button shows whenever its key exists, and its IsEnabled follows the stored bool.
        /// Example: {"Left": false} shows a disabled left button and collapses the right one. A
        /// missing key or no focused control only collapses the button and leaves IsEnabled as it
        /// was.
        /// </summary>
        private void UpdateGestureControllers()
        {
            if (m_refPARTLeftBtn != null)
            {
                if (FocusedControl != null && FocusedControl.SupportedGestures != null && FocusedControl.SupportedGestures.ContainsKey("Left"))
                {
                    m_refPARTLeftBtn.IsEnabled = FocusedControl.SupportedGestures["Left"];
                    m_refPARTLeftBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    m_refPARTLeftBtn.Visibility = Visibility.Collapsed;
                }
            }

            if (m_refPARTRightBtn != null)
            {
                if (FocusedControl != null && FocusedControl.SupportedGestures != null && FocusedControl.SupportedGestures.ContainsKey("Right"))
                {
                    m_refPARTRightBtn.IsEnabled = FocusedControl.SupportedGestures["Right"];
                    m_refPARTRightBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    m_refPARTRightBtn.Visibility = Visibility.Collapsed;
                }
            }
        }        

        /// <summary>
        /// Every root entity gets the fixed size 100 on all three axes.
        /// </summary>
        protected void UpdateRootDimensions()
        {
            if (m_refRootEntity != null) 
            {
                m_refRootEntity.SetSizes(100, 100, 100);
            }
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Renders this control to a bitmap and saves it as a PNG in the session temp "Snapshots"
        /// folder, creating the folder if needed. It then raises SnapshotTaken on Root with the
        /// file URI, size, a screen point and an angle. The file name is the parent visual's name
        /// plus an underscore when present, then "snapshot_" and an invariant-culture timestamp
        /// down to milliseconds. Nothing happens unless the control is loaded and visible and both
        /// the bitmap and Root exist.
        /// </summary>
        public void TakeSnapshot()
        {
            if (this.IsLoaded && this.IsVisible)
            {
                var bitmap = IFWScreenshotMaker.GetBitmapFrameFromUIElement(this, System.Windows.Media.Stretch.Uniform, AlignmentX.Center, AlignmentY.Center);

                if (bitmap != null && Root != null)
                {
                    string parentVisualName = Root.ParentVisual != null ? Root.ParentVisual.Name : "";
                    // If there is a VisualParent, add its name to the sessionTempPath
                    string finalDirectoryPath = "";
                    if (!string.IsNullOrWhiteSpace(parentVisualName))
                    {
                        finalDirectoryPath += parentVisualName + "_";
                    }
                    // Then... Add "snapshot_" to end name, and the timeStamp after
                    finalDirectoryPath += "snapshot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff", System.Globalization.CultureInfo.InvariantCulture);

                    // Complete the name for the png
                    finalDirectoryPath += ".png";

                    // Get the tempPath where the image will be saved
                    var strTempPath = IFWFileHelper.GetSessionTempDirectory("Snapshots");

                    // Directory.CreateDirectory also succeeds on an existing folder; the check
                    // just skips the call.
                    if (!Directory.Exists(strTempPath))
                    {
                        Directory.CreateDirectory(strTempPath);
                    }

                    var strConsolidatedFileName = System.IO.Path.Combine(strTempPath, finalDirectoryPath);

                    IFWScreenshotMaker.SaveBitmapFrameAsPNG(bitmap, strConsolidatedFileName);

                    // The reported point is the control's center on screen shifted 20 right and 20
                    // up, and the angle is the control's orientation in its window plus 5.
                    // Example: orientation 10 gives 15.
                    var pt = this.PointToScreen(new Point(this.ActualWidth / 2.0, this.ActualHeight / 2.0));

                    var angle = IFWVisualHelper.GetOrientation(this, IFWVisualHelper.GetWindow(this));
                    angle += 5;

                    pt.X += 20;
                    pt.Y -= 20;
                   
                    Root.RaiseSnapshotTaken(bitmap, new Uri(strConsolidatedFileName), parentVisualName, bitmap.Width, bitmap.Height, pt.X, pt.Y, angle);

                } 
            }
        }

        /// <summary>
        /// Both branches set the target camera, which the next UpdateCameraProperties uses. With
        /// animation, a 500 ms transition starts from the last reached pose. Without it, the pose
        /// snaps on the next update unless a transition is already running, which then continues
        /// toward the new target.
        /// </summary>
        public void TrackCamera(Camera3D refCamera, bool bTrackWithAnimation)
        {
            if (bTrackWithAnimation)
            {
                m_refTargetCamera = refCamera;
                ConfigureCameraAnimation(500);
            }
            else
            {
                m_refTargetCamera = refCamera;
            }
        }

        /// <summary>
        /// A non-zero duration, in milliseconds, starts a transition from zero elapsed time. Zero
        /// stops any transition, so the next update records the current target as the reached pose.
        /// </summary>
        protected void ConfigureCameraAnimation(double dDuration)
        {
            if (dDuration != 0)
            {
                m_bIsAnimationRunning = true;
                m_dAnimationCurrentTime = 0;
                m_dAnimationCurrentDuration = dDuration;
            }
            else
            {
                m_bIsAnimationRunning = false;
                m_dAnimationCurrentTime = 0;
                m_dAnimationCurrentDuration = 0;
            }
        }

        #endregion PUBLIC METHODS

        #region IIFWViewControl IMPLEMENTATION

        /// <summary>
        /// Always returns null; the interface is satisfied without a view control here.
        /// </summary>
        public IIFWViewControl GetViewControl()
        {
            return null;
        }

        #endregion IIFWViewControl IMPLEMENTATION

        #region IDisposable Members

        /// <summary>
        /// Button handlers are removed and the timer and viewport are cleared before the view model
        /// is released. SetController(null) then runs OnControllerChanged, which clears Root,
        /// unbinds the controller events and releases the controller. After this, Controller is
        /// null, so InteractionMode must not be read.
        /// </summary>
        public void Dispose()
        {
            // Clean up resources
            UnbindFromTemplateParts();
            ClearTemplateParts();

            ViewModel = null;

            SetController(null);
        }

        #endregion IDisposable Members

        #region IIFWVisualControl IMPLEMENTATION

        public bool IsRequestingPlainRendering { get; set; }

        public event EventHandler IsRequestingPlainRenderingChanged;

        public IIFWViewControl ViewControl { get; protected set; }

        public event EventHandler ViewControlChanged;

        #endregion IIFWVisualControl IMPLEMENTATION
    }
}

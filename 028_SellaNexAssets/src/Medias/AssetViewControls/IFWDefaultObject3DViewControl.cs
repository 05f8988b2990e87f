/*
 * Drives a templated WPF control that shows a 3D object asset and keeps its 3D part, controls bar
 * and visual states in step with a typed view model and a domain component. Change events from the
 * view model, and the domain component's SourceChanged event, reach Manage* methods that each push
 * one value onto a resolved template part. The part's current rotations and zoom are two-way bound
 * to the view model, and its camera events go back through the view model's Raise* methods. Two
 * read-only dependency properties, IsInteractivityEnabled and IsNavigationBarVisible, are
 * recomputed from the container relation, AllowInteraction and ShowControls, and they select the
 * visual states. Both places that bind template parts unbind them first, so handlers and bindings
 * do not stack on one part.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Events;
using SellaNex.Controls.Features;
using SellaNex.Events;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Styles.Strato.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// The attributes name the view model interface this control serves, the template parts it
    /// expects and the two visual state groups that UpdateVisualStates switches. The generic base
    /// pairs the view model type with the domain contract type that OnDomainComponentChanged
    /// receives.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultObject3DViewVM))]
    [TemplatePart(Name = "m_refPARTResetFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "m_refPARTManipulationFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_ResetBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_Object3DControl", Type = typeof(IFWObject3DControl))]
    [TemplatePart(Name = "PART_ScrollIndicator", Type = typeof(IFWStratoScrollIndicator))]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "NotManipulable")]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "Manipulable")]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarVisible")]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarHidden")]
    public class IFWDefaultObject3DViewControl :
        IFWAbstractAssetViewControl<IFWDefaultObject3DViewVM, IIFWObject3DContract>
    {
        #region Fields (not serialiazble, not dependency)

        /// <summary>
        /// Each resolved template part is null when the template lacks it or holds an element of
        /// another type. This 3D part carries the camera. Its current rotations and zoom are bound
        /// to the view model, and its Default* values come from the view model's rotation and zoom
        /// settings.
        /// </summary>
        protected IFWObject3DControl m_refPARTObject3DControl;
        /// <summary>
        /// Its visibility follows the view model's ShowCurtainShadows setting.
        /// </summary>
        protected IFWStratoScrollIndicator m_refPARTScrollIndicator;
        /// <summary>
        /// A click on this button asks the view model to reset the camera.
        /// </summary>
        protected Button m_refPARTResetButton;
        /// <summary>
        /// Played after the view model asks for a camera reset, when a provider is present.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTResetFeedback;
        /// <summary>
        /// Played when IsInteractivityEnabled changes to true.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;
        /// <summary>
        /// Its background, border, corner radius, volume layers and shadow follow the view model's
        /// Controls* settings.
        /// </summary>
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        #endregion

        #region Fields (dependency properties)

        /// <summary>
        /// This is a read-only dependency property pair. The private key is the only way to write
        /// the value, through the protected setter, and the public identifier serves reads,
        /// bindings and triggers.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey;

        public static readonly DependencyProperty IsInteractivityEnabledProperty;

        /// <summary>
        /// Same read-only pattern as IsInteractivityEnabled. The value is written only by
        /// UpdateNavigationBarVisibility through the protected setter.
        /// </summary>
        private static readonly DependencyPropertyKey IsNavigationBarVisiblePropertyKey;

        public static readonly DependencyProperty IsNavigationBarVisibleProperty;

        #endregion

        #region Properties

        [Category("IFWDefaultDocumentViewControl Properties"),
         Description("Gets the IsInteractivityEnabled property. This dependency property indicates that the user can scroll the document.")]
        public bool IsInteractivityEnabled
        {
            get { return (bool) base.GetValue(IsInteractivityEnabledProperty); }
        }

        /// <summary>
        /// Writing through the key is the only route to change the value, because the public
        /// property has no setter.
        /// </summary>
        protected void SetIsInteractivityEnabled(bool value)
        {
            this.SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        /// <summary>
        /// Static callback registered in the property metadata. WPF runs it only when the effective
        /// value really changes, so the instance method sees real transitions. The new value is
        /// read back from the property, which already holds it when the callback runs.
        /// </summary>
        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultObject3DViewControl _this = (IFWDefaultObject3DViewControl) d;
            var oldIsInteractivityEnabled = (bool) e.OldValue;
            var newIsInteractivityEnabled = _this.IsInteractivityEnabled;
            _this.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// Turns hit testing on the 3D part on or off to match the flag, so input reaches the part
        /// only while interaction is enabled. Because the callback fires only on real changes, the
        /// manipulation feedback plays on each false-to-true transition. Visual states are not
        /// switched here: every caller of UpdateManipulation in this class follows it with
        /// UpdateVisualStates.
        /// </summary>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsHitTestVisible = this.IsInteractivityEnabled;

            if (newIsInteractivityEnabled && m_refPARTManipulationFeedback != null)
                m_refPARTManipulationFeedback.DoFeedback(base.ServicesLocator);
        }

        [Category("IFWDefaultDocumentViewControl Properties"),
         Description("Gets the IsNavigationBarVisible property. This dependency property indicates whether the navigation bar is visible or not.")]
        public bool IsNavigationBarVisible
        {
            get { return (bool) base.GetValue(IsNavigationBarVisibleProperty); }
        }

        protected void SetIsNavigationBarVisible(bool value)
        {
            this.SetValue(IsNavigationBarVisiblePropertyKey, value);
        }

        /// <summary>
        /// Static change callback, same pattern as for IsInteractivityEnabled. It reads the new
        /// value back from the property and forwards both values to the instance method.
        /// </summary>
        private static void OnIsNavigationBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultObject3DViewControl _this = (IFWDefaultObject3DViewControl) d;
            var oldIsNavigationBarVisible = (bool) e.OldValue;
            var newIsNavigationBarVisible = _this.IsNavigationBarVisible;
            _this.OnIsNavigationBarVisibleChanged(oldIsNavigationBarVisible, newIsNavigationBarVisible);
        }

        /// <summary>
        /// Switches the visual states with transitions whenever the bar's visibility flips. A
        /// handler that changes only this flag, such as the ShowControls handler, therefore still
        /// gets the NavigationBar state group updated.
        /// </summary>
        protected virtual void OnIsNavigationBarVisibleChanged(bool oldIsNavigationBarVisible, bool newIsNavigationBarVisible)
        {
            this.UpdateVisualStates(true);
        }

        #endregion

        #region Constructors (static)

        /// <summary>
        /// Registers both read-only properties with a default of false and their change callbacks,
        /// so no callback runs until a flag first becomes true. It then sets the default style key
        /// to this type, so the style defined for this type supplies the template.
        /// </summary>
        static IFWDefaultObject3DViewControl()
        {
            // IsInteractivityEnabled
            IsInteractivityEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
                    "IsInteractivityEnabled",
                    typeof(bool),
                    typeof(IFWDefaultObject3DViewControl),
                    new FrameworkPropertyMetadata(false, OnIsInteractivityEnabledChanged));
            IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

            // IsNavigationBarVisibleProperty
            IsNavigationBarVisiblePropertyKey = DependencyProperty.RegisterReadOnly(
                    "IsNavigationBarVisible",
                    typeof(bool),
                    typeof(IFWDefaultObject3DViewControl),
                    new FrameworkPropertyMetadata(false, OnIsNavigationBarVisibleChanged));
            IsNavigationBarVisibleProperty = IsNavigationBarVisiblePropertyKey.DependencyProperty;

            // Style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultObject3DViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultObject3DViewControl)));
        }

        #endregion

        #region Overrides 

        /// <summary>
        /// Moves the SourceChanged subscription from the old domain component to the new one around
        /// the base call. It then loads the new source and recomputes interactivity, the navigation
        /// bar and the visual states without transitions. When the new component is null, only the
        /// unsubscription and the base call run, so the 3D part keeps its last Source and both
        /// flags keep their values.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWObject3DContract refOldValue, IIFWObject3DContract refNewValue)
        {
            if (refOldValue != null)
                refOldValue.SourceChanged -= new IFWTreeEventHandler(this.OnDomainComponentSourceChanged);

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += new IFWTreeEventHandler(this.OnDomainComponentSourceChanged);

                this.ManageSource(refNewValue);
                this.UpdateManipulation();
                this.UpdateNavigationBarVisibility();
                this.UpdateVisualStates(false);
            }
        }

        /// <summary>
        /// Replaces the view model. After the base call, the parts lose the old model's bindings
        /// and handlers, and all 24 change events move from the old model to the new one. Only then
        /// are the parts rebound and refilled from the new model. When the new model is null, the
        /// parts stay unbound, so the 3D part's rotations and zoom are tied to no model until one
        /// is set.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultObject3DViewVM refOldValue, IFWDefaultObject3DViewVM refNewValue)
        {
            //Unbind before
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
            // Unbinding here clears the two-way bindings that still point at the old model before
            // its events are removed.
            this.UnbindFromTemplateParts();

            if (refOldValue != null)
            {
                // Delegates created with new compare equal by target and method. Each -= therefore
                // removes the handler that the matching += added when this model was set.
                refOldValue.AllowInteractionChanged -= new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMAllowInteractionChanged);
                refOldValue.ContainerContentRelationChanged -= new IFWPropertyChangedEventHandler<ContainerContentRelations>(this.OnAssetViewVMContainerContentRelationChanged);
                refOldValue.XRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMXRotationChanged);
                refOldValue.YRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMYRotationChanged);
                refOldValue.ZRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMZRotationChanged);
                refOldValue.ZoomChanged -= new IFWTreeEventHandler(this.OnAssetViewVMZoomChanged);
                refOldValue.MinZoomChanged -= new IFWTreeEventHandler(this.OnAssetViewVMMinZoomChanged);
                refOldValue.MaxZoomChanged -= new IFWTreeEventHandler(this.OnAssetViewVMMaxZoomChanged);
                refOldValue.AnimationSpeedChanged -= new IFWTreeEventHandler(this.OnAssetViewVMAnimationSpeedChanged);
                refOldValue.AllowXRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMAllowXRotationChanged);
                refOldValue.AllowYRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMAllowYRotationChanged);
                refOldValue.AllowZRotationChanged -= new IFWTreeEventHandler(this.OnAssetViewVMAllowZRotationChanged);
                refOldValue.AllowZoomChanged -= new IFWTreeEventHandler(this.OnAssetViewVMAllowZoomChanged);
                refOldValue.ResetCameraAsked -= new IFWTreeEventHandler(this.OnAssetViewVMResetCameraAsked);
                refOldValue.ViewportChangeRequested -= new IFW3DViewportChangeRequestedTreeEventHandler(this.OnAssetViewVMViewportChangeRequested);
                refOldValue.ShowControlsChanged -= new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMShowControlsChanged);
                refOldValue.ControlsFillColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(this.OnAssetViewVMControlsFillColorChanged);
                refOldValue.ControlsOutlineColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(this.OnAssetViewVMControlsOutlineColorChanged);
                refOldValue.ControlsRadiusChanged -= new IFWPropertyChangedEventHandler<double>(this.OnAssetViewVMControlsRadiusChanged);
                refOldValue.ControlsFlatChanged -= new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMControlsFlatChanged);
                refOldValue.ControlsShadowChanged -= new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMControlsShadowChanged);
                refOldValue.ShowCurtainShadowsChanged -= new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMShowCurtainShadowsChanged);
                refOldValue.EnableLightsChanged -= new IFWTreeEventHandler(this.OnAssetViewVMEnableLightsChanged);
                refOldValue.EnableCamerasChanged -= new IFWTreeEventHandler(this.OnAssetViewVMEnableCamerasChanged);
            }

            if (refNewValue != null)
            {
                refNewValue.AllowInteractionChanged += new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMAllowInteractionChanged);
                refNewValue.ContainerContentRelationChanged += new IFWPropertyChangedEventHandler<ContainerContentRelations>(this.OnAssetViewVMContainerContentRelationChanged);
                refNewValue.XRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMXRotationChanged);
                refNewValue.YRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMYRotationChanged);
                refNewValue.ZRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMZRotationChanged);
                refNewValue.ZoomChanged += new IFWTreeEventHandler(this.OnAssetViewVMZoomChanged);
                refNewValue.MinZoomChanged += new IFWTreeEventHandler(this.OnAssetViewVMMinZoomChanged);
                refNewValue.MaxZoomChanged += new IFWTreeEventHandler(this.OnAssetViewVMMaxZoomChanged);
                refNewValue.AnimationSpeedChanged += new IFWTreeEventHandler(this.OnAssetViewVMAnimationSpeedChanged);
                refNewValue.AllowXRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMAllowXRotationChanged);
                refNewValue.AllowYRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMAllowYRotationChanged);
                refNewValue.AllowZRotationChanged += new IFWTreeEventHandler(this.OnAssetViewVMAllowZRotationChanged);
                refNewValue.AllowZoomChanged += new IFWTreeEventHandler(this.OnAssetViewVMAllowZoomChanged);
                refNewValue.ResetCameraAsked += new IFWTreeEventHandler(this.OnAssetViewVMResetCameraAsked);
                refNewValue.ViewportChangeRequested += new IFW3DViewportChangeRequestedTreeEventHandler(this.OnAssetViewVMViewportChangeRequested);
                refNewValue.ShowControlsChanged += new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMShowControlsChanged);
                refNewValue.ControlsFillColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(this.OnAssetViewVMControlsFillColorChanged);
                refNewValue.ControlsOutlineColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(this.OnAssetViewVMControlsOutlineColorChanged);
                refNewValue.ControlsRadiusChanged += new IFWPropertyChangedEventHandler<double>(this.OnAssetViewVMControlsRadiusChanged);
                refNewValue.ControlsFlatChanged += new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMControlsFlatChanged);
                refNewValue.ControlsShadowChanged += new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMControlsShadowChanged);
                refNewValue.ShowCurtainShadowsChanged += new IFWPropertyChangedEventHandler<bool>(this.OnAssetViewVMShowCurtainShadowsChanged);
                refNewValue.EnableLightsChanged += new IFWTreeEventHandler(this.OnAssetViewVMEnableLightsChanged);
                refNewValue.EnableCamerasChanged += new IFWTreeEventHandler(this.OnAssetViewVMEnableCamerasChanged);

                //Bind after 
                this.BindToTemplateParts();
                // Pushes every setting of the new model onto the parts. It returns early while the
                // base reports template parts unresolved, and OnApplyTemplate calls it again once
                // the parts are resolved.
                this.InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        #endregion

        #region Template parts event handlers

        /// <summary>
        /// Hands the reset to the view model's ResetCamera instead of resetting the 3D part here.
        /// Without a view model the click does nothing.
        /// </summary>
        protected void OnResetButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.TypedInterface != null)
                this.TypedInterface.ResetCamera();
        }

        /// <summary>
        /// Reports a finished camera reset of the 3D part back to the view model.
        /// </summary>
        protected void OnPARTObject3DControlCameraResetted(object sender, RoutedEventArgs e)
        {
            if (this.TypedInterface != null)
                this.TypedInterface.RaiseViewportResetted();
        }

        /// <summary>
        /// Reports each viewport change of the 3D part to the view model with the part's three
        /// rotations and zoom as they stand when the event arrives.
        /// </summary>
        protected void OnPARTObject3DControlCameraViewportChanged(object sender, IFWCameraViewportChangedRoutedEventArgs e)
        {
            if (this.TypedInterface != null)
                this.TypedInterface.RaiseViewportChanged(m_refPARTObject3DControl.RotationX, m_refPARTObject3DControl.RotationY, m_refPARTObject3DControl.RotationZ, m_refPARTObject3DControl.Zoom);
        }

        /// <summary>
        /// These four fields snapshot the camera pose when a manipulation starts. They begin at -1
        /// and are overwritten at each start, so the end-of-manipulation check compares against the
        /// latest start.
        /// </summary>
        protected double m_dLastXOrientationOnFirstTouch = -1;
        protected double m_dLastYOrientationOnFirstTouch = -1;
        protected double m_dLastZOrientationOnFirstTouch = -1;
        protected double m_dLastZoomOnFirstTouch = -1;
        /// <summary>
        /// When a manipulation starts (SecondParam true), this stores the part's rotations and
        /// zoom. When it ends, it compares the current pose with that snapshot through
        /// IFWMathHelper.Equal and calls RaiseViewportChanged only if at least one of the four
        /// values moved. Example: snapshot (0, 0, 0, 1) and release at (0, 45, 0, 1). Y differs, so
        /// the model receives (0, 45, 0, 1). A touch that ends at (0, 0, 0, 1) reports nothing.
        /// </summary>
        protected void OnPARTObject3DControlIsManipulatingChanged(object sender, IFWGenericRoutedEventArgs<bool, bool> args)
        {
            if (m_refPARTObject3DControl == null) 
                return;

            var isManipulating = args.SecondParam;
            if (isManipulating)
            {
                m_dLastXOrientationOnFirstTouch = m_refPARTObject3DControl.RotationX;
                m_dLastYOrientationOnFirstTouch = m_refPARTObject3DControl.RotationY;
                m_dLastZOrientationOnFirstTouch = m_refPARTObject3DControl.RotationZ;
                m_dLastZoomOnFirstTouch = m_refPARTObject3DControl.Zoom;
                return;
            }
            // The end-of-manipulation report needs a view model. Without one, nothing is reported,
            // and the next start takes a fresh snapshot.
            if (this.TypedInterface != null)
            {
                if (!IFWMathHelper.Equal(m_refPARTObject3DControl.RotationX, m_dLastXOrientationOnFirstTouch) ||
                    !IFWMathHelper.Equal(m_refPARTObject3DControl.RotationY, m_dLastYOrientationOnFirstTouch) ||
                    !IFWMathHelper.Equal(m_refPARTObject3DControl.RotationZ, m_dLastZOrientationOnFirstTouch) ||
                    !IFWMathHelper.Equal(m_refPARTObject3DControl.Zoom, m_dLastZoomOnFirstTouch))
                {
                    this.TypedInterface.RaiseViewportChanged(
                        m_refPARTObject3DControl.RotationX,
                        m_refPARTObject3DControl.RotationY,
                        m_refPARTObject3DControl.RotationZ,
                        m_refPARTObject3DControl.Zoom);
                }
            }
        }

        #endregion

        #region Domain component event handlers

        /// <summary>
        /// When the domain component reports a new source, this reloads the source from the current
        /// component and refreshes the visual states without transitions.
        /// </summary>
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.ManageSource(this.DomainComponent);
            this.UpdateVisualStates(false);
        }

        #endregion

        #region AssetViewVM event handlers

        /// <summary>
        /// Resets the 3D part's camera, passing true, and then plays the reset feedback when that
        /// provider is present. Either step is skipped if its part is missing.
        /// </summary>
        protected void OnAssetViewVMResetCameraAsked(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.ResetCamera(true);

            if (m_refPARTResetFeedback != null)
                m_refPARTResetFeedback.DoFeedback(base.ServicesLocator);
        }

        /// <summary>
        /// Moves the 3D part's camera to the requested rotations and zoom, passing true as the last
        /// argument, as the reset handler does for ResetCamera.
        /// </summary>
        protected void OnAssetViewVMViewportChangeRequested(IFWTreeViewModel refSource, IFW3DViewportChangeRequestedTreeEventArgs refArgs)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.SetCameraViewport(refArgs.X, refArgs.Y, refArgs.Z, refArgs.Zoom, true);
        }

        /// <summary>
        /// The container relation decides both the interactivity rule and the navigation bar rule,
        /// so both flags are recomputed and the states switched with transitions.
        /// </summary>
        protected void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            this.UpdateManipulation();
            this.UpdateNavigationBarVisibility();
            this.UpdateVisualStates(true);
        }

        /// <summary>
        /// Accepts only events whose arguments are IFWTreeEventArgs&lt;double, double&gt; and
        /// forwards SecondParam as the new value; any other argument type is ignored. The value
        /// becomes DefaultRotationX of the 3D part, not its current rotation. The Y, Z, zoom, zoom
        /// limit and animation speed handlers below follow the same pattern.
        /// </summary>
        protected void OnAssetViewVMXRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageXRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMYRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageYRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMZRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageZRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Updates the default zoom, which IsInInitialState compares the current zoom against.
        /// </summary>
        protected void OnAssetViewVMZoomChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageZoom(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Updates the 3D part's lower zoom limit. The handler below sets the upper limit the same
        /// way.
        /// </summary>
        protected void OnAssetViewVMMinZoomChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageMinZoom(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMMaxZoomChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageMaxZoom(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Forwards a new animation speed to the 3D part through the same double-pair check.
        /// </summary>
        protected void OnAssetViewVMAnimationSpeedChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<double, double>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageAnimationSpeed(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Boolean form of the same pattern. Only IFWTreeEventArgs&lt;bool, bool&gt; is accepted,
        /// and SecondParam turns rotation about X on or off on the 3D part. The Y, Z, zoom, lights
        /// and cameras handlers below work the same way.
        /// </summary>
        protected void OnAssetViewVMAllowXRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageAllowXRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMAllowYRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageAllowYRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMAllowZRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageAllowZRotation(_refConcreteTreeEventArgs.SecondParam);
        }

        protected void OnAssetViewVMAllowZoomChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageAllowZoom(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// The new value is passed on, but ManageAllowInteraction recomputes both flags from the
        /// model's AllowInteraction rather than from the argument.
        /// </summary>
        protected void OnAssetViewVMAllowInteractionChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            this.ManageAllowInteraction(e.NewValue);
        }

        /// <summary>
        /// Turns lighting on the 3D part on or off through the same bool-pair check.
        /// </summary>
        protected void OnAssetViewVMEnableLightsChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageEnableLights(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Turns the 3D part's camera feature on or off through the same bool-pair check.
        /// </summary>
        protected void OnAssetViewVMEnableCamerasChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            var _refConcreteTreeEventArgs = refArgs as IFWTreeEventArgs<bool, bool>;
            if (_refConcreteTreeEventArgs == null)
                return;

            this.ManageEnableCameras(_refConcreteTreeEventArgs.SecondParam);
        }

        /// <summary>
        /// Plain property-changed events carry NewValue directly, so unlike the tree events above
        /// no argument type check is needed.
        /// </summary>
        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.ManageControlsFlat(args.NewValue);
        }

        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageControlsRadius(args.NewValue);
        }

        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.ManageControlsOutlineColor(args.NewValue);
        }

        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.ManageControlsFillColor(args.NewValue);
        }

        /// <summary>
        /// ShowControls matters only to the navigation bar rule. If the flag flips, its change
        /// callback switches the visual states.
        /// </summary>
        private void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateNavigationBarVisibility();
        }

        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.ManageControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Forwards the new value to the scroll indicator's visibility.
        /// </summary>
        private void OnAssetViewVMShowCurtainShadowsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.ManageShowCurtainShadows(args.NewValue);
        }
        #endregion

        #region Template parts resolution methods

        /// <summary>
        /// Unbinds the previous template's parts while the fields still point at them, then
        /// resolves the new parts, binds them and fills them from the current view model. Resolving
        /// first would overwrite the fields and leave the old parts with live handlers and bindings
        /// to the model.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.UnbindFromTemplateParts();
            this.GetTemplateParts();
            this.BindToTemplateParts();
            this.InitializeTemplatePartsFromAssetViewVM(this.TypedInterface);
        }

        /// <summary>
        /// Applies the whole view model state in one pass. It returns early when there is no model
        /// or while template parts are unresolved. The flags and visual states are recomputed last,
        /// without transitions, so a fresh template or model shows its final state at once.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultObject3DViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
                return;

            if (!base.AreTemplatePartsResolved)
                return;

            // The source comes from the model's domain component, so it is loaded here as well as
            // whenever the domain component changes.
            this.ManageSource(refAssetViewVM.DomainComponent);
            this.ManageXRotation(refAssetViewVM.XRotation);
            this.ManageYRotation(refAssetViewVM.YRotation);
            this.ManageZRotation(refAssetViewVM.ZRotation);
            this.ManageZoom(refAssetViewVM.Zoom);
            this.ManageAllowXRotation(refAssetViewVM.AllowXRotation);
            this.ManageAllowYRotation(refAssetViewVM.AllowYRotation);
            this.ManageAllowZRotation(refAssetViewVM.AllowZRotation);
            this.ManageAllowZoom(refAssetViewVM.AllowZoom);
            this.ManageEnableLights(refAssetViewVM.EnableLights);
            this.ManageEnableCameras(refAssetViewVM.EnableCameras);
            this.ManageMinZoom(refAssetViewVM.MinZoom);
            this.ManageMaxZoom(refAssetViewVM.MaxZoom);
            // Both this call and the next one set the part's AnimationSpeed. The model's
            // AnimationSpeed, applied second, is the value the part keeps after initialization.
            this.ManageViewResetSpeed(refAssetViewVM.ViewResetSpeed);
            this.ManageAnimationSpeed(refAssetViewVM.AnimationSpeed);
            // This already refreshes both flags and switches the states with transitions. The
            // calls at the end repeat the refresh after the Controls* settings and switch without
            // transitions.
            this.ManageAllowInteraction(refAssetViewVM.AllowInteraction);
            this.ManageControlsFillColor(refAssetViewVM.ControlsFillColor);
            this.ManageControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
            this.ManageControlsRadius(refAssetViewVM.ControlsRadius);
            this.ManageControlsFlat(refAssetViewVM.ControlsFlat);
            this.ManageControlsShadow(refAssetViewVM.ControlsShadow);
            this.ManageShowCurtainShadows(refAssetViewVM.ShowCurtainShadows);
            this.UpdateManipulation();
            this.UpdateNavigationBarVisibility();
            this.UpdateVisualStates(false);
        }

        /// <summary>
        /// Hooks the reset button whenever it exists. Only when both the 3D part and a view model
        /// exist does it bind the part's RotationX, RotationY, RotationZ and Zoom two-way to the
        /// model's CurrentXRotation, CurrentYRotation, CurrentZRotation and CurrentZoom, and
        /// subscribe to the part's camera events. Each call adds the handlers again, so it has to
        /// follow UnbindFromTemplateParts, as both callers do.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTResetButton != null)
                m_refPARTResetButton.Click += new RoutedEventHandler(this.OnResetButtonClick);

            if (m_refPARTObject3DControl != null && this.TypedInterface != null)
            {
                // With TwoWay, user rotation and zoom flow into the model, and model changes to
                // the Current* values move the camera.
                Binding _refNewBinding_PART_Object3DControl_RotationX = new Binding("CurrentXRotation")
                { Source = this.TypedInterface, Mode = BindingMode.TwoWay };
                BindingOperations.SetBinding(m_refPARTObject3DControl, IFWObject3DControl.RotationXProperty, _refNewBinding_PART_Object3DControl_RotationX);
                
                Binding _refNewBinding_PART_Object3DControl_RotationY = new Binding("CurrentYRotation")
                { Source = this.TypedInterface, Mode = BindingMode.TwoWay };
                BindingOperations.SetBinding(m_refPARTObject3DControl, IFWObject3DControl.RotationYProperty, _refNewBinding_PART_Object3DControl_RotationY);

                Binding _refNewBinding_PART_Object3DControl_RotationZ = new Binding("CurrentZRotation")
                { Source = this.TypedInterface, Mode = BindingMode.TwoWay };
                BindingOperations.SetBinding(m_refPARTObject3DControl, IFWObject3DControl.RotationZProperty, _refNewBinding_PART_Object3DControl_RotationZ);

                Binding _refNewBinding_PART_Object3DControl_Zoom = new Binding("CurrentZoom")
                { Source = this.TypedInterface, Mode = BindingMode.TwoWay };
                BindingOperations.SetBinding(m_refPARTObject3DControl, IFWObject3DControl.ZoomProperty, _refNewBinding_PART_Object3DControl_Zoom);

                m_refPARTObject3DControl.CameraResetted += new RoutedEventHandler(this.OnPARTObject3DControlCameraResetted);
                m_refPARTObject3DControl.CameraViewportChanged += new IFWCameraViewportChangedRoutedEventHandler(this.OnPARTObject3DControlCameraViewportChanged);
                m_refPARTObject3DControl.IsManipulatingChanged += new IFWGenericRoutedEventHandler<bool, bool>(this.OnPARTObject3DControlIsManipulatingChanged);
            }
        }

        /// <summary>
        /// Reverses BindToTemplateParts. ClearAllBindings removes every binding on the 3D part, not
        /// only the four set there. Removing a handler that was never added has no effect, so this
        /// can run before anything is bound.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTResetButton != null)
                m_refPARTResetButton.Click -= new RoutedEventHandler(this.OnResetButtonClick);

            if (m_refPARTObject3DControl != null)
            {
                BindingOperations.ClearAllBindings(m_refPARTObject3DControl);

                m_refPARTObject3DControl.CameraResetted -= new RoutedEventHandler(this.OnPARTObject3DControlCameraResetted);
                m_refPARTObject3DControl.CameraViewportChanged -= new IFWCameraViewportChangedRoutedEventHandler(this.OnPARTObject3DControlCameraViewportChanged);
                m_refPARTObject3DControl.IsManipulatingChanged -= new IFWGenericRoutedEventHandler<bool, bool>(this.OnPARTObject3DControlIsManipulatingChanged);
            }
        }

        /// <summary>
        /// Looks each part up by name with an as cast, so a missing part or one of another type
        /// leaves its field null, and the Manage* methods then skip it.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTObject3DControl = this.GetTemplateChild("PART_Object3DControl") as IFWObject3DControl;
            m_refPARTScrollIndicator = this.GetTemplateChild("PART_ScrollIndicator") as IFWStratoScrollIndicator;
            m_refPARTResetButton = this.GetTemplateChild("PART_ResetBtn") as Button;
            m_refPARTManipulationFeedback = this.GetTemplateChild("PART_ManipulationFeedback") as IIFWFeedbackProvider;
            m_refPARTControlsBar = this.GetTemplateChild("PART_ControlsBar") as IFWStratoButtonsBar;
        }

        /// <summary>
        /// Disposes the 3D part before dropping the reference. The scroll indicator, reset button,
        /// manipulation feedback and controls bar references are only set to null.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTObject3DControl != null)
            {
                m_refPARTObject3DControl.Dispose();
                m_refPARTObject3DControl = null;
            }

            m_refPARTScrollIndicator = null;
            m_refPARTResetButton = null;
            m_refPARTManipulationFeedback = null;
            m_refPARTControlsBar = null;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// IsInteractivityEnabled follows AllowInteraction only when the relation is CONTAINED or
        /// DEFINED. Any other relation, STANDALONE included, forces false. Without a model or
        /// resolved parts, the flag keeps its previous value.
        /// </summary>
        protected void UpdateManipulation()
        {
            if (this.TypedInterface == null)
                return;

            if (!base.AreTemplatePartsResolved)
                return;

            if ((this.TypedInterface.ContainerContentRelation == ContainerContentRelations.CONTAINED) ||
                (this.TypedInterface.ContainerContentRelation == ContainerContentRelations.DEFINED))
            {
                this.SetIsInteractivityEnabled(this.TypedInterface.AllowInteraction);
            }
            else
            {
                this.SetIsInteractivityEnabled(false);
            }
        }

        /// <summary>
        /// STANDALONE shows the bar only when interaction and controls are allowed and the camera
        /// has left its default pose. CONTAINED and DEFINED need only interaction and controls, and
        /// any other relation hides it. Example: STANDALONE with AllowInteraction and ShowControls
        /// true and the pose equal to the defaults. IsInInitialState is true, so the bar stays
        /// hidden. Without a model or resolved parts, the flag is left unchanged.
        /// </summary>
        protected void UpdateNavigationBarVisibility()
        {
            if (this.TypedInterface == null)
                return;

            if (!base.AreTemplatePartsResolved)
                return;

            if (this.TypedInterface.ContainerContentRelation == ContainerContentRelations.STANDALONE)
            {
                if (this.TypedInterface.AllowInteraction && !this.IsInInitialState() && this.TypedInterface.ShowControls)
                {
                    this.SetIsNavigationBarVisible(true);
                }
                else
                {
                    this.SetIsNavigationBarVisible(false);
                }
            }
            else if ((this.TypedInterface.ContainerContentRelation == ContainerContentRelations.CONTAINED) ||
                     (this.TypedInterface.ContainerContentRelation == ContainerContentRelations.DEFINED))
            {
                if (this.TypedInterface.AllowInteraction && this.TypedInterface.ShowControls)
                {
                    this.SetIsNavigationBarVisible(true);
                }
                else
                {
                    this.SetIsNavigationBarVisible(false);
                }
            }
            else
            {
                this.SetIsNavigationBarVisible(false);
            }
        }

        /// <summary>
        /// Each flag drives its own state group. Callers pass false on initial, domain component
        /// and source loads, and true on live changes to the relation, AllowInteraction or bar
        /// visibility.
        /// </summary>
        protected void UpdateVisualStates(bool bUseTransition)
        {
            VisualStateManager.GoToState(this, this.IsInteractivityEnabled ? "Manipulable" : "NotManipulable", bUseTransition);
            VisualStateManager.GoToState(this, this.IsNavigationBarVisible ? "NavigationBarVisible" : "NavigationBarHidden", bUseTransition);
        }

        /// <summary>
        /// Returns true only when a model and the 3D part exist and all four current values match
        /// the part's defaults as judged by IFWMathHelper.Equal. A missing model or part gives
        /// false, which the STANDALONE navigation bar rule treats as a moved camera.
        /// </summary>
        protected bool IsInInitialState()
        {
            return (this.TypedInterface != null) && 
                   (this.m_refPARTObject3DControl != null) && 
                   ((IFWMathHelper.Equal(this.m_refPARTObject3DControl.RotationX, this.m_refPARTObject3DControl.DefaultRotationX)) &&
                    (IFWMathHelper.Equal(this.m_refPARTObject3DControl.RotationY, this.m_refPARTObject3DControl.DefaultRotationY)) &&
                    (IFWMathHelper.Equal(this.m_refPARTObject3DControl.RotationZ, this.m_refPARTObject3DControl.DefaultRotationZ)) &&
                    (IFWMathHelper.Equal(this.m_refPARTObject3DControl.Zoom, this.m_refPARTObject3DControl.DefaultZoom)));
        }   
        #endregion

        #region Manage asset view VM methods

        /// <summary>
        /// Loads a model only from an absolute URI, giving the part the URI's LocalPath. A null
        /// component, or a null or relative URI, leaves the part's current Source in place.
        /// </summary>
        protected void ManageSource(IIFWObject3DContract refObject3DContract)
        {
            if (m_refPARTObject3DControl != null && refObject3DContract != null 
                && refObject3DContract.Source != null && refObject3DContract.Source.IsAbsoluteUri)
                m_refPARTObject3DControl.Source = refObject3DContract.Source.LocalPath;
        }

        /// <summary>
        /// The view model's rotation and zoom settings become the part's Default* values, the pose
        /// that IsInInitialState compares against. The current pose travels through the two-way
        /// bindings instead.
        /// </summary>
        protected void ManageXRotation(double dXRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.DefaultRotationX = dXRotation;
        }

        protected void ManageYRotation(double dYRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.DefaultRotationY = dYRotation;
        }

        protected void ManageZRotation(double dZRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.DefaultRotationZ = dZRotation;
        }

        protected void ManageZoom(double dZoom)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.DefaultZoom = dZoom;
        }

        /// <summary>
        /// Sets the 3D part's lower zoom limit; the next method sets the upper limit.
        /// </summary>
        protected void ManageMinZoom(double dMinZoom)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.MinZoom = dMinZoom;
        }

        protected void ManageMaxZoom(double dMaxZoom)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.MaxZoom = dMaxZoom;
        }

        /// <summary>
        /// The part has no separate reset speed, so the view reset speed is applied as its
        /// AnimationSpeed.
        /// </summary>
        protected void ManageViewResetSpeed(double dViewResetSpeed)
        {
            this.ManageAnimationSpeed(dViewResetSpeed);
        }

        protected void ManageAnimationSpeed(double dAnimationSpeed)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.AnimationSpeed = dAnimationSpeed;
        }

        /// <summary>
        /// Turns rotation about one axis on or off on the 3D part; the Y, Z and zoom methods below
        /// do the same for their own switches.
        /// </summary>
        protected void ManageAllowXRotation(bool bAllowXRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsRotationXEnabled = bAllowXRotation;
        }

        protected void ManageAllowYRotation(bool bAllowYRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsRotationYEnabled = bAllowYRotation;
        }

        protected void ManageAllowZRotation(bool bAllowZRotation)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsRotationZEnabled = bAllowZRotation;
        }

        protected void ManageAllowZoom(bool bAllowZoom)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsZoomEnabled = bAllowZoom;
        }

        /// <summary>
        /// The argument is not used. Both update methods read AllowInteraction from the model, so
        /// this refreshes the two flags and switches the states with transitions.
        /// </summary>
        protected void ManageAllowInteraction(bool bAllowInteraction)
        {
            this.UpdateManipulation();
            this.UpdateNavigationBarVisibility();
            this.UpdateVisualStates(true);
        }

        /// <summary>
        /// Lights and cameras map onto the 3D part's IsLightEnabled and IsCameraEnabled switches.
        /// </summary>
        protected void ManageEnableLights(bool bEnableLights)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsLightEnabled = bEnableLights;
        }

        protected void ManageEnableCameras(bool bEnableCameras)
        {
            if (m_refPARTObject3DControl != null)
                m_refPARTObject3DControl.IsCameraEnabled = bEnableCameras;
        }

        /// <summary>
        /// Copies the model color's alpha, red, green and blue channels into a WPF Color with
        /// FromArgb. A null color leaves the bar's background unchanged.
        /// </summary>
        protected void ManageControlsFillColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Same conversion as the fill color, applied to the bar's border. A null color leaves the
        /// border as it is.
        /// </summary>
        protected void ManageControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Copies the radius onto the controls bar's CornerRadius.
        /// </summary>
        protected void ManageControlsRadius(double dRadius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = dRadius;
            }
        }

        /// <summary>
        /// A flat style hides both volume layers of the bar, and a non-flat style shows both.
        /// </summary>
        protected void ManageControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }
        }

        /// <summary>
        /// Shows or hides the controls bar's shadow.
        /// </summary>
        protected void ManageControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
            }
        }

        /// <summary>
        /// Shows or collapses the scroll indicator. Collapsed also removes it from layout rather
        /// than only hiding it.
        /// </summary>
        protected void ManageShowCurtainShadows(bool bShowShadow)
        {
            if (m_refPARTScrollIndicator != null)
            {
                m_refPARTScrollIndicator.Visibility = bShowShadow ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion
    }
}

using System;
using System.Linq;
using SellaNex.Controls.Features;
using System.Windows.Controls;
using System.Windows;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.DeepZoom.Contracts;
using SellaNex.Assets.DeepZoom.AssetViews;
using SellaNex.Assets.States;
using SellaNex.Maths;
using SellaNex.Assets.DomainComponents;
using Microsoft.Surface.Presentation.Controls;
using System.Windows.Media;
using SellaNex.Styles.Strato.Controls;
using System.ComponentModel;
using SellaNex.Assets.DeepZoom.AssetViewControls.Controls;
using DeepZoom;
using System.Windows.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Events;
using SellaNex.Assets.Medias.AssetViews.Events;

namespace SellaNex.Assets.DeepZoom.AssetViewControls
{
    /// <summary>
    /// Control representing a DeepZoom image
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDeepZoomViewVM))]
    [TemplatePart(Name = "PART_MultiScaleImage", Type=typeof(IFWMultiScaleImage))]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "Manipulable")]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "NotManipulable")]
    public class IFWDeepZoomViewControl : IFWAbstractAssetViewControl<IFWDeepZoomViewVM, IIFWDeepZoomContract>
    {
        /// <summary>
        /// Previously known viewbox
        /// </summary>
        protected Rect m_refLastViewbox;
        /// <summary>
        /// Multiscale image control
        /// </summary>
        protected IFWMultiScaleImage m_refPARTMultiScaleImage;
        /// <summary>
        /// Indication of manipulation
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;
        /// <summary>
        /// Curtain shadow indicator
        /// </summary>
        protected IFWStratoScrollIndicator m_refPARTScrollIndicator;

        /// <summary>
        /// Gets the IsInteractivityEnabled property. This dependency property 
        /// indicates that the user can scroll the document.
        /// </summary>
        [Description("Gets the IsInteractivityEnabled property. This dependency property indicates that the user can scroll the document.")]
        [Category("IFWDefaultXpsDocumentViewControl Properties")]
        public bool IsInteractivityEnabled
        {
            get
            {
                return (bool)GetValue(IsInteractivityEnabledProperty);
            }
        }
        /// <summary>
        /// Provides a secure method for setting the IsInteractivityEnabled property.  
        /// This dependency property indicates that the user can scroll the document.
        /// </summary>
        /// <param name="value">
        /// The new value for the property.
        /// </param>
        protected void SetIsInteractivityEnabled(bool value)
        {
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey =
                DependencyProperty.RegisterReadOnly(
                "IsInteractivityEnabled",
                typeof(bool),
                typeof(IFWDeepZoomViewControl),
                new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsInteractivityEnabledChanged)));
        /// <summary>
        /// Identifies the IsInteractivityEnabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty =
                IsInteractivityEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// IsInteractivityEnabledProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWDeepZoomViewControl that changed its IsInteractivityEnabled.</param>
        /// <param name="e">Event data.</param>
        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back from the control rather than from e.NewValue. The two are
            // the same here, because the callback runs after the value is stored.
            IFWDeepZoomViewControl control = (IFWDeepZoomViewControl)d;
            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            bool newIsInteractivityEnabled = control.IsInteractivityEnabled;
            control.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// IsInteractivityEnabledProperty property changed handler.
        /// </summary>
        /// <param name="oldIsInteractivityEnabled">Old value that was changed.</param>
        /// <param name="newIsInteractivityEnabled">New value that changed.</param>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            // Hit testing on the image follows the flag. With it off, the image receives no touch,
            // so panning and zooming are blocked.
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.IsHitTestVisible = IsInteractivityEnabled;
            }
            if (newIsInteractivityEnabled == true)
            {
                if (m_refPARTManipulationFeedback != null)
                {
                    // Feedback runs only on a change to enabled, so disabling an image never plays
                    // it.
                    m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// The source of the decoration changed.
        /// Setting a new value.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="e">The event's arguments.</param>
        private void OnSourceChanged(object sender, IFWTreeEventArgs e)
        {
            // A new source re-runs the whole source logic, including the missing-file and
            // still-computing paths. The visual state is refreshed without a transition.
            ManageSource(DomainComponent);
            UpdateVisualStates(false);
        }

        #region Union impacting events

        /// <summary>
        /// The allow zoom of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        protected void OnAllowZoomChanged(object sender, IFWTreeEventArgs args)
        {
            // Handlers with a different argument shape are ignored silently. SecondParam carries
            // the new value.
            var refEventArgs = args as IFWTreeEventArgs<bool, bool>;
            if (refEventArgs == null)
            {
                return;
            }
            ManageAllowZoom(refEventArgs.SecondParam);
        }

        /// <summary>
        /// The min zoom of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        protected void OnMinZoomChanged(object sender, IFWTreeEventArgs args)
        {

            var refEventArgs = args as IFWTreeEventArgs<double, double>;
            if (refEventArgs == null)
            {

                return;
            }

            ManageMinZoom(refEventArgs.SecondParam);
        }

        /// <summary>
        /// The max zoom of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        protected void OnMaxZoomChanged(object sender, IFWTreeEventArgs args)
        {
            var refEventArgs = args as IFWTreeEventArgs<double, double>;
            if (refEventArgs == null)
            {

                return;
            }

            ManageMaxZoom(refEventArgs.SecondParam);
        }

        /// <summary>
        /// The zoom of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        private void OnZoomChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ManageZoom(args.NewValue);
        }

        /// <summary>
        /// The ShowCurtainShadows of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        private void OnAssetViewVMShowCurtainShadowsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageShowCurtainShadows(args.NewValue);
        }

        /// <summary>
        /// The InitialViewport of the asset view has changed.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        private void OnAssetViewVMInitialViewportChanged(object sender, IFWPropertyChangedEventArgs<Rect> args)
        {
            ManageInitialViewport(args.NewValue);
        }

        /// <summary>
        /// A containment relation changed
        /// </summary>
        /// <param name="sender">The containable being raising the event</param>
        /// <param name="args">Event arguments containing previous and new containment relation</param>
        protected void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.ContainerContentRelations> args)
        {
            // A change in the container relation is what grants or removes manipulation. The state
            // change is animated here but not on initial setup.
            UpdateManipulation(TypedInterface);
            UpdateVisualStates(true);
        }

        /// <summary>
        /// Handler of the event ViewportChangeRequested
        /// </summary>
        /// <param name="refSource">Raiser of the event</param>
        /// <param name="refArgs">Event args</param>
        protected void OnAssetViewVMViewportChangeRequested(IFWTreeViewModel refSource, IFWViewportChangeRequestedTreeEventArgs refArgs)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                // The requested rectangle is fitted uniformly into the control, so the aspect
                // ratio is kept and part of the rectangle may be letterboxed.
                m_refPARTMultiScaleImage.ApplyViewport(new Rect(refArgs.X, refArgs.Y, refArgs.Width, refArgs.Height), StretchDirection.Both, Stretch.Uniform);
            }
        }

        #endregion

        static IFWDeepZoomViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDeepZoomViewControl), new FrameworkPropertyMetadata(typeof(IFWDeepZoomViewControl)));
        }

        /// <summary>
        /// Handler of the event TypedInterfaceChanged
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void OnTypedInterfaceChanged(IFWDeepZoomViewVM refOldValue, IFWDeepZoomViewVM refNewValue)
        {
            // The base runs first. The template-part unbinding below must happen before the
            // rebinding, or each VM change would stack duplicate handlers on the image.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            // UnBind from Template changed by Event
            UnbindFromTemplateParts();

            // Detaching from the old VM stops a replaced VM from driving this control or keeping
            // it alive through its event lists.
            if (refOldValue != null)
            {
                // Unsubscribe
                refOldValue.AllowZoomChanged -= OnAllowZoomChanged;
                refOldValue.MinZoomChanged -= OnMinZoomChanged;
                refOldValue.MaxZoomChanged -= OnMaxZoomChanged;
                refOldValue.ZoomChanged -= OnZoomChanged;
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ShowCurtainShadowsChanged -= OnAssetViewVMShowCurtainShadowsChanged;
                refOldValue.InitialViewportChanged -= OnAssetViewVMInitialViewportChanged;
                refOldValue.ViewportChangeRequested -= OnAssetViewVMViewportChangeRequested;
            }

            if (refNewValue != null)
            {
                // Subcribe new notify event
                refNewValue.AllowZoomChanged += OnAllowZoomChanged;
                refNewValue.MinZoomChanged += OnMinZoomChanged;
                refNewValue.MaxZoomChanged += OnMaxZoomChanged;
                refNewValue.ZoomChanged += OnZoomChanged;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ShowCurtainShadowsChanged += OnAssetViewVMShowCurtainShadowsChanged;
                refNewValue.InitialViewportChanged += OnAssetViewVMInitialViewportChanged;
                refNewValue.ViewportChangeRequested += OnAssetViewVMViewportChangeRequested;

                // Bind to Template parts
                BindToTemplateParts();

                // The current VM values are pushed once after subscribing, because the change
                // events report only later changes.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// Handler of the event DomainComponentChanged
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void OnDomainComponentChanged(IIFWDeepZoomContract refOldValue, IIFWDeepZoomContract refNewValue)
        {
            if (refOldValue != null)
            {
                // The old component is detached before the base swaps DomainComponent, so the
                // handler never sees the outgoing component.
                refOldValue.SourceChanged -= OnSourceChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // The component is bound at this point
                refNewValue.SourceChanged += OnSourceChanged;
                // This runs after the base call so that DomainComponent and TypedInterface already
                // refer to the new values.
                ManageSource(refNewValue);
                UpdateManipulation(TypedInterface);
                UpdateVisualStates(false);
            }
            else
            {
                if (m_refPARTMultiScaleImage != null)
                {
                    // Clearing the source when the component goes away stops the image from
                    // showing the previous file.
                    m_refPARTMultiScaleImage.Source = null;
                }
            }
        }

        /// <summary>
        /// FinishLoading event of the Multiscale image.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="e">The event's arguments.</param>
        protected void OnPARTMultiScaleImageFinishLoading(object sender, EventArgs e)
        {
            if (DomainComponent != null)
            {

                // A finished load proves the file exists, so the media status is marked MUST_EXIST
                // and loading is cleared.
                if (DomainComponent is IFWMediaVM)
                {
                    (DomainComponent as IFWMediaVM).FileExistingStatus = SellaNex.Common.IFWFileExistingStatus.Existing;
                }
                DomainComponent.IsLoading = false;
            }
        }

        protected void OnPARTMultiScaleImageIsManipulatingChanged(object sender, RoutedEventArgs e)
        {
            TryNotifyViewportChanged();
        }

        /// <summary>
        /// Unbinds the control from the template parts instanciated inside the control template
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.FinishLoading -= OnPARTMultiScaleImageFinishLoading;
                m_refPARTMultiScaleImage.IsManipulatingChanged -= OnPARTMultiScaleImageIsManipulatingChanged;
                m_refPARTMultiScaleImage.ActualViewboxChanged -= OnPARTMultiScaleImageActualViewboxChanged;
                m_refPARTMultiScaleImage.SourceStateChanged -= OnPARTMultiScaleImageSourceStateChanged;
            }
        }
        /// <summary>
        /// Gets the template parts instanciated from the control style
        /// </summary>        
        protected override void GetTemplateParts()
        {
            m_refPARTMultiScaleImage = GetTemplateChild("PART_MultiScaleImage") as IFWMultiScaleImage;
            m_refPARTScrollIndicator = GetTemplateChild("PART_ScrollIndicator") as IFWStratoScrollIndicator;
            // This is a hard cast, unlike the two parts above. A PART_ManipulationFeedback of
            // another type throws here, while a missing one yields null.
            m_refPARTManipulationFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedback");
        }

        /// <summary>
        /// Clears the retrieved template parts
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTMultiScaleImage != null)
            {
                // The image is disposed as well as released, so a template reapplied later creates
                // a fresh one.
                m_refPARTMultiScaleImage.Dispose();
                m_refPARTMultiScaleImage = null;
            }
            m_refPARTScrollIndicator = null;
            m_refPARTManipulationFeedback = null;
        }

        /// <summary>
        /// Binds the control to the template parts instanciated inside the control template
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.FinishLoading += OnPARTMultiScaleImageFinishLoading;
                m_refPARTMultiScaleImage.IsManipulatingChanged += OnPARTMultiScaleImageIsManipulatingChanged;
                m_refPARTMultiScaleImage.ActualViewboxChanged += OnPARTMultiScaleImageActualViewboxChanged;
                m_refPARTMultiScaleImage.SourceStateChanged += OnPARTMultiScaleImageSourceStateChanged;
            }
        }

        protected void OnPARTMultiScaleImageActualViewboxChanged(object sender, RoutedEventArgs e)
        {
            TryNotifyViewportChanged();
        }

        /// <summary>
        /// Handler of the event SourceStateChanged of the PART_MultiScaleImage
        /// </summary>
        /// <param name="sender">Raiser of the event</param>
        /// <param name="args">Event args</param>
        protected void OnPARTMultiScaleImageSourceStateChanged(object sender, IFWGenericRoutedEventArgs<IFWAbstractStateVM, IFWAbstractStateVM> args)
        {
            if (TypedInterface == null)
            {
                return;
            }

            // Only the new state (SecondParam) is mirrored to the VM. A state of any other type
            // leaves the VM unchanged.
            if (args.SecondParam is IFWNominalStateVM)
            {
                TypedInterface.SwitchStateToNominal();
            }
            else if (args.SecondParam is IFWLoadingStateVM)
            {
                TypedInterface.SwitchStateToLoading();
            }
            else if (args.SecondParam is IFWErrorStateVM)
            {
                TypedInterface.SwitchStateToError((args.SecondParam as IFWErrorStateVM).ErrorMessage);
            }
        }

        /// <summary>
        /// Initialize the template part from the given asset view VM.
        /// </summary>
        /// <param name="refAssetViewVM">Given asset view VM</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDeepZoomViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

            // Manage the source
            if (refAssetViewVM.DomainComponent != null)
            {
                // A missing component leaves the current image source untouched. The zoom and
                // display settings are still applied.
                ManageSource(refAssetViewVM.DomainComponent);
            }

            // Manage the zoom
            ManageAllowZoom(refAssetViewVM.AllowZoom);
            // Min, max and current zoom are all handed to the image as given. No ordering or
            // clamping is done here.
            ManageMinZoom(refAssetViewVM.MinZoom);
            ManageMaxZoom(refAssetViewVM.MaxZoom);
            ManageShowCurtainShadows(refAssetViewVM.ShowCurtainShadows);
            ManageInitialViewport(refAssetViewVM.InitialViewport);

            // Update the manipulation
            UpdateManipulation(refAssetViewVM);
            UpdateVisualStates(false);
        }

        //**********************************************************************
        //
        // Manage methodes 
        //
        //**********************************************************************

        /// <summary>
        /// Manages the data context source setting the multi-scale source property.
        /// </summary>
        /// <param name="refDeepZoomDCVM">Given data context VM</param>
        private void ManageSource(IIFWDeepZoomContract refDeepZoomDCVM)
        {
            if (refDeepZoomDCVM == null || m_refPARTMultiScaleImage == null)
            {
                return;
            }

            // Changing the source start the loading process
            // Or show the Error if the file doesn't exist
            if (!refDeepZoomDCVM.IsFileSizeComputing)
            {
                try
                {
                    // Only MUST_EXIST binds the source. Any other status is shown as a
                    // missing-file error and the image is hidden.
                    if (refDeepZoomDCVM.FileExistingStatus == SellaNex.Common.IFWFileExistingStatus.Existing)
                    {
                        // Bind the source
                        m_refPARTMultiScaleImage.ImageSource = refDeepZoomDCVM.Source;
                        m_refPARTMultiScaleImage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (TypedInterface != null)
                        {
                            // Source is dereferenced here, so a null Source leads to the catch
                            // below, which reports the exception message instead.
                            TypedInterface.SwitchStateToError(
                                "The file " + refDeepZoomDCVM.Source.OriginalString + " doesn't exist");
                        }
                        m_refPARTMultiScaleImage.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    if (TypedInterface != null)
                    {
                        TypedInterface.SwitchStateToError(ex.Message);
                    }
                    m_refPARTMultiScaleImage.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Each call made while computing adds the handler again. The handler removes one
                // subscription per firing.
                refDeepZoomDCVM.IsFileSizeComputingChanged += OnDeepZoomDCVMIsFileSizeComputingChanged;
            }
        }

        /// <summary>
        /// DCVM changed its IsFileSizeComputing.
        /// </summary>
        /// <param name="sender">The source of the raised event.</param>
        /// <param name="args">The event's arguments.</param>
        protected void OnDeepZoomDCVMIsFileSizeComputingChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (DomainComponent == null)
            {
                return;
            }

            // The handler is removed from the current DomainComponent, which is not necessarily
            // the sender.
            DomainComponent.IsFileSizeComputingChanged -= OnDeepZoomDCVMIsFileSizeComputingChanged;

            ManageSource(DomainComponent);
        }

        /// <summary>
        /// Manages the zoom of the multi-scale image.
        /// </summary>
        /// <param name="allowZoom">The given value</param>
        private void ManageAllowZoom(bool allowZoom)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.IsZoomable = allowZoom;
            }
        }

        /// <summary>
        /// Manages the min zoom of the multi-scale image.
        /// </summary>
        /// <param name="minzoom">The given value</param>
        private void ManageMinZoom(double minzoom)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.MinZoom = minzoom;
            }
        }

        /// <summary>
        /// Manages the max zoom.
        /// </summary>
        /// <param name="maxzoom">The given value</param>
        private void ManageMaxZoom(double maxzoom)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.MaxZoom = maxzoom;
            }
        }

        /// <summary>
        /// Manages the zoom.
        /// </summary>
        /// <param name="zoom">The given value</param>
        private void ManageZoom(double zoom)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.Zoom = zoom;
            }
        }

        /// <summary>
        /// Manage the ShowCurtainShadows.
        /// </summary>        
        /// <param name="bShowShadow">True if the shadow indicator must be visible, false otherwise</param>
        protected void ManageShowCurtainShadows(bool bShowShadow)
        {
            if (m_refPARTScrollIndicator != null)
            {
                m_refPARTScrollIndicator.Visibility = (bShowShadow == true) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Manage the ViewPort.
        /// </summary>        
        /// <param name="rctViewport">Given view port</param>
        protected void ManageInitialViewport(Rect rctViewport)
        {
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.InitialViewport = rctViewport;
            }
        }

        /// <summary>
        /// Manages the manipulation.
        /// </summary>
        /// <param name="refAssetViewVM">Given asset view VM</param>
        private void UpdateManipulation(IFWDeepZoomViewVM refAssetViewVM)
        {
            // The default is false. With no VM, the flag property is left as is, but hit testing
            // is still switched off.
            bool bCanBeManipulated = false;

            if (refAssetViewVM != null)
            {
                // The asset can be manipulated if it is the target display element of the DisplayTarget
                if (refAssetViewVM.ContainerContentRelation == Containers.ContainerContentRelations.MANIPULATION_TARGET ||
                    refAssetViewVM.ContainerContentRelation == Containers.ContainerContentRelations.MALLEABLE_TARGET)
                {
                    bCanBeManipulated = true;
                }

                // Send the isInteractivityEnabled value
                SetIsInteractivityEnabled(bCanBeManipulated);
            }

            // Set the multi scale image hit test visible
            if (m_refPARTMultiScaleImage != null)
            {
                m_refPARTMultiScaleImage.IsHitTestVisible = bCanBeManipulated;
            }
        }

        /// <summary>
        /// Update the visual States of the control.
        /// </summary>
        /// <param name="bUseTransition">True for use transition when switching to state</param>
        protected void UpdateVisualStates(bool bUseTransition)
        {
            // The state is derived from the property, so UpdateManipulation must run first
            // whenever both are called.
            VisualStateManager.GoToState(this, IsInteractivityEnabled ? "Manipulable" : "NotManipulable", bUseTransition);
        }

        /**********************************************************************
         * 
         *  Push data context to bind data
         * 
         **********************************************************************/

        protected void TryNotifyViewportChanged()
        {
            // A viewport is reported only once the control is loaded and visible and the image has
            // come to rest. Intermediate frames of a gesture or animation are not reported. The
            // change of IsManipulating at the end of a gesture triggers the final report.
            if (TypedInterface != null && this.IsLoaded && this.IsVisible &&
                m_refPARTMultiScaleImage != null && !m_refPARTMultiScaleImage.IsManipulating && !m_refPARTMultiScaleImage.IsAnimating)
            {
                // Each component is compared with a tolerance helper, so small floating-point
                // drift does not raise a change. The first report happens as soon as the viewbox
                // differs from the default empty Rect.
                if (!IFWMathHelper.Equal(m_refPARTMultiScaleImage.ActualViewbox.X, m_refLastViewbox.X) ||
                    !IFWMathHelper.Equal(m_refPARTMultiScaleImage.ActualViewbox.Y, m_refLastViewbox.Y) ||
                    !IFWMathHelper.Equal(m_refPARTMultiScaleImage.ActualViewbox.Width, m_refLastViewbox.Width) ||
                    !IFWMathHelper.Equal(m_refPARTMultiScaleImage.ActualViewbox.Height, m_refLastViewbox.Height))
                {
                    // The last viewbox is stored before raising the event, so a handler that
                    // triggers another check sees the new value and does not report it twice.
                    m_refLastViewbox = new Rect(
                        m_refPARTMultiScaleImage.ActualViewbox.X,
                        m_refPARTMultiScaleImage.ActualViewbox.Y,
                        m_refPARTMultiScaleImage.ActualViewbox.Width,
                        m_refPARTMultiScaleImage.ActualViewbox.Height
                    );
                    TypedInterface.RaiseViewportChanged(
                        m_refPARTMultiScaleImage.ActualViewbox.X,
                        m_refPARTMultiScaleImage.ActualViewbox.Y,
                        m_refPARTMultiScaleImage.ActualViewbox.Width,
                        m_refPARTMultiScaleImage.ActualViewbox.Height
                    );
                }
            }
        }

        /// <summary>
        /// Release the resources
        /// </summary>
        public override void Dispose()
        {
            if (DomainComponent != null)
            {
                // This removes a handler that may still be pending from ManageSource, so the
                // component does not keep a disposed control alive.
                DomainComponent.IsFileSizeComputingChanged -= OnDeepZoomDCVMIsFileSizeComputingChanged;
            }

            base.Dispose();
        }
    }
}

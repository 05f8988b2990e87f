/*
 * Shows a thumbnailable component as an image, switching between three visual states: loading,
 * image shown, and failure panel. The attached component raises created, failed and invalidated
 * events; each handler marshals to the dispatcher and selects a state. A loading indicator comes
 * from the visual controls factory, which is resolved from the services locator. While loading,
 * the indicator is inserted into a Panel inside the template, and it is returned to the factory
 * when the control leaves the loading state. The view model's DomainComponent drives which
 * component is attached, and the view model is reference-counted while it is in use. Layout sizes
 * the control from the loaded image, or else from the component's declared thumbnail size, fitted
 * uniformly to the constraint.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Services;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    [TemplatePart(Name = "PART_Image", Type = typeof(IFWImageControl))]
    [TemplatePart(Name = "PART_Failer", Type = typeof(Panel))]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultThumbnailableViewVM))]
    public class IFWDefaultThumbnailableViewControl : IFWAbstractAssetViewControl<IFWDefaultThumbnailableViewVM, IIFWThumbnailable>
    {
        #region Fields

        /// <summary>
        /// A one-shot timer for the single delayed retry after an IOException; it exists only
        /// between scheduling and its tick.
        /// </summary>
        private Timer m_refRetryTimer;

        protected IFWImageControl m_refPARTImage = null;

        protected Panel m_refPARTFailer = null;

        /// <summary>
        /// Resolved from the services locator; it stays null when no factory is registered, and
        /// then no loading indicator is requested.
        /// </summary>
        protected IIFWVisualControlsFactory m_refVisualControlsFactory = null;

        /// <summary>
        /// The indicator currently shown; write it only through InternalLoadingIndicator, so
        /// registration and release stay paired.
        /// </summary>
        protected IIFWLoadingIndicator m_refInternalLoadingIndicator = null;

        #endregion Fields

        #region Properties
        public IIFWLoadingIndicator InternalLoadingIndicator
        {
            get
            {
                return m_refInternalLoadingIndicator;
            }
            set
            {
                // The old value is captured before the swap, so the change handler can detach and
                // release it; assigning the same instance does nothing.
                IIFWLoadingIndicator refOldValue = m_refInternalLoadingIndicator;
                if (m_refInternalLoadingIndicator != value)
                {
                    m_refInternalLoadingIndicator = value;
                    HandleInternalLoadingIndicatorChanged(refOldValue, m_refInternalLoadingIndicator);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The old indicator is removed from its parent Panel, then handed back to the factory that
        /// produced it; the new one is set to indeterminate and inserted.
        /// </summary>
        protected virtual void HandleInternalLoadingIndicatorChanged(IIFWLoadingIndicator refOldValue, IIFWLoadingIndicator refNewValue)
        {
            if(refOldValue != null)
            {
                UnregisterLoadingIndicator(refOldValue);
                if (m_refVisualControlsFactory != null)
                {
                    m_refVisualControlsFactory.ReleaseLoadingIndicator(refOldValue);
                }
            }
            if(refNewValue != null)
            {
                refNewValue.HasProgress = false;
                RegisterLoadingIndicator(refNewValue);
            }
        }

		static IFWDefaultThumbnailableViewControl()
        {
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultThumbnailableViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultThumbnailableViewControl)));
        }

        public IFWDefaultThumbnailableViewControl()
        {
            // Turns off a flag inherited from the base control; this control reports size from the
            // image's SizeChanged instead.
            m_bHasToUpdateViewVMSizeWhenResizeControl = false;
            // The indicator is registered again on Loaded, because a Panel inside the template may
            // not have existed when it was first requested.
            Loaded += OnLoaded;
        }

        protected override void OnServicesLocatorChanged(ServicesLocator.Interfaces.IIFWServicesLocator oldServicesLocator, ServicesLocator.Interfaces.IIFWServicesLocator newServicesLocator)
        {
            // The factory is cleared first, so a new locator without one leaves none behind.
            m_refVisualControlsFactory = null;

            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
            if (newServicesLocator != null && newServicesLocator.HasServiceForInterface<IIFWVisualControlsFactory>())
            {
                m_refVisualControlsFactory = newServicesLocator.Resolve<IIFWVisualControlsFactory>();
            }

            // The state is re-evaluated because a loading indicator can only be requested once a
            // factory exists.
            UpdateStateChild();
        }

        protected override void GetTemplateParts()
        {
            // Hard casts: a missing part yields null, but a part of the wrong type throws
            // InvalidCastException.
            m_refPARTImage = (IFWImageControl)GetTemplateChild("PART_Image");
            m_refPARTFailer = (Panel)GetTemplateChild("PART_Failer");

            // A leftover PART_Loader is hidden, made non-hit-testable and collapsed so it cannot
            // overlap the factory indicator, and its presence is logged at debug level.
            if (GetTemplateChild("PART_Loader") is FrameworkElement refPARTLoader)
            {
                refPARTLoader.Opacity = 0d;
                refPARTLoader.IsHitTestVisible = false;
                refPARTLoader.Visibility = Visibility.Collapsed;

                if (ServicesLocator != null)
                {
                    IFWLoggerHelper.WriteDebugEntry(
                        ServicesLocator,
                        "[Obsolete]IFWDefaultThumbnailableViewControl shouldn't have 'PART_Loader' anymore.",
                        IFWLogPriority.Medium);
                }
            }
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTImage = null;
            m_refPARTFailer = null;
        }

        protected override void BindToTemplateParts()
        {
            if (m_refPARTImage != null)
            {
                // Each image resize is reported to the view model through OnPARTImageSizeChanged.
                m_refPARTImage.SizeChanged += OnPARTImageSizeChanged;
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTImage != null)
            {
                m_refPARTImage.SizeChanged -= OnPARTImageSizeChanged;
            }
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultThumbnailableViewVM refAssetViewVM)
        {
            UpdateStateChild();
        }

        /// <summary>
        /// With no component attached, nothing changes; the failure state is never chosen here and
        /// is reached only through ThumbnailFailed.
        /// </summary>
        protected virtual void UpdateStateChild()
        {
            if (DomainComponent != null)
            {
                if (DomainComponent.IsThumbnailCreated)
                {
                    SwitchToNominalState();
                }
                else
                {
                    SwitchToLoadingState();
                }
            }
        }

        protected virtual void SwitchToLoadingState()
        {
            if (m_refPARTFailer != null)
            {
                m_refPARTFailer.Visibility = Visibility.Collapsed;
            }
            // An indicator is requested only if none is held, so repeated calls do not stack
            // indicators.
            if (null != m_refVisualControlsFactory && InternalLoadingIndicator == null)
            {
                InternalLoadingIndicator = m_refVisualControlsFactory.RequestLoadingIndicator();
            }
            if (m_refPARTImage != null)
            {
                // The image is hidden with opacity 0 rather than collapsed, so it keeps its place
                // in the layout but cannot receive input.
                m_refPARTImage.Opacity = 0;
                m_refPARTImage.IsHitTestVisible = false;
            }
        }

        protected virtual void SwitchToErrorState()
        {
            // Assigning null unregisters and releases the current indicator through the property
            // setter.
            InternalLoadingIndicator = null;
            if (m_refPARTFailer != null)
            {
                m_refPARTFailer.Visibility = Visibility.Visible;
            }
            if (m_refPARTImage != null)
            {
                m_refPARTImage.Opacity = 0;
                m_refPARTImage.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// retryOnIOException allows one delayed retry: the timer tick calls back with false, so a
        /// second IOException does not schedule another.
        /// </summary>
        protected virtual void SwitchToNominalState(bool retryOnIOException = true)
        {
            InternalLoadingIndicator = null;
            if (m_refPARTFailer != null)
            {
                m_refPARTFailer.Visibility = Visibility.Collapsed;
            }
            if (m_refPARTImage != null)
            {
                if(DomainComponent != null && DomainComponent.Thumbnail != null)
                {
                    try
                    { 
                        m_refPARTImage.SourceUri = DomainComponent.Thumbnail;
                    }
                    catch (IOException)
                    {
                        // Happens when the file remains locked after thumbnail creation success.
                        // We delay 1 second this couple instructions, and try again.
                        if (retryOnIOException)
                        {
                            // AutoReset false makes the timer fire once, 1000 ms after Start.
                            m_refRetryTimer = new Timer { Interval = 1000 };
                            m_refRetryTimer.Elapsed += OnRetryTimerTick;
                            m_refRetryTimer.AutoReset = false;
                            m_refRetryTimer.Start();
                        }
                    }
                    catch (Exception e)
                    {
                        if (ServicesLocator != null)
                        {
                            // Errors other than IOException are only logged as warnings; the image
                            // is still made visible below.
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWDefaultThumbnailableViewControl: " + e.Message, IFWLogPriority.Low);
                        }
                    }
                }
                // The image becomes visible even when loading the source failed.
                m_refPARTImage.Opacity = 1;
                m_refPARTImage.IsHitTestVisible = true;
            }
        }

        protected override void OnDomainComponentChanged(IIFWThumbnailable refOldValue, IIFWThumbnailable refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ThumbnailCreated -= OnThumbnailCreated;
                refOldValue.ThumbnailFailed -= OnThumbnailFailed;
                refOldValue.ThumbnailInvalidated -= OnThumbnailInvalidated;
            }

            // Handlers are detached before the base switch and attached after it, so only the
            // current component can drive the state.
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.ThumbnailCreated += OnThumbnailCreated;
                refNewValue.ThumbnailFailed += OnThumbnailFailed;
                refNewValue.ThumbnailInvalidated += OnThumbnailInvalidated;
                // Thumbnail creation is requested for every new component, and the state is then
                // chosen from IsThumbnailCreated.
                refNewValue.CreateThumb();

                UpdateStateChild();
            }
        }

        /// <summary>
        /// This override handles the switch itself: the old view model loses its component and a
        /// reference, and the new one gains a reference before its DomainComponent is attached and
        /// followed.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultThumbnailableViewVM refOldValue, IFWDefaultThumbnailableViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                SetDomainComponent(null);
                refOldValue.DomainComponentChanged -= OnInterfaceDomainComponentChanged;
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                SetDomainComponent(refNewValue.DomainComponent);
                refNewValue.DomainComponentChanged += OnInterfaceDomainComponentChanged;
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        public override void Dispose()
        {
            // Releases the indicator to the factory; detaching Elapsed stops a pending retry from
            // reaching SwitchToNominalState.
            InternalLoadingIndicator = null;
            Loaded -= OnLoaded;
            if(m_refRetryTimer != null)
            {
                m_refRetryTimer.Elapsed -= OnRetryTimerTick;
            }

            if (m_refPARTImage != null)
            {
                m_refPARTImage.Dispose();
            }

            base.Dispose();
        }

        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // The constraint is the fallback size when neither the image nor the component gives
            // usable dimensions.
            Size refNewSize = new Size(refConstraintSize.Width, refConstraintSize.Height);
            double dWidth = 0;
            double dHeight = 0;

            // A loaded image source takes priority; otherwise the component's declared thumbnail
            // width and height are used.
            if (m_refPARTImage != null && m_refPARTImage.Source != null)
            {
                dWidth = m_refPARTImage.Source.Width;
                dHeight = m_refPARTImage.Source.Height;
            }

            else if (DomainComponent != null)
            {
                dWidth = DomainComponent.ThumbnailWidth;
                dHeight = DomainComponent.ThumbnailHeight;
            }

            if (IFWMathHelper.IsPositiveNumeric(dWidth) 
                && IFWMathHelper.IsPositiveNumeric(dHeight))
            {
                // The natural size is multiplied by the ratio per axis; for example, a 400×300
                // thumbnail with a ratio of 0.5 by 0.5 gives 200×150.
                Size refUniformScalingRatio = IFWVisualHelper.ComputeUniformRatio(new Size(dWidth, dHeight), refNewSize);
                refNewSize = new Size(dWidth * refUniformScalingRatio.Width, dHeight * refUniformScalingRatio.Height);
            }

            // A dimension that fails IsValidNumeric falls back to the natural width or height
            // found above.
            if (!IFWMathHelper.IsValidNumeric(refNewSize.Height))
            {
                refNewSize.Height = dHeight;
            }

            if (!IFWMathHelper.IsValidNumeric(refNewSize.Width))
            {
                refNewSize.Width = dWidth;
            }

            if (VisualChildrenCount > 0 && (GetVisualChild(0) is UIElement refVisualChild))
            {
                refVisualChild.Measure(refNewSize);

                // Once an image is loaded, the child's own desired size wins over the computed
                // fit.
                if (m_refPARTImage != null && m_refPARTImage.Source != null)
                {
                    // Adapt view component size, using actual image desiredSize.
                    return refVisualChild.DesiredSize;
                }
            }

            return refNewSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0 && (GetVisualChild(0) is UIElement refVisualChild))
            {
                // The child is placed at the origin at its desired size, and that size, not
                // arrangeBounds, is reported as the final size.
                refVisualChild.Arrange(new Rect(0, 0, refVisualChild.DesiredSize.Width, refVisualChild.DesiredSize.Height));
                return refVisualChild.DesiredSize;
            }
            return arrangeBounds;
        }

        protected virtual void RegisterLoadingIndicator(IIFWLoadingIndicator refLoadingIndicator)
        {
            if (refLoadingIndicator != null)
            {
                // An indicator that already has a Panel parent is left where it is, so registering
                // twice does not add it twice.
                Panel refParent = IFWVisualHelper.GetParentObject(refLoadingIndicator as FrameworkElement) as Panel;
                if(refParent == null)
                {
                    refParent = IFWVisualHelper.FindDescendants<Panel>(this);
                    if (refParent != null && refLoadingIndicator is UIElement)
                    {
                        // Only a UIElement can be added; an indicator of another type is never
                        // inserted.
                        refParent.Children.Add(refLoadingIndicator as UIElement);
                    }
                }
            }
        }

        protected virtual void UnregisterLoadingIndicator(IIFWLoadingIndicator refLoadingIndicator)
        {
            if (refLoadingIndicator != null)
            {
                // The indicator is removed only when its parent is a Panel.
                Panel refParent = IFWVisualHelper.GetParentObject(refLoadingIndicator as FrameworkElement) as Panel;
                if (refParent != null)
                {
                    refParent.Children.Remove(refLoadingIndicator as UIElement);
                }
            }
        }

        private void OnInterfaceDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<IIFWThumbnailable> e)
        {
            // The view model's new DomainComponent replaces the attached one.
            SetDomainComponent(e.NewValue);
        }

        protected void OnPARTImageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TypedInterface != null && m_refPARTImage != null)
            {
                // The image's rendered size, not the control's, is what the view model receives.
                TypedInterface.UpdateSize(m_refPARTImage.ActualWidth, m_refPARTImage.ActualHeight);
            }
        }
        protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if(InternalLoadingIndicator != null)
            {
                // This catches an indicator that could not be inserted earlier because no Panel
                // descendant was found yet.
                RegisterLoadingIndicator(InternalLoadingIndicator);
            }
        }

        private void OnThumbnailCreated(object sender, IFWThumbnailGenerationInfos e)
        {
            // BeginInvoke queues the state change on the UI thread, because the event may come
            // from another thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SwitchToNominalState();
            }));
        }

        private void OnRetryTimerTick(object sender, ElapsedEventArgs e)
        {
            // The field is cleared before dispatching, so Dispose finds no timer to detach.
            m_refRetryTimer.Elapsed -= OnRetryTimerTick;
            m_refRetryTimer = null;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SwitchToNominalState(false);
            }));
        }

        private void OnThumbnailFailed(object sender, IFWThumbnailGenerationInfos e)
        {
            // Failure is queued on the UI thread too, and it also releases any loading indicator.
            this.Dispatcher.BeginInvoke(new Action(SwitchToErrorState));
        }

        protected virtual void OnThumbnailInvalidated(object sender, EventArgs e)
        {
            // The state is left as it is; the next Created or Failed event from the new generation
            // updates it.
            if (DomainComponent != null)
            {
                DomainComponent.CreateThumb();
            }
        }
        #endregion
    }
}

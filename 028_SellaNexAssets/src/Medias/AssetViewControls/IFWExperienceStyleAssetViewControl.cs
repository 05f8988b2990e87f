/*
 * Fetches the named parts of its control template and styles them from two view models: the asset
 * view model, which drives the export tool button, the four control bars and the volume
 * controller, and a pinnable container view model, which drives the close, minimize, maximize and
 * pin buttons. The container view model is not set directly; it is found through the asset view
 * model's parent visual whenever the asset view model changes. Each style setting is pushed once
 * when the template parts are initialized and again whenever the matching view model raises its
 * change event. The change handlers pass the new value to an Update method that skips any part the
 * template did not supply. Update calls only have an effect after GetTemplateParts has filled the
 * fields, and ClearTemplateParts detaches the click handlers before dropping the references.
 * Play/Pause and Refresh/StopLoading are pairs of buttons whose visibility is swapped locally when
 * either one is clicked.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;

using SellaNex;
using SellaNex.Common;
using SellaNex.Input;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    // Links this control to the IFWExperienceStyleAssetViewVM interface. Each TemplatePart entry
    // names a part that GetTemplateParts looks up by the same string and casts to the listed type.
    [IFWViewControlDefinition(InterfaceType = typeof(IFWExperienceStyleAssetViewVM))]

    [TemplatePart(Name = "PART_NavigationControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_ForwardButton", Type = typeof(IFWStratoButtonsBarImageButton))]
    [TemplatePart(Name = "PART_btnStopLoading", Type = typeof(IFWStratoButtonsBarImageButton))]
    [TemplatePart(Name = "PART_btnMinimize", Type = typeof(IFWStratoImageButton))]
    [TemplatePart(Name = "PART_btnClose", Type = typeof(IFWStratoImageButton))]
    [TemplatePart(Name = "PART_btnPinUnpin", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWStratoButtonsBarImageButton))] 
    [TemplatePart(Name = "PART_btnPause", Type = typeof(IFWStratoButtonsBarImageButton))]
    [TemplatePart(Name = "PART_VideoControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_btnRefresh", Type = typeof(IFWStratoButtonsBarImageButton))]
    [TemplatePart(Name = "PART_btnMaximizeUnmaximize", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_WebBrowserControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_3DModelControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_btnExport", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_btnExport", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_VolumeController", Type = typeof(IFWPopupVolumeController))]

    public class IFWExperienceStyleAssetViewControl : IFWAbstractAssetViewControl<IFWExperienceStyleAssetViewVM, IIFWExperienceStyleAssetContract>
    {
        #region Declarations

        /// <summary>
        /// Display buttons. Their corner radius, flat look and shadow come from the pinnable
        /// container view model's DisplayButtons settings, not from the asset view model.
        /// </summary>
        public IFWStratoImageButton m_refPARTCloseButton;
        protected IFWStratoImageButton m_refPARTMinimizeButton;
        protected IFWStratoToggleImageButton m_refPARTMaximizeUnmaximizeButton;
        protected IFWStratoToggleImageButton m_refPARTPinUnpinButton;

        /// <summary>
        /// Play and Pause are shown one at a time. GetTemplateParts hides Pause, and each click
        /// handler swaps the two.
        /// </summary>
        protected IFWStratoButtonsBarImageButton m_refPARTPlayButton;
        protected IFWStratoButtonsBarImageButton m_refPARTPauseButton;
        protected IFWStratoButtonsBar m_refPARTVideoControlsBar;

        /// <summary>
        /// Navigation and web browser parts. The export button takes the asset view model's
        /// ToolButtons settings, while the bars take its Controls settings. Refresh and StopLoading
        /// form a pair whose visibility is swapped on click.
        /// </summary>
        public IFWStratoButtonsBar m_refPARTNavigationControlsBar;
        protected IFWStratoButtonsBarImageButton m_refPARTForwardButton;
        protected IFWStratoToggleImageButton m_refPARTExportButton;
        protected IFWStratoButtonsBarImageButton m_refPARTRefreshButton;
        protected IFWStratoButtonsBarImageButton m_refPARTStopLoadingButton;
        protected IFWStratoButtonsBar m_refPARTWebBrowserControlsBar;

        /// <summary>
        /// Styled with the same Controls settings as the other bars.
        /// </summary>
        protected IFWStratoButtonsBar m_refPART3DModelControlsBar;

        /// <summary>
        /// Gets the Controls radius, flat and shadow settings, as the bars do. It is also the only
        /// part that receives the fill and outline colors and the volume level icon list.
        /// </summary>
        protected IFWPopupVolumeController m_refPARTVolumeController;
        #endregion
        
        #region Properties


        /// <summary>
        /// Container view model that supplies the display button style. OnTypedInterfaceChanged
        /// sets it from the asset view model's parent visual. Every change moves the DisplayButtons
        /// event subscriptions from the old container to the new one.
        /// </summary>
        public IFWPinnableScatterViewContainerVM PinnableContainerInterface
        {
            get { return (IFWPinnableScatterViewContainerVM)GetValue(PinnableContainerInterfaceProperty); }
            set { SetValue(PinnableContainerInterfaceProperty, value); }
        }
        /// <summary>
        /// Registered with a default of null and a change callback, so any assignment or binding
        /// update that changes the value runs the subscription swap.
        /// </summary>
        public static readonly DependencyProperty PinnableContainerInterfaceProperty =
                    DependencyProperty.Register("PinnableContainerInterface",
                                                typeof(IFWPinnableScatterViewContainerVM),
                                                typeof(IFWExperienceStyleAssetViewControl),
                                                new FrameworkPropertyMetadata(
                                                    null, OnPinnableContainerInterfaceChanged));

        /// <summary>
        /// Static dependency property callback. It recovers the control instance from d and
        /// forwards both values to the instance overload.
        /// </summary>
        private static void OnPinnableContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWExperienceStyleAssetViewControl) d;
            IFWPinnableScatterViewContainerVM oldValue = (IFWPinnableScatterViewContainerVM) e.OldValue;
            // Reads the value back through the property, which returns the value just stored,
            // rather than using e.NewValue.
            IFWPinnableScatterViewContainerVM newValue = control.PinnableContainerInterface;
            control.OnPinnableContainerInterfaceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Detaching from the old container first keeps its later changes from restyling this
        /// control's buttons. The three Update calls push the new container's current values,
        /// because its events only report later changes. If the template parts have not been
        /// fetched yet, these calls do nothing because each one checks for null. In that case
        /// InitializeTemplatePartsFromAssetViewVM applies the same values again once the parts
        /// exist.
        /// </summary>
        protected void OnPinnableContainerInterfaceChanged(IFWPinnableScatterViewContainerVM refOldValue, IFWPinnableScatterViewContainerVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DisplayButtonsRadiusChanged -= OnContainerVMDisplayButtonsRadiusChanged;
                refOldValue.DisplayButtonsFlatChanged -= OnContainerVMDisplayButtonsFlatChanged;
                refOldValue.DisplayButtonsShadowChanged -= OnContainerVMDisplayButtonsShadowChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.DisplayButtonsRadiusChanged += OnContainerVMDisplayButtonsRadiusChanged;
                refNewValue.DisplayButtonsFlatChanged += OnContainerVMDisplayButtonsFlatChanged;
                refNewValue.DisplayButtonsShadowChanged += OnContainerVMDisplayButtonsShadowChanged;

                UpdateDisplayButtonsRadius(refNewValue.DisplayButtonsRadius);
                UpdateDisplayButtonsFlat(refNewValue.DisplayButtonsFlat);
                UpdateDisplayButtonsShadow(refNewValue.DisplayButtonsShadow);
            }
        }
        #endregion 

        #region Constructors
        static IFWExperienceStyleAssetViewControl()
        {
            // Makes WPF look up the default style keyed by this exact type, rather than the base
            // class style, so the template that supplies the PART_ elements is found.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWExperienceStyleAssetViewControl),
                new FrameworkPropertyMetadata(typeof(IFWExperienceStyleAssetViewControl)));
        }
        #endregion 

        #region ViewControl methodes

        /// <summary>
        /// Applies every current setting to freshly fetched parts. The asset view model settings
        /// are applied only when refAssetViewVM is non-null, but the container's display button
        /// settings are applied whenever PinnableContainerInterface is set, even if refAssetViewVM
        /// is null.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWExperienceStyleAssetViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                UpdateToolButtonsRadius(refAssetViewVM.ToolButtonsRadius);
                UpdateToolButtonsFlat(refAssetViewVM.ToolButtonsFlat);
                UpdateToolButtonsShadow(refAssetViewVM.ToolButtonsShadow);

                UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                UpdateControlsShadow(refAssetViewVM.ControlsShadow);

                UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);

                // Rebuilds the volume level list from TypedInterface, not from refAssetViewVM, and
                // returns early if either TypedInterface or the volume controller part is missing.
                UpdateVolumeControllerIcons();
            }

            // Needed because the container may have been assigned before the parts existed. In
            // that case the Update calls in OnPinnableContainerInterfaceChanged had nothing to
            // style.
            if (PinnableContainerInterface != null)
            {
                UpdateDisplayButtonsFlat(PinnableContainerInterface.DisplayButtonsFlat);
                UpdateDisplayButtonsRadius(PinnableContainerInterface.DisplayButtonsRadius);
                UpdateDisplayButtonsShadow(PinnableContainerInterface.DisplayButtonsShadow);
            }
        }

        /// <summary>
        /// Left empty. The click handlers are attached in GetTemplateParts and detached in
        /// ClearTemplateParts instead.
        /// </summary>
        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        /// <summary>
        /// GetTemplateChild returns null for a part the template lacks, and every later use checks
        /// for null. A part that exists with a different type makes the explicit cast throw
        /// InvalidCastException.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTCloseButton = (IFWStratoImageButton) GetTemplateChild("PART_btnClose");

            m_refPARTMinimizeButton = (IFWStratoImageButton)GetTemplateChild("PART_btnMinimize");

            m_refPARTMaximizeUnmaximizeButton = (IFWStratoToggleImageButton)GetTemplateChild("PART_btnMaximizeUnmaximize");

            m_refPARTPinUnpinButton = (IFWStratoToggleImageButton)GetTemplateChild("PART_btnPinUnpin");

            m_refPARTExportButton = (IFWStratoToggleImageButton) GetTemplateChild("PART_btnExport");

            m_refPARTPlayButton = (IFWStratoButtonsBarImageButton)GetTemplateChild("PART_btnPlay");

            m_refPARTPauseButton = (IFWStratoButtonsBarImageButton)GetTemplateChild("PART_btnPause");

            m_refPARTVideoControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_VideoControlsBar");

            m_refPARTRefreshButton = (IFWStratoButtonsBarImageButton)GetTemplateChild("PART_btnRefresh");

            m_refPARTStopLoadingButton = (IFWStratoButtonsBarImageButton)GetTemplateChild("PART_btnStopLoading");

            m_refPARTWebBrowserControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_WebBrowserControlsBar");

            m_refPARTNavigationControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_NavigationControlsBar");

            m_refPARTForwardButton = (IFWStratoButtonsBarImageButton)GetTemplateChild("PART_ForwardButton");

            m_refPART3DModelControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_3DModelControlsBar");

            m_refPARTVolumeController = (IFWPopupVolumeController)GetTemplateChild("PART_VolumeController");

            // Only these four buttons get click handlers here. The other parts are only styled by
            // this class.
            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click += this.m_refPARTPlayButton_Click;
            }
            if (m_refPARTPauseButton != null)
            {
                // Pause starts collapsed so that only Play shows until the first click.
                m_refPARTPauseButton.Visibility = Visibility.Collapsed;

                m_refPARTPauseButton.Click += this.m_refPARTPauseButton_Click;
            }
            if (m_refPARTRefreshButton != null)
            {
                m_refPARTRefreshButton.Click += this.m_refPARTRefreshButton_Click;
            }
            if (m_refPARTStopLoadingButton != null)
            {
                // StopLoading starts collapsed, so Refresh is the button shown first.
                m_refPARTStopLoadingButton.Visibility = Visibility.Collapsed;

                m_refPARTStopLoadingButton.Click += this.m_refPARTStopLoadingButton_Click;
            }
        }

        /// <summary>
        /// Each handler is removed before its field is nulled; once the reference is gone, -= can
        /// no longer reach that button. Without this, buttons from a replaced template would keep
        /// calling into this control.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click -= this.m_refPARTPlayButton_Click;
            }
            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Click -= this.m_refPARTPauseButton_Click;
            }
            if(m_refPARTRefreshButton != null)
            {
                m_refPARTRefreshButton.Click -= this.m_refPARTRefreshButton_Click;
            }
            if (m_refPARTStopLoadingButton != null)
            {
                m_refPARTStopLoadingButton.Click -= this.m_refPARTStopLoadingButton_Click;
            }

            m_refPARTCloseButton = null;

            m_refPARTMinimizeButton = null;

            m_refPARTMaximizeUnmaximizeButton = null;

            m_refPARTPinUnpinButton = null;

            m_refPARTExportButton = null;

            m_refPARTPlayButton = null;

            m_refPARTPauseButton = null;

            m_refPARTVideoControlsBar = null;
            
            m_refPARTRefreshButton = null;

            m_refPARTStopLoadingButton = null;

            m_refPARTWebBrowserControlsBar = null;

            m_refPARTNavigationControlsBar = null;

            m_refPARTForwardButton = null;

            m_refPART3DModelControlsBar = null; m_refPARTVolumeController = null;
        }

        /// <summary>
        /// The base class handles its own bookkeeping first. Then the style event subscriptions
        /// move from the old asset view model to the new one, following the same detach-then-attach
        /// pattern as the container property.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWExperienceStyleAssetViewVM refOldValue, IFWExperienceStyleAssetViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.ToolButtonsRadiusChanged -= OnAssetViewVMToolButtonsRadiusChanged;
                refOldValue.ToolButtonsFlatChanged -= OnAssetViewVMToolButtonsFlatChanged;
                refOldValue.ToolButtonsShadowChanged -= OnAssetViewVMToolButtonsShadowChanged;

                refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;

                refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;

                refOldValue.MuteIconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel1IconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel2IconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel3IconChanged -= OnVolumeIconsChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ToolButtonsRadiusChanged += OnAssetViewVMToolButtonsRadiusChanged;
                refNewValue.ToolButtonsFlatChanged += OnAssetViewVMToolButtonsFlatChanged;
                refNewValue.ToolButtonsShadowChanged += OnAssetViewVMToolButtonsShadowChanged;

                refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;

                refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                // The container is used only when the parent visual is an IFWContainableVisualVM
                // whose ContainerInterface is an IFWPinnableScatterViewContainerVM. Any other
                // parent sets the property to null, and its callback then detaches from the
                // previous container.
                if (refNewValue.ParentVisual is IFWContainableVisualVM && (refNewValue.ParentVisual as IFWContainableVisualVM).ContainerInterface is IFWPinnableScatterViewContainerVM)
                {
                    PinnableContainerInterface = (refNewValue.ParentVisual as IFWContainableVisualVM).ContainerInterface as IFWPinnableScatterViewContainerVM;
                }
                else
                {
                    PinnableContainerInterface = null;
                }

                // All four icon events share one handler, because a change to any icon can shift
                // the volume ranges of its neighbours, so the whole list is rebuilt.
                refNewValue.MuteIconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel1IconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel2IconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel3IconChanged += OnVolumeIconsChanged;
            }
        }

        #endregion


        #region Events Management

        // PART_btnPlay: ButtonBase.Click  => PART_btnPlay: Visibility = Collapsed, PART_btnPause: Visibility = Visible
        void m_refPARTPlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Only visibility changes in this handler. The null checks cover a template without
            // one of the pair, or a click arriving after ClearTemplateParts.
            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Visibility = Visibility.Collapsed;
            }
            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Visibility = Visibility.Visible;
            }
        }

        // PART_btnPause: ButtonBase.Click  => PART_btnPlay: Visibility = Visible, PART_btnPause: Visibility = Collapsed
        void m_refPARTPauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Reverses the Play click, leaving Play as the single visible button of the pair.
            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Visibility = Visibility.Visible;
            }
            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Visibility = Visibility.Collapsed;
            }
        }

        // PART_btnRefresh: ButtonBase.Click  => PART_btnRefresh: Visibility = Collapsed, PART_btnStopLoading: Visibility = Visible
        void m_refPARTRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Same visibility swap as Play/Pause, applied to the Refresh and StopLoading pair.
            if (m_refPARTRefreshButton != null)
            {
                m_refPARTRefreshButton.Visibility = Visibility.Collapsed;
            }
            if (m_refPARTStopLoadingButton != null)
            {
                m_refPARTStopLoadingButton.Visibility = Visibility.Visible;
            }
        }

        // PART_btnStopLoading: ButtonBase.Click  => PART_btnRefresh: Visibility = Visible, PART_btnStopLoading: Visibility = Collapsed
        void m_refPARTStopLoadingButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores Refresh as the single visible button of its pair.
            if (m_refPARTRefreshButton != null)
            {
                m_refPARTRefreshButton.Visibility = Visibility.Visible;
            }
            if (m_refPARTStopLoadingButton != null)
            {
                m_refPARTStopLoadingButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This handler and the ones below pass args.NewValue straight to the matching Update
        /// method. They run only while subscribed to the current asset view model or container.
        /// </summary>
        private void OnAssetViewVMToolButtonsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateToolButtonsFlat(args.NewValue);
        }

        private void OnAssetViewVMToolButtonsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateToolButtonsRadius(args.NewValue);
        }

        private void OnAssetViewVMToolButtonsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateToolButtonsShadow(args.NewValue);
        }

        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// The argument is ignored, since the full icon list is rebuilt from TypedInterface
        /// whichever icon changed.
        /// </summary>
        void OnVolumeIconsChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            UpdateVolumeControllerIcons();
        }

        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        /// <summary>
        /// Container handlers, subscribed in OnPinnableContainerInterfaceChanged, which restyle the
        /// four display buttons.
        /// </summary>
        private void OnContainerVMDisplayButtonsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDisplayButtonsShadow(args.NewValue);
        }

        private void OnContainerVMDisplayButtonsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDisplayButtonsFlat(args.NewValue);
        }

        private void OnContainerVMDisplayButtonsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateDisplayButtonsRadius(args.NewValue);
        }
        #endregion 







        #region methods

        /// <summary>
        /// The ToolButtons settings reach only the export button.
        /// </summary>
        protected void UpdateToolButtonsRadius(double radius)
        {
            if (m_refPARTExportButton != null)
            {
                m_refPARTExportButton.CornerRadius = radius;
            } 
        }

        /// <summary>
        /// Flat turns off both volume layers. For example, bToolButtonsFlat true sets
        /// IsVolume1Visible and IsVolume2Visible to false, and false sets both to true.
        /// </summary>
        protected void UpdateToolButtonsFlat(bool bToolButtonsFlat)
        {
            if (m_refPARTExportButton != null)
            {
                m_refPARTExportButton.IsVolume1Visible = !bToolButtonsFlat;
                m_refPARTExportButton.IsVolume2Visible = !bToolButtonsFlat;
            }
        }

        protected void UpdateToolButtonsShadow(bool bToolButtonsShadow)
        {
            if (m_refPARTExportButton != null)
            {
                m_refPARTExportButton.IsShadowVisible = bToolButtonsShadow;
            }
        }

        /// <summary>
        /// The Controls settings go to the four button bars and the volume controller. Absent parts
        /// are skipped one by one, so a template holding only some of them still gets styled.
        /// </summary>
        protected void UpdateControlsRadius(double radius)
        {
            if (m_refPARTVideoControlsBar != null)
            {
                m_refPARTVideoControlsBar.CornerRadius = radius;
            }
            if (m_refPARTWebBrowserControlsBar != null)
            {
                m_refPARTWebBrowserControlsBar.CornerRadius = radius;
            }
            if (m_refPARTNavigationControlsBar != null)
            {
                m_refPARTNavigationControlsBar.CornerRadius = radius;
            }
            if (m_refPART3DModelControlsBar != null)
            {
                m_refPART3DModelControlsBar.CornerRadius = radius;
            }
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CornerRadius = radius;
            }
        }

        /// <summary>
        /// Same inversion as the tool buttons: flat true hides both volume layers on every present
        /// bar and on the volume controller.
        /// </summary>
        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTVideoControlsBar != null)
            {
                m_refPARTVideoControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTVideoControlsBar.IsVolume2Visible = !bControlsFlat;
            }
            if (m_refPARTWebBrowserControlsBar != null)
            {
                m_refPARTWebBrowserControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTWebBrowserControlsBar.IsVolume2Visible = !bControlsFlat;
            }
            if (m_refPARTNavigationControlsBar != null)
            {
                m_refPARTNavigationControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTNavigationControlsBar.IsVolume2Visible = !bControlsFlat;
            }
            if (m_refPART3DModelControlsBar != null)
            {
                m_refPART3DModelControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPART3DModelControlsBar.IsVolume2Visible = !bControlsFlat;
            }
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.IsVolume1Visible = !bControlsFlat;
                m_refPARTVolumeController.IsVolume2Visible = !bControlsFlat;
            }
        }

        /// <summary>
        /// The shadow flag is copied unchanged, unlike the flat flag, which is inverted.
        /// </summary>
        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTVideoControlsBar != null)
            {
                m_refPARTVideoControlsBar.IsShadowVisible = bControlsShadow;
            }
            if (m_refPARTWebBrowserControlsBar != null)
            {
                m_refPARTWebBrowserControlsBar.IsShadowVisible = bControlsShadow;
            }
            if (m_refPARTNavigationControlsBar != null)
            {
                m_refPARTNavigationControlsBar.IsShadowVisible = bControlsShadow;
            }
            if (m_refPART3DModelControlsBar != null)
            {
                m_refPART3DModelControlsBar.IsShadowVisible = bControlsShadow;
            }
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.IsShadowVisible = bControlsShadow;
            }
        }

        /// <summary>
        /// The DisplayButtons settings, which come from the container view model, reach only the
        /// close, minimize, maximize/unmaximize and pin/unpin buttons.
        /// </summary>
        protected void UpdateDisplayButtonsShadow(bool bDisplayButtonsShadow)
        {
            if (m_refPARTCloseButton != null)
            {
                m_refPARTCloseButton.IsShadowVisible = bDisplayButtonsShadow;
            }
            if (m_refPARTMinimizeButton != null)
            {
                m_refPARTMinimizeButton.IsShadowVisible = bDisplayButtonsShadow;
            }
            if (m_refPARTMaximizeUnmaximizeButton != null)
            {
                m_refPARTMaximizeUnmaximizeButton.IsShadowVisible = bDisplayButtonsShadow;
            }
            if (m_refPARTPinUnpinButton != null)
            {
                m_refPARTPinUnpinButton.IsShadowVisible = bDisplayButtonsShadow;
            }
        }

        /// <summary>
        /// Flat true hides both volume layers on each of the four display buttons.
        /// </summary>
        protected void UpdateDisplayButtonsFlat(bool bDisplayButtonsFlat)
        {
            if (m_refPARTCloseButton != null)
            {
                m_refPARTCloseButton.IsVolume1Visible = !bDisplayButtonsFlat;
                m_refPARTCloseButton.IsVolume2Visible = !bDisplayButtonsFlat;
            }
            if (m_refPARTMinimizeButton != null)
            {
                m_refPARTMinimizeButton.IsVolume1Visible = !bDisplayButtonsFlat;
                m_refPARTMinimizeButton.IsVolume2Visible = !bDisplayButtonsFlat;
            }
            if (m_refPARTMaximizeUnmaximizeButton != null)
            {
                m_refPARTMaximizeUnmaximizeButton.IsVolume1Visible = !bDisplayButtonsFlat;
                m_refPARTMaximizeUnmaximizeButton.IsVolume2Visible = !bDisplayButtonsFlat;
            }
            if (m_refPARTPinUnpinButton != null)
            {
                m_refPARTPinUnpinButton.IsVolume1Visible = !bDisplayButtonsFlat;
                m_refPARTPinUnpinButton.IsVolume2Visible = !bDisplayButtonsFlat;
            }
        }

        protected void UpdateDisplayButtonsRadius(double radius)
        {
            if (m_refPARTCloseButton != null)
            {
                m_refPARTCloseButton.CornerRadius = radius;
            }
            if (m_refPARTMinimizeButton != null)
            {
                m_refPARTMinimizeButton.CornerRadius = radius;
            }
            if (m_refPARTMaximizeUnmaximizeButton != null)
            {
                m_refPARTMaximizeUnmaximizeButton.CornerRadius = radius;
            }
            if (m_refPARTPinUnpinButton != null)
            {
                m_refPARTPinUnpinButton.CornerRadius = radius;
            }
        }

        /// <summary>
        /// Builds the list of volume ranges, one per icon present. Each range starts where the
        /// previous one ended, and missing middle or top icons are covered by stretching the
        /// previous range.
        /// </summary>
        protected void UpdateVolumeControllerIcons()
        {
            if (m_refPARTVolumeController == null)
            {
                return;
            }
            if (TypedInterface == null)
            {
                return;
            }

            // A new collection is built on every call and replaces the controller's list, so stale
            // ranges from earlier icons are never kept.
            IFWObservableCollection<IFWVolumeLevelDefinition> levelDefinitions = new IFWObservableCollection<IFWVolumeLevelDefinition>();
            // Upper bound of the last range added. It starts at 0, so whichever icon comes first
            // begins at volume 0.
            double lastMax = 0;
            if (TypedInterface.MuteIcon != null)
            {
                // Mute covers only the sliver from 0 to 0.0001.
                levelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.MuteIcon, MinVolume = 0, MaxVolume = 0.0001 });
                lastMax = 0.0001;
            }
            if (TypedInterface.VolumeLevel1Icon != null)
            {
                // Level 1 ends at 0.333333. For example, with no mute icon this range is 0 to
                // 0.333333, and with one it is 0.0001 to 0.333333.
                levelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel1Icon, MinVolume = lastMax, MaxVolume = 0.333333 });
                lastMax = 0.333333;
            }
            if (TypedInterface.VolumeLevel2Icon != null)
            {
                // Starts at the previous upper bound. If level 1 is absent but mute exists, level
                // 2 spans 0.0001 to 0.666666.
                levelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel2Icon, MinVolume = lastMax, MaxVolume = 0.666666 });
                lastMax = 0.666666;
            }
            else
            {
                // Previous level extends up to the start of the third level
                var previousVolumeLevelDefinition = levelDefinitions.LastOrDefault();
                // Only present levels are stretched. With no icons added yet, the list is empty,
                // LastOrDefault returns null and nothing changes. For example, mute alone with
                // level 3 gives mute 0 to 0.66666, then level 3 0.66666 to 1.
                if (previousVolumeLevelDefinition != null)
                {
                    previousVolumeLevelDefinition.MaxVolume = 0.66666;
                    lastMax = 0.66666;
                }
            }

            if (TypedInterface.VolumeLevel3Icon != null)
            {
                // The top level always ends at 1, starting from the last upper bound.
                levelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel3Icon, MinVolume = lastMax, MaxVolume = 1 });
            }
            else
            {
                // Previous becomes last with max volume
                var previousVolumeLevelDefinition = levelDefinitions.LastOrDefault();
                // With no level 3 icon, the last range present is extended to 1. For example,
                // level 1 alone passes through both stretches and ends up covering 0 to 1. With no
                // icons at all, an empty list is assigned.
                if (previousVolumeLevelDefinition != null)
                {
                    previousVolumeLevelDefinition.MaxVolume = 1;
                }
            }

            m_refPARTVolumeController.VolumeLevelDefinitions = levelDefinitions;
        }

        /// <summary>
        /// Converts the framework color's A, R, G and B into a WPF Color for the volume controller,
        /// the only part given a fill color here. A null color leaves the current background
        /// unchanged.
        /// </summary>
        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (m_refPARTVolumeController != null && color != null)
            {
                m_refPARTVolumeController.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Same conversion for the volume controller's border. A null color leaves the existing
        /// border color in place.
        /// </summary>
        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTVolumeController != null && color != null)
            {
                m_refPARTVolumeController.BorderColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }
        #endregion
    }
}

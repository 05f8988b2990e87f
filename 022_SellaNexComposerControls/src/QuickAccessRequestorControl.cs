/*
 * A round request button that asks an IQuickAccessService, reached through ServicesLocator, to
 * show quick access next to the control. The ShowQuickAccess command, or a shortcut event raised
 * by the service while the control is visible, works out the control's screen rectangle and passes
 * it to RequireQuickAccess. The control then watches the service's visibility. When quick access
 * hides, it stops listening and unchecks PART_RequestButton. Visibility changes add and remove the
 * shortcut subscription, so ServicesLocator must already be set when the control becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Controls
{
    public class QuickAccessRequestorControl : Control, IAngularTransformClient, IIFWServicesClient
    {
        #region Dependency properties

        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator),
            typeof(QuickAccessRequestorControl), new FrameworkPropertyMetadata(null));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Offsets passed unchanged to RequireQuickAccess; by default quick access is requested
        /// with X 20 and Y -72 relative to the anchor.
        /// </summary>
        public static readonly DependencyProperty QuickAccessOffsetXProperty =
            DependencyProperty.Register("QuickAccessOffsetX", typeof(double), typeof(QuickAccessRequestorControl),
            new FrameworkPropertyMetadata(20.0));

        public double QuickAccessOffsetX
        {
            get { return (double)GetValue(QuickAccessOffsetXProperty); }
            set { SetValue(QuickAccessOffsetXProperty, value); }
        }

        public static readonly DependencyProperty QuickAccessOffsetYProperty =
            DependencyProperty.Register("QuickAccessOffsetY", typeof(double), typeof(QuickAccessRequestorControl),
            new FrameworkPropertyMetadata(-72.0));

        public double QuickAccessOffsetY
        {
            get { return (double)GetValue(QuickAccessOffsetYProperty); }
            set { SetValue(QuickAccessOffsetYProperty, value); }
        }

        #region AlwaysHandleShortcut

        /// <summary>
        /// Defaults to true, so a shortcut requests quick access even when it is already shown.
        /// When false, a shortcut is ignored while quick access is visible.
        /// </summary>
        public static readonly DependencyProperty AlwaysHandleShortcutProperty =
            DependencyProperty.Register("AlwaysHandleShortcut", typeof(bool), typeof(QuickAccessRequestorControl),
            new FrameworkPropertyMetadata(true, OnAlwaysHandleShortcutChanged));

        public bool AlwaysHandleShortcut
        {
            get { return (bool)GetValue(AlwaysHandleShortcutProperty); }
            set { SetValue(AlwaysHandleShortcutProperty, value); }
        }

        private static void OnAlwaysHandleShortcutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (QuickAccessRequestorControl)d;
            var oldAlwaysHandleShortcut = (bool)e.OldValue;
            var newAlwaysHandleShortcut = instance.AlwaysHandleShortcut;
            instance.OnAlwaysHandleShortcutChanged(oldAlwaysHandleShortcut, newAlwaysHandleShortcut);
        }

        protected virtual void OnAlwaysHandleShortcutChanged(bool oldAlwaysHandleShortcut,
            bool newAlwaysHandleShortcut)
        {
        }

        #endregion

        public static readonly DependencyProperty AppliedAngleProperty =
            DependencyProperty.Register("AppliedAngle", typeof(double), typeof(QuickAccessRequestorControl),
            new FrameworkPropertyMetadata(20.0));

        public double AppliedAngle
        {
            get { return (double)GetValue(AppliedAngleProperty); }
            set { SetValue(AppliedAngleProperty, value); }
        }

        /// <summary>
        /// ShowQuickAccess is created in the constructor for bindings in the template; it is
        /// enabled only while the service is available.
        /// </summary>
        public IFWDelegateCommand ShowQuickAccess { get; protected set; }
        public IFWDelegateCommand HideQuickAccess { get; protected set; }

        #endregion

        #region Private fields

        private ToggleButton _requestButton;
        private Border _rootBorder;

        #endregion

        #region Constructors

        static QuickAccessRequestorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickAccessRequestorControl), new FrameworkPropertyMetadata(typeof(QuickAccessRequestorControl)));
        }

        public QuickAccessRequestorControl()
        {
            this.ShowQuickAccess = new IFWDelegateCommand(
                ExecuteShowQuickAccess,
                CanExecuteShowQuickAccess);

            // Shortcut events are subscribed only while the control is visible; see
            // OnIsVisibleChanged.
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both parts are optional; without PART_RequestButton nothing is unchecked, and
            // without PART_Root no corner shaping is applied.
            _requestButton = GetTemplateChild("PART_RequestButton") as ToggleButton;
            _rootBorder = GetTemplateChild("PART_Root") as Border;

            if (_rootBorder != null)
            {
                // Rounds the top-left, top-right and bottom-right corners by half the width and
                // leaves bottom-left square; width 40 gives CornerRadius(20, 20, 20, 0).
                // ActualWidth can still be 0 here, before the first layout.
                var halfWidth = this.ActualWidth / 2;
                _rootBorder.CornerRadius = new CornerRadius(halfWidth, halfWidth, halfWidth, 0);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (_rootBorder != null)
            {
                // Re-derives the radius from each new size, so the shape follows resizing and
                // corrects the value set before the first layout.
                var halfWidth = sizeInfo.NewSize.Width / 2;
                _rootBorder.CornerRadius = new CornerRadius(halfWidth, halfWidth, halfWidth, 0);
            }
        }

        #endregion

        #region Public and protected methods

        /// <summary>
        /// On show, hooks the service's shortcut event; on hide, unhooks it. If ServicesLocator is
        /// null or has no IQuickAccessService at that moment, no hook or unhook takes place.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if ((bool)args.NewValue)
            {
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IQuickAccessService>())
                {
                    this.ServicesLocator.Resolve<IQuickAccessService>().ShortcutQuickAccessDetected +=
                        OnShortcutQuickAccessDetected;
                }
            }
            else
            {
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IQuickAccessService>())
                {
                    this.ServicesLocator.Resolve<IQuickAccessService>().ShortcutQuickAccessDetected -=
                        OnShortcutQuickAccessDetected;
                }
            }
        }

        protected virtual void OnShortcutQuickAccessDetected(object sender, EventArgs args)
        {
            if (this.IsVisible)
            {
                // Trace: AlwaysHandleShortcut false and quick access already visible means return;
                // any other combination makes a new request.
                if (!this.AlwaysHandleShortcut &&
                    this.ServicesLocator.Resolve<IQuickAccessService>().IsQuickAccessVisible)
                {
                    return;
                }

                this.ExecuteShowQuickAccess(null);
            }
        }

        /// <summary>
        /// Same availability test that ExecuteShowQuickAccess uses, so the command is disabled
        /// exactly when executing it would do nothing.
        /// </summary>
        private bool CanExecuteShowQuickAccess(object param)
        {
            if ((this.ServicesLocator != null) && (this.ServicesLocator.HasService<IQuickAccessService>()))
            {
                return true;
            }

            return false;
        }

        private void ExecuteShowQuickAccess(object param)
        {
            if ((this.ServicesLocator != null) && (this.ServicesLocator.HasService<IQuickAccessService>()))
            {
                // PointToScreen yields screen coordinates in physical pixels. The corners (0,0)
                // and (ActualWidth, ActualHeight) span the whole control.
                Point topLeft = this.PointToScreen
                                    (
                                        new Point
                                        (
                                            0,
                                            0
                                        )
                                    );

                Point bottomRight = this.PointToScreen
                                        (
                                            new Point
                                            (
                                                this.ActualWidth,
                                                this.ActualHeight
                                            )
                                        );

                #region DPI Conversion management

                // Both corners go through IFWVisualHelper.GetDpiSafeLocation before the Rect is
                // built from them.
                topLeft = IFWVisualHelper.GetDpiSafeLocation(topLeft);
                bottomRight = IFWVisualHelper.GetDpiSafeLocation(bottomRight);

                #endregion

                var quickAccessProvider = this.ServicesLocator.Resolve<IQuickAccessService>();
                // Requests quick access against the control's screen rectangle with Bottom
                // orientation and the two offset properties.
                quickAccessProvider.RequireQuickAccess(new Rect(topLeft, bottomRight),
                    SellaNex.Common.IFWOrientation.Bottom, this.QuickAccessOffsetX, this.QuickAccessOffsetY);

                // Listening here lets the control uncheck its request button when the service
                // later hides quick access.
                quickAccessProvider.IsQuickAccessVisibleChanged +=
                    OnIsQuickAccessVisibleChanged;
            }
        }

        protected void OnIsQuickAccessVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Only a change to hidden matters: the handler unhooks itself, so it runs once per
            // request, and then releases the toggle.
            if (!args.NewValue)
            {
                if ((this.ServicesLocator != null) && (this.ServicesLocator.HasService<IQuickAccessService>()))
                {
                    var quickAccessProvider = this.ServicesLocator.Resolve<IQuickAccessService>();

                    quickAccessProvider.IsQuickAccessVisibleChanged -=
                        OnIsQuickAccessVisibleChanged;
                }

                if (_requestButton != null)
                {
                    _requestButton.IsChecked = false;
                }
            }
        }

        #endregion
    }
}

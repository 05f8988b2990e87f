/*
 * Hosts a presentation preview inside its window and drives the timed guidance, trial and
 * free-edition overlays shown on the PresentationControl found below it. OnApplyTemplate is the
 * entry point: it stores the visual host, subscribes to the window view model's cancel event,
 * activates the window and starts the timers. A one-second timer shows the guidance once. In the
 * FREE edition a second timer waits, then counts down each second and finally shows the disabled
 * overlay. Closing that overlay calls ExitPreview, which stops the timers and executes the view
 * model's cancel command. The timers and nCountDownDuration are state shared across these
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Threading;

using SellaNex.Helpers;
using SellaNex.Assets.Visuals;
using SellaNex.Assets;
using SellaNex.Assets.Controls;
using SellaNex.Input;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.View;
using SellaNex.Licensing;
using SellaNex.Presentation.Model.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Common.Services;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// The template must supply PART_VisualHost; it is read in OnApplyTemplate and disposed when
    /// the preview window raises its cancel event.
    /// </summary>
    [TemplatePart(Name = "PART_Container", Type = typeof(Decorator))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class PlayerPreviewContainerControl : ContentControl
    {
        /// <summary>
        /// Set in OnApplyTemplate, then disposed and set to null in
        /// refPlayerPreviewWindow_CancelEvent.
        /// </summary>
        private IFWVisualHostControl m_refPART_VisualHost;
        /// <summary>
        /// Each of these three timers is stopped and set to null by ExitPreview.
        /// </summary>
        protected DispatcherTimer m_refDisplayTimer;
        protected DispatcherTimer m_refHideTimer;
        protected DispatcherTimer m_refFreeCountdownTimer;

        /// <summary>
        /// Routed to ContinuePreviewExecuted through the command binding added in the constructor.
        /// </summary>
        public static RoutedUICommand ContinuePreview = new RoutedUICommand(
                "Continue preview",
                "ContinuePreview",
                typeof(PlayerPreviewContainerControl));

        static PlayerPreviewContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlayerPreviewContainerControl), new FrameworkPropertyMetadata(typeof(PlayerPreviewContainerControl)));
        }

        /// <summary>
        /// Seconds of free play before the disabled overlay appears; the server restrictions
        /// service can replace it, and a value below zero starts no countdown timer.
        /// </summary>
        protected int nFreeOverlaySecondsLimit = 480;
        /// <summary>
        /// Length of the visible countdown in seconds, decremented by OnCountdownTick.
        /// </summary>
        protected int nCountDownDuration = 30;

        
        public PlayerPreviewContainerControl()
        {
            // AddHandler catches these routed events as they bubble up from the
            // PresentationControl inside this control.
            this.AddHandler(PresentationControl.CountdownElapsedEvent,
                new RoutedEventHandler(OnCountdownElapsed));
            this.AddHandler(PresentationControl.TrialPresentationEvent,
                new RoutedEventHandler(OnTrialPresentationEvent));

            this.CommandBindings.Add(new CommandBinding(ContinuePreview, ContinuePreviewExecuted));
        }

        /// <summary>
        /// Both routed events show the trial overlay by setting the flag on the PlayerPreviewWindow
        /// view model in DataContext.
        /// </summary>
        private void OnCountdownElapsed(object sender, RoutedEventArgs e)
        {
            var ifwWindow = this.DataContext as PlayerPreviewWindow;
            ifwWindow.IsTrialOverlayVisible = true;
        }

        protected void OnTrialPresentationEvent(object sender, RoutedEventArgs e)
        {
            var ifwWindow = this.DataContext as PlayerPreviewWindow;
            ifwWindow.IsTrialOverlayVisible = true;
        }

        /// <summary>
        /// Continue event
        /// </summary>
        protected void ContinuePreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var ifwWindow = this.DataContext as PlayerPreviewWindow;

            // Hides the trial overlay and then has the PresentationControl recompute its watermark
            // visibility.
            ifwWindow.IsTrialOverlayVisible = false;

            var control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
                control.UpdateWatermarkVisibility();
        }
        
        private void ExitPreview(object sender, ExecutedRoutedEventArgs e)
        {
            ExitPreview();
        }

        private void ExitPreview()
        {
            var ifwWindow = this.DataContext as PlayerPreviewWindow;

            // The timers are stopped before the preview is cancelled, so no guidance, countdown or
            // overlay handler runs after the exit.
            if (m_refDisplayTimer != null)
            {
                m_refDisplayTimer.Stop();
                m_refDisplayTimer = null;
            }

            if (m_refHideTimer != null)
            {
                m_refHideTimer.Stop();
                m_refHideTimer = null;
            }

            if (m_refFreeCountdownTimer != null)
            {
                m_refFreeCountdownTimer.Stop();
                m_refFreeCountdownTimer = null;
            }
            PresentationControl control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                control.IsPreviewGuidanceVisible = false;
            }
            
            if (ifwWindow != null)
            {
                // Executes the view model's cancel command, which closes the preview.
                ifwWindow.CancelCommand.Execute(null);
            }
        }

        protected void ShowGuidance(object sender, EventArgs e)
        {
            // The display timer repeats every second. Detaching the handler and stopping the timer
            // makes the guidance appear only once.
            DispatcherTimer refTimer = sender as DispatcherTimer;
            refTimer.Tick -= ShowGuidance;
            refTimer.Stop();

            var control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                try
                {
                    // When the CallUpgrade flag is set, settings from a previous install are
                    // upgraded once and the flag is cleared. A failure is logged and the guidance
                    // still uses the current values.
                    if (Properties.Settings.Default.CallUpgrade)
                    {
                        Properties.Settings.Default.Upgrade();
                        Properties.Settings.Default.CallUpgrade = false;
                    }
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Fail to upgrade Scene settings.", ex, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
                // Tablet and non-tablet experiences keep separate "guidance visible" settings.
                if (control.IsExperienceForTablet)
                {
                    control.IsPreviewGuidanceVisible = Properties.Settings.Default.IsPreviewForTabletGuidanceVisible;
                }
                else
                {
                    control.IsPreviewGuidanceVisible = Properties.Settings.Default.IsPreviewGuidanceVisible;
                }
                // Lets OnSkipPreviewGuidanceChanged save the user's choice to skip the guidance.
                control.SkipPreviewGuidanceChanged += OnSkipPreviewGuidanceChanged;
            }
        }

        protected void ShowFreeOverlay()
        {
            var control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                control.IsPreviewDisabledOverlayVisible = true;
                control.PreviewOverlayClosed += OnPreviewOverlayClosed;
            }
        }

        protected void ShowFreeCountdown(object sender, EventArgs e)
        {
            // The same timer is reused: its first tick ends the free-play wait, then it is
            // switched to a one-second interval driving OnCountdownTick. It restarts only if a
            // PresentationControl is found.
            DispatcherTimer refTimer = sender as DispatcherTimer;
            refTimer.Tick -= ShowFreeCountdown;
            refTimer.Stop();
            refTimer.Interval = new TimeSpan(0, 0, 1);
            refTimer.Tick += OnCountdownTick;

            var control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                // Single-digit values get two leading spaces, so 30 shows "30" and 5 shows "  5".
                control.FreeCountdownValue = nCountDownDuration >= 10 ? nCountDownDuration.ToString() : "  " + nCountDownDuration.ToString();
                control.IsPreviewFreeCountdownVisible = true;
                refTimer.Start();
            }
        }

        protected void OnCountdownTick(object sender, EventArgs e)
        {
            // Decrements before checking. Starting at 30, ticks show 29 down to 1, and the
            // thirtieth tick reaches 0 and takes the else branch.
            this.nCountDownDuration--;

            var control = IFWVisualHelper.FindDescendants<PresentationControl>(this);

            if (this.nCountDownDuration > 0)
            {
                if (control != null) control.FreeCountdownValue = nCountDownDuration >= 10 ? nCountDownDuration.ToString() : "  " + nCountDownDuration.ToString();
            }
            else
            {
                // At zero the countdown timer is stopped, "  0" is shown and the disabled overlay
                // is opened.
                DispatcherTimer refTimer = sender as DispatcherTimer;
                refTimer.Tick -= OnCountdownTick;
                refTimer.Stop();

                if (control != null) control.FreeCountdownValue = "  0";

                ShowFreeOverlay();
            }
        }

        private void OnPreviewOverlayClosed(object sender, EventArgs e)
        {
            // Hides the overlay and detaches this handler, then ends the preview through
            // ExitPreview.
            PresentationControl control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                control.IsPreviewDisabledOverlayVisible = false;
                control.PreviewOverlayClosed -= OnPreviewOverlayClosed;
            }
            ExitPreview();
        }

        private void OnSkipPreviewGuidanceChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            PresentationControl control = IFWVisualHelper.FindDescendants<PresentationControl>(this);
            if (control != null)
            {
                // The event carries the skip flag, so the stored visibility setting is its
                // inverse. Skip true stores visible false.
                if (control.IsExperienceForTablet)
                {
                    Properties.Settings.Default.IsPreviewForTabletGuidanceVisible = !args.NewValue;
                }
                else
                {
                    Properties.Settings.Default.IsPreviewGuidanceVisible = !args.NewValue;
                }
                try
                {
                    // Save failures are logged; the new value stays in memory for the rest of the
                    // session.
                    Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Logger.Error("An error has occured while trying save default settings" + ex.StackTrace);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPART_VisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;

            var ifwWindow = this.DataContext as PlayerPreviewWindow;
            if (ifwWindow != null)
            {
                // Lets the control clean up its window bindings and the visual host when the
                // preview is cancelled.
                ifwWindow.CancelEvent += new EventHandler<IFWGenericEventArgs<object>>(refPlayerPreviewWindow_CancelEvent);
            }

            Window previewWindow = IFWVisualHelper.FindAncestor<Window>(this);
            if (previewWindow != null)
            {
                TouchExtensions.EnableInput(previewWindow);
                // Activation and focus are queued on the dispatcher at Normal priority, so they
                // run after the current template work completes.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        previewWindow.Activate();
                        previewWindow.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Normal);
            }

            // Fires ShowGuidance one second after the template is applied.
            m_refDisplayTimer = new DispatcherTimer();
            m_refDisplayTimer.Interval = new TimeSpan(0, 0, 1);
            m_refDisplayTimer.Tick += ShowGuidance;
            m_refDisplayTimer.Start();

            // The free play limit and countdown apply only when the license edition is "FREE".
            if (IFWLicenseService.Instance != null && IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                if (ifwWindow != null && ifwWindow.ServicesLocator != null && ifwWindow.ServicesLocator.HasService<IServerRestrictionsService>())
                {
                    nFreeOverlaySecondsLimit = ifwWindow.ServicesLocator.Resolve<IServerRestrictionsService>().GetPlayTimeout();
                    nCountDownDuration = ifwWindow.ServicesLocator.Resolve<IServerRestrictionsService>().GetPlayCountDownDuration();
                }

                if (nFreeOverlaySecondsLimit > -1)
                {
                    m_refFreeCountdownTimer = new DispatcherTimer();
                    // The wait before the countdown is limit minus countdown, for example 480 − 30
                    // = 450 seconds, so the countdown reaches zero at the play limit.
                    m_refFreeCountdownTimer.Interval = new TimeSpan(0, 0, nFreeOverlaySecondsLimit - nCountDownDuration);
                    m_refFreeCountdownTimer.Tick += ShowFreeCountdown;
                    m_refFreeCountdownTimer.Start();
                }               
            }
        }

        private void refPlayerPreviewWindow_CancelEvent(object sender, IFWGenericEventArgs<object> e)
        {
            // Unsubscribes first, so any later cancel event does not reach this control.
            var ifwWindow = sender as PlayerPreviewWindow;
            if (ifwWindow != null)
            {
                ifwWindow.CancelEvent -= refPlayerPreviewWindow_CancelEvent;
            }

            Window window = IFWVisualHelper.FindAncestor<Window>(this);
            if (window != null)
            {
                // Clearing the window's input and command bindings stops keys and commands from
                // reaching this preview after cancel.
                window.InputBindings.Clear();
                window.CommandBindings.Clear();
            }

            // dispose host control
            m_refPART_VisualHost.Dispose();
            // Set to null after disposal so this control keeps no reference to the disposed host.
            m_refPART_VisualHost = null;
        }
    }
}

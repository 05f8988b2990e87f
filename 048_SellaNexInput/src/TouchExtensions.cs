using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using SellaNex.Input.Tag;

namespace SellaNex.Input
{
    /// <summary>
    /// Static entry point shared by every window. One device manager and one configuration panel
    /// exist per process.
    /// </summary>
    public static class TouchExtensions
    {
        #region Private Data Members

        /// <summary>
        /// Created by the first EnableInput(Window) call. Later windows reuse it and only change
        /// its RootElement.
        /// </summary>
        private static IFWTouchDeviceManager g_refTouchDeviceManager = null;

        /// <summary>
        /// The preferred SUR40 Acquisition delay
        /// </summary>
        private static int g_nPreferredAcquisitionDelay = 15; // => 15ms  => 67Hz

        /// <summary>
        /// Non-null only while the panel is open; F1 uses this to decide whether to open or close
        /// the panel.
        /// </summary>
        private static TouchConfigurationPanel g_refTouchConfigurationPanel = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/Sets the preferred SUR40 Acquisition delay
        /// </summary>
        public static int PreferredAcquisitionDelay
        {
            get
            {
                return g_nPreferredAcquisitionDelay;
            }

            set
            {
                // Values of zero or less are ignored, and so is the current value, so plugins are
                // only updated on a real change.
                if ((value != g_nPreferredAcquisitionDelay) &&
                    (value > 0))
                {
                    g_nPreferredAcquisitionDelay = value;

                    // If no manager exists yet, only the stored value is set; EnableInput passes
                    // it on once the manager is created.
                    if (g_refTouchDeviceManager != null)
                    {
                        g_refTouchDeviceManager.updatePluginsPreferredAcquisitionDelay(g_nPreferredAcquisitionDelay);
                    }
                }
            }
        }

        #endregion

        #region Multiscreen Fullscreen

        /// <summary>
        /// These fields are static, so only one window at a time can be in multiscreen fullscreen
        /// and have its state restored.
        /// </summary>
        private static bool g_bMultiscreenFullscreenEnabled = false;
        private static System.Drawing.Rectangle g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen = new System.Drawing.Rectangle();
        private static WindowState g_refOriginalWindowState;
        private static WindowStyle g_refOriginalWindowStyle;
        private static ResizeMode g_refOriginalResizeMode;

        #endregion


        #region Public Methods

        /// <summary>
        /// Enables you to implicitly open your window for touch input.
        /// </summary>
        /// <param name="refWindow">The window for which you enable touch input.</param>
        /// <param name="hwndSource">The HwndSource instance containing the window.</param>
        public static void EnableInput(Window refWindow, HwndSource hwndSource)
        {
            // Needs the manager to exist already; AttachInputSurface calls into it without a null
            // check.
            AttachInputSurface(refWindow, hwndSource);

            hwndSource.Disposed += new EventHandler(OnHwndSourceDisposed);
        }

        /// <summary>
        /// Enables you to implicitly open your window for touch input.
        /// </summary>
        /// <param name="window">The window for which you enable touch input.</param>
        public static void EnableInput(Window window)
        {
            // Does nothing in the designer, so design-time windows never create the manager.
            if (!DesignerProperties.GetIsInDesignMode(window))
            {
                if (g_refTouchDeviceManager == null)
                {
                    g_refTouchDeviceManager = new IFWTouchDeviceManager(window);
                    g_refTouchDeviceManager.updatePluginsPreferredAcquisitionDelay(g_nPreferredAcquisitionDelay);
                }
                else
                {
                    g_refTouchDeviceManager.RootElement = window;
                }

                // If the window has no HwndSource yet, attaching waits for SourceInitialized.
                HwndSource hwndSource = PresentationSource.FromVisual(window) as HwndSource;
                if (hwndSource != null)
                {
                    EnableInput(window, hwndSource);
                    window.Closed += new EventHandler(DetachInputSurfaceOnClosed);
                }
                else
                {
                    window.SourceInitialized += new System.EventHandler(AttachInputSurfaceOnInitialized);
                }

                // Subscribed each time EnableInput is called, so calling it twice for one window
                // makes F1 and F11 toggle twice.
                window.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(OnPreviewKeyUp);
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns the position of the given input device.
        /// </summary>
        /// <param name="inputDevice">The input device for which you want to retrieve the position.</param>
        /// <param name="relativeTo">The parent object to which the position is anchored.</param>
        /// <returns>The position of the given input device.</returns>
        public static Point GetPosition(InputDevice inputDevice, IInputElement relativeTo)
        {
            if (inputDevice is TouchDevice)
            {
                return ((TouchDevice)inputDevice).GetTouchPoint(relativeTo).Position;
            }
            else
            {
                // Any device that is not a TouchDevice is treated as the mouse.
                return Mouse.GetPosition(relativeTo);
            }
        }

        /// <summary>
        /// Returns the orientation of the given input device.
        /// </summary>
        /// <param name="inputDevice">The input device for which you want to retrieve the orientation.</param>
        /// <param name="relativeTo">The parent object to which the orientation is anchored.</param>
        /// <returns>The orientation of the given input device.</returns>
        public static double GetOrientation(InputDevice inputDevice, IInputElement relativeTo)
        {
            double dOrientation = 0d;

            // Devices from this library report orientation themselves; all other devices go
            // through the Surface SDK.
            if (inputDevice is IFWTouchDevice)
            {
                IFWTouchDevice refTouchDevice = inputDevice as IFWTouchDevice;
                if (refTouchDevice != null)
                {
                    dOrientation = refTouchDevice.GetOrientation(relativeTo);
                }
            }
            else
            {
                dOrientation = Microsoft.Surface.Presentation.Input.TouchExtensions.GetOrientation(inputDevice, relativeTo);
            }

            return dOrientation;
        }

        /// <summary>
        /// Returns the ellipse of the given input device.
        /// </summary>
        /// <param name="inputDevice">The input device for which you want to retrieve the ellipse.</param>
        /// <param name="relativeTo">The parent object to which the ellipse is anchored.</param>
        /// <returns>The ellipse of the given input device.</returns>
        public static Ellipse GetEllipse(InputDevice inputDevice, IInputElement relativeTo)
        {
            Ellipse refEllipse = null;

            if (inputDevice is IFWTouchDevice)
            {
                IFWTouchDevice refTouchDevice = inputDevice as IFWTouchDevice;
                if (refTouchDevice != null)
                {
                    refEllipse = refTouchDevice.GetEllipse(relativeTo);
                }
            }
            else
            {
                refEllipse = Microsoft.Surface.Presentation.Input.TouchExtensions.GetEllipse(inputDevice, relativeTo);
            }

            return refEllipse;
        }

        /// <summary>
        /// Returns a boolean indicating whether the current touch device is a finger
        /// </summary>
        /// <param name="refInputDevice">The input device for which you want to test if it's a finger.</param>
        /// <returns>Boolean indicating whether the current touch device is a finger</returns>
        public static bool GetIsFingerRecognized(InputDevice refInputDevice)
        {
            // Anything that is not a recognised tag counts as a finger, including the mouse.
            return !GetIsTagRecognized(refInputDevice);
        }

        /// <summary>
        /// Returns a boolean indicating whether the current touch device is a tag contact
        /// </summary>
        /// <param name="refInputDevice">The input device for which you want to test if it's a tag contact.</param>
        /// <returns>Boolean indicating whether the current touch device is a tag contact</returns>
        public static bool GetIsTagRecognized(InputDevice refInputDevice)
        {
            TagData refTagData = TouchExtensions.GetTagData(refInputDevice);

            // Relies on TagData.None being a single value that can be compared by identity or
            // equality.
            return (refTagData != TagData.None);
        }

        /// <summary>
        /// Returns the tag data of the given input device
        /// </summary>
        /// <param name="inputDevice">The input device for which you want to retrieve the tag data.</param>
        /// <returns>The tag data of the given input device.</returns>
        public static SellaNex.Input.Tag.TagData GetTagData(System.Windows.Input.InputDevice inputDevice)
        {
            SellaNex.Input.Tag.TagData refTagData = SellaNex.Input.Tag.TagData.None;

            if (inputDevice is IFWTouchDevice)
            {
                IFWTouchDevice refTouchDevice = inputDevice as IFWTouchDevice;
                if (refTouchDevice != null)
                {
                    refTagData = refTouchDevice.GetTagData();
                }
            }
            else
            {
                Microsoft.Surface.Presentation.Input.TagData refInternalTagdata = Microsoft.Surface.Presentation.Input.TouchExtensions.GetTagData(inputDevice);

                // Maps the SDK's None to this library's None so callers only ever compare against
                // one sentinel.
                if (refInternalTagdata == Microsoft.Surface.Presentation.Input.TagData.None)
                {
                    refTagData = SellaNex.Input.Tag.TagData.None;
                }
                else
                {
                    refTagData = new SellaNex.Input.Tag.TagData(refInternalTagdata.Schema,
                                                               refInternalTagdata.Series,
                                                               refInternalTagdata.ExtendedValue,
                                                               refInternalTagdata.Value);
                }
            }

            return refTagData;
        }

        /// <summary>
        /// Starts the always emulation of pos-up, move, pos-down mouse events.
        /// </summary>
        public static void StartForcingMouseUsage()
        {
            if (g_refTouchDeviceManager != null)
            {
                g_refTouchDeviceManager.StartForcingMouseUsage();
            }
        }

        /// <summary>
        /// Stops the always emulation of pos-up, move, pos-down mouse events.
        /// </summary>
        public static void StopForcingMouseUsage()
        {
            if (g_refTouchDeviceManager != null)
            {
                g_refTouchDeviceManager.StopForcingMouseUsage();
            }
        }

        #endregion


        #region Private Methods

        private static void OnHwndSourceDisposed(object sender, EventArgs e)
        {
            HwndSource hwndSource = sender as HwndSource;
            // Window is null when the root visual is not a Window; detaching then goes on with a
            // null window.
            Window window = (hwndSource != null) ? hwndSource.RootVisual as Window : null;

            DetachInputSurface(window, hwndSource);
        }

        private static void AttachInputSurface(UIElement refRoot, HwndSource hwndSource)
        {
            g_refTouchDeviceManager.Attach(refRoot as Window, hwndSource);
        }

        private static void AttachInputSurface(UIElement root)
        {
            HwndSource hwndSource = PresentationSource.FromVisual(root) as HwndSource;
            if (hwndSource != null)
            {
                AttachInputSurface(root, hwndSource);
            }
        }

        /// <summary>
        /// Unsubscribes first so that attaching happens only once for each window.
        /// </summary>
        private static void AttachInputSurfaceOnInitialized(object sender, System.EventArgs e)
        {
            Window window = (Window)sender;

            window.SourceInitialized -= new System.EventHandler(AttachInputSurfaceOnInitialized);
            AttachInputSurface(window);
            // Subscribed here because the Closed handler could not be added before the source
            // existed.
            window.Closed += new EventHandler(DetachInputSurfaceOnClosed);
        }

        /// <summary>
        /// Needs the manager to exist, because there is no null check before the call.
        /// </summary>
        private static void DetachInputSurface(UIElement root, HwndSource hwndSource)
        {
            g_refTouchDeviceManager.Detach(root as Window, hwndSource);
        }

        private static void DetachInputSurface(UIElement root)
        {
            if (root != null)
            {
                HwndSource hwndSource = PresentationSource.FromVisual(root) as HwndSource;
                DetachInputSurface(root, hwndSource);
            }
            else
            {
                DetachInputSurface(null, null);
            }
        }

        private static void DetachInputSurfaceOnClosed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                // Unsubscribes so that the handler does not keep a reference to the closed window.
                window.Closed -= new EventHandler(DetachInputSurfaceOnClosed);
            }

            DetachInputSurface(window);
        }

        private static void OnPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // To toggle on/off the SUR40 frame acquisition delay
            if (e.Key == Key.F1)
            {
                Window window = sender as Window;
                if (window != null)
                {
                    // The panel is only shown when the window's content is a Grid; for any other
                    // content F1 does nothing.
                    Grid refGrid = window.Content as Grid;
                    if (refGrid != null)
                    {
                        if (g_refTouchConfigurationPanel != null)
                        {
                            refGrid.Children.Remove(g_refTouchConfigurationPanel);
                            g_refTouchConfigurationPanel.Closed -= new System.Windows.RoutedEventHandler(OnTouchConfigurationPanelClosed);
                            // Unsubscribes and disposes in the same order as
                            // OnTouchConfigurationPanelClosed, so both ways of closing leave the
                            // same state.
                            g_refTouchConfigurationPanel.Dispose();
                            g_refTouchConfigurationPanel = null;
                        }
                        else
                        {
                            g_refTouchConfigurationPanel = new TouchConfigurationPanel();
                            g_refTouchConfigurationPanel.HorizontalAlignment = HorizontalAlignment.Left;
                            g_refTouchConfigurationPanel.VerticalAlignment = VerticalAlignment.Top;
                            refGrid.Children.Add(g_refTouchConfigurationPanel);
                            g_refTouchConfigurationPanel.Closed += new System.Windows.RoutedEventHandler(OnTouchConfigurationPanelClosed);
                        }
                    }
                }
            }
            // To toggle on/off the fullscreen mode over multiple screens
            else if (e.Key == Key.F11)
            {
                Window window = sender as Window;
                if (window != null)
                {
                    if (!g_bMultiscreenFullscreenEnabled)
                    {
                        g_bMultiscreenFullscreenEnabled = true;
                        // Bounds are truncated to int, so fractional sizes lose their fraction
                        // when restored.
                        g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen = new System.Drawing.Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

                        // store the window state
                        g_refOriginalWindowState = window.WindowState;
                        g_refOriginalWindowStyle = window.WindowStyle;
                        g_refOriginalResizeMode = window.ResizeMode;

                        // remove the WndProc feature that clamps the window
                        // to the working area of the current screen
                        window.ResizeMode = ResizeMode.NoResize;
                        window.WindowStyle = WindowStyle.None;
                        // A maximized window ignores Left, Top, Width and Height, so it is set to
                        // Normal before those are applied.
                        window.WindowState = WindowState.Normal;

                        // set the final window state
                        window.Left = SystemParameters.VirtualScreenLeft;
                        window.Top = SystemParameters.VirtualScreenTop;
                        window.Width = SystemParameters.VirtualScreenWidth;
                        window.Height = SystemParameters.VirtualScreenHeight;
                    }
                    else
                    {
                        g_bMultiscreenFullscreenEnabled = false;

                        // restore the original window state
                        window.ResizeMode = g_refOriginalResizeMode;
                        window.WindowStyle = g_refOriginalWindowStyle;
                        window.WindowState = g_refOriginalWindowState;

                        // restore the original window bounds
                        window.Left = g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen.Left;
                        window.Top = g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen.Top;
                        window.Width = g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen.Width;
                        window.Height = g_rectOriginalWindowBoundsBeforeMultiscreenFullscreen.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the F1 close path; also clears the static field so the next F1 opens a new
        /// panel.
        /// </summary>
        private static void OnTouchConfigurationPanelClosed(object sender, System.Windows.RoutedEventArgs e)
        {
            TouchConfigurationPanel refTouchConfigurationPanel = sender as TouchConfigurationPanel;

            if (refTouchConfigurationPanel != null)
            {
                Grid refGrid = refTouchConfigurationPanel.Parent as Grid;
                if (refGrid != null)
                {
                    refGrid.Children.Remove(refTouchConfigurationPanel);
                }

                refTouchConfigurationPanel.Closed -= new System.Windows.RoutedEventHandler(OnTouchConfigurationPanelClosed);
                refTouchConfigurationPanel.Dispose();
                g_refTouchConfigurationPanel = null;
            }
        }
        #endregion
    }
}

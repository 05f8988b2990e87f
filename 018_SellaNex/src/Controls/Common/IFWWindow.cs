namespace SellaNex.Controls.Common
{
    using SellaNex.Input;
    using Microsoft.Surface.Presentation.Controls;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using Screen = System.Windows.Forms.Screen;

    /// <summary>
    /// Define a window that can be displayed on one or all screens.
    /// </summary>
    public class IFWWindow : SurfaceWindow
    {
        #region Screen owner - Dependency properties
        /// <summary>
        /// Identify the ScreenOwner dependency property.
        /// This field is read-only.
        /// The screen owner is the index of the screen on which the window is opened, as soon as DisplayOnOneScreen property is set to true. The index "0" is for the first screen detected by the system, "1" for the second, and so on...
        /// </summary>
        public static readonly DependencyProperty ScreenOwnerProperty = DependencyProperty.Register("ScreenOwner", typeof(int), typeof(IFWWindow), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnScreenOwnerChanged), new CoerceValueCallback(CoerceScreenOwnerValue)));

        /// <summary>
        /// Gets or sets the screen owner, i.e. the index of the screen on which the window is displayed.
        /// </summary>
        public int ScreenOwner
        {
            get { return (int)GetValue(ScreenOwnerProperty); }
            set { SetValue(ScreenOwnerProperty, value); }
        }

        private static void OnScreenOwnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWindow)d).OnScreenOwnerChanged(e);
        }

        /// <summary>
        /// Event raised when the screen owner changed.
        /// </summary>
        protected virtual void OnScreenOwnerChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any change of screen owner, maximized state or all-screens mode recomputes the
            // bounds through the same path. The most recent combination of the three therefore
            // wins, not the order in which they were set.
            this.ManageDisplay();
        }

        /// <summary>
        /// Coerce the screen owner value to verify if it corresponds to the index of an existing screen. If not, the screen owner value is set to a value between 0 and the count of all the screens.
        /// </summary>
        private static object CoerceScreenOwnerValue(DependencyObject d, object value)
        {
            int newScreenOwner = (int)value;
            // Clamps into 0..AllScreens.Length-1 so PerformDisplayOnOneScreen can index
            // Screen.AllScreens without going out of range. With two screens, 5 becomes 1 and -3
            // becomes 0. The Min runs before the Max, so with an empty screen list the result is
            // 0, not -1.
            newScreenOwner = Math.Min(newScreenOwner, Screen.AllScreens.Length - 1);
            newScreenOwner = Math.Max(0, newScreenOwner);

            return newScreenOwner;
        }
        #endregion Screen owner - Dependency properties

        #region IsMaximized - Dependency property
        /// <summary>
        /// Identify the IsMaximized dependency property.
        /// This field is read-only.
        /// If the "DisplayOnAllScreens" property is false and the window is maximized, the displayed window will occupy all the screen, except the wind0ws taskbar.
        /// If the "DisplayOnAllScreens" property is false and the window is not maximized, the displayed window fill all FilledScreen (set to the screen owner) without occupy elements.
        /// If the "DisplayOnAllScreens" property is true, the window fill all possible screen in a mono directional way.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized", typeof(bool), typeof(IFWWindow), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsMaximizedChanged)));

        /// <summary>
        /// Gets or sets if the window is maximized.
        /// </summary>
        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        private static void OnIsMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWindow)d).OnIsMaximizedChanged(e);
        }

        /// <summary>
        /// Event raised when the maximized state changed.
        /// </summary>
        protected virtual void OnIsMaximizedChanged(DependencyPropertyChangedEventArgs e)
        {
            this.ManageDisplay();
        }
        #endregion IsMaximized - Dependency property

        #region DisplayOnAllScreens - Dependency property
        /// <summary>
        /// Identify the DisplayOnAllScreens dependency property.
        /// This field is read-only.
        /// If the "DisplayOnAllScreens" property is false and the window is maximized, the displayed window will occupy all the screen, except the wind0ws taskbar.
        /// If the "DisplayOnAllScreens" property is false and the window is not maximized, the displayed window fill all FilledScreen (set to the screen owner) without occupy elements.
        /// If the "DisplayOnAllScreens" property is true, the window fill all possible screen in a mono directional way.
        /// </summary>
        public static readonly DependencyProperty DisplayOnAllScreensProperty = DependencyProperty.Register("DisplayOnAllScreens", typeof(bool), typeof(IFWWindow), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnDisplayOnAllScreensChanged)));

        /// <summary>
        /// Gets or sets if the window is displayed on all screens (mono directional).
        /// </summary>
        public bool DisplayOnAllScreens
        {
            get { return (bool)GetValue(DisplayOnAllScreensProperty); }
            set { SetValue(DisplayOnAllScreensProperty, value); }
        }

        private static void OnDisplayOnAllScreensChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWindow window = (IFWWindow)d;
            bool oldDisplayOnAllScreens = (bool)e.OldValue;
            // The new value is read from the window rather than from e.NewValue. Because this
            // property has no coercion, the two are the same.
            bool newDisplayOnAllScreens = window.DisplayOnAllScreens;
            window.OnDisplayOnAllScreensChanged(oldDisplayOnAllScreens, newDisplayOnAllScreens);
        }

        /// <summary>
        /// Event raised when the "DisplayOnAllScreens" property changed.
        /// </summary>
        protected virtual void OnDisplayOnAllScreensChanged(bool oldDisplayOnAllScreens, bool newDisplayOnAllScreens)
        {
            this.ManageDisplay();
        }
        #endregion DisplayOnAllScreens - Dependency property

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <b>IFWWindow</b> class.
        /// </summary>
        public IFWWindow()
            : base()
        {
            // Runs before the window-style properties are set. At this point every dependency
            // property still has its default, so this fills screen 0 if it is restorable,
            // otherwise uses RestoreBounds.
            this.PerformDisplayOnOneScreen();

            this.BorderThickness = new Thickness(0);
            // Removing the border, the chrome and resizing keeps the user from changing the bounds
            // that ManageDisplay computes.
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            // Normal state is kept so that "maximized" is produced only by explicitly setting
            // Left, Top, Width and Height, not by the system maximize.
            this.WindowState = System.Windows.WindowState.Normal;
        }
        #endregion

        #region Display
        /// <summary>
        /// Compute the new window display bounds regarding the new configuration.
        /// </summary>
        protected void ManageDisplay()
        {
            // DisplayOnAllScreens takes precedence. While it is true, ScreenOwner and IsMaximized
            // have no effect on the bounds.
            if (this.DisplayOnAllScreens)
            {
                this.PerformDisplayOnAllScreens();
            }
            else
            {
                this.PerformDisplayOnOneScreen();
            }
        }

        /// <summary>
        /// Compute the window display bounds on one screen.
        /// </summary>
        protected void PerformDisplayOnOneScreen()
        {
            Rect displayArea;

            // if application is maximize, set window position and size to the screen ones
            if (this.IsMaximized)
            {
                // Relies on the coercion of ScreenOwner to keep this index inside
                // Screen.AllScreens.
                Rectangle screenSize = Screen.AllScreens[this.ScreenOwner].Bounds;
                // Screen bounds are in device pixels from Windows Forms, while Left, Top, Width
                // and Height are WPF units. They are scaled by the system DPI ratio.
                double scaleX = SystemParameters.PrimaryScreenWidth / Screen.PrimaryScreen.Bounds.Width;
                double scaleY = SystemParameters.PrimaryScreenHeight / Screen.PrimaryScreen.Bounds.Height;
                displayArea = new Rect(screenSize.X * scaleX, screenSize.Y * scaleY, screenSize.Width * scaleX, screenSize.Height * scaleY);

                this.Left = displayArea.Left;
                this.Top = displayArea.Top;
                this.Width = displayArea.Width;
                this.Height = displayArea.Height;
            }
            else
            {
                // else, retore the window state - or the first screen size if the window is not restorable (for example: collection window cannot be maximized).
                if (!double.IsInfinity(this.RestoreBounds.Width) && !double.IsInfinity(this.RestoreBounds.Height) && !double.IsInfinity(this.RestoreBounds.Left) && !double.IsInfinity(this.RestoreBounds.Right))
                {
                    displayArea = this.RestoreBounds;
                }
                else
                {
                    Rectangle screenSize = Screen.AllScreens[0].Bounds;
                    displayArea = new Rect(screenSize.X, screenSize.Y, screenSize.Width, screenSize.Height);
                }

                this.Left = displayArea.Left;
                this.Top = displayArea.Top;
                this.Width = displayArea.Width;
                this.Height = displayArea.Height;
            }
        }

        /// <summary>
        /// Compute the window display bounds on all screens.
        /// </summary>
        protected void PerformDisplayOnAllScreens()
        {
            // Covers the whole rectangle around all screens, including areas that no monitor shows
            // when the screens are not aligned.
            var displayArea = this.ComputeBoundingBoxOfAllScreens();

            this.Left = displayArea.Left;
            this.Top = displayArea.Top;
            this.Width = displayArea.Width;
            this.Height = displayArea.Height;
        }

        /// <summary>
        /// Compute the bounding box of all screens.
        /// </summary>
        /// <returns>The bounding box of all screens.</returns>
        protected Rect ComputeBoundingBoxOfAllScreens()
        {
            // Starting at 0 rather than at the first screen's values means the box always contains
            // the origin (0,0). A screen placed entirely at negative coordinates still yields a
            // box that stretches to 0, and with no screens the box is empty at (0,0).
            double minX = 0d;
            double maxX = 0d;
            double minY = 0d;
            double maxY = 0d;

            foreach (var screen in Screen.AllScreens)
            {
                double screenMinX = screen.Bounds.Left;
                double screenMaxX = screen.Bounds.Right;
                double screenMinY = screen.Bounds.Top;
                double screenMaxY = screen.Bounds.Bottom;

                if (screenMinX < minX)
                {
                    minX = screenMinX;
                }
                if (screenMaxX > maxX)
                {
                    maxX = screenMaxX;
                }
                if (screenMinY < minY)
                {
                    minY = screenMinY;
                }
                if (screenMaxY > maxY)
                {
                    maxY = screenMaxY;
                }
            }

            // Built from two corner points, so the box spans from the top-left to the bottom-right
            // of every screen. Example: 1920x1080 at (0,0) plus 1280x1024 at (-1280,0) gives Left
            // -1280, Top 0, Width 3200, Height 1080.
            return new Rect(new System.Windows.Point(minX, minY), new System.Windows.Point(maxX, maxY));
        }
        #endregion Display

        #region Events
        /// <summary>
        /// Called before the <see cref="E:System.Windows.Window.PreviewMouseDown" /> event occurs.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Touch input is also promoted to mouse events. Those promoted events are marked
            // handled and not passed to the base handler, so controls react to the touch only
            // once. Real mouse input goes through unchanged.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseDown(e);
            }
            else
            { e.Handled = true; }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Window.PreviewMouseMove" /> event occurs.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseMove(e);
            }
            else
            { e.Handled = true; }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Window.PreviewMouseUp" /> event occurs.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseUp(e);
            }
            else
            { e.Handled = true; }
        }
        
        /// <summary>
        /// Called when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseDown" /> attached event reaches an element in its route that is derived from the current element. This method can also be invoked directly, in order to simulate the event on the derived element.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Same filtering as the preview handlers, for the bubbling mouse events that arrive
            // from child elements.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseDown(e);
            }
            else
            { e.Handled = true; }
        }

        /// <summary>
        /// Called when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove" /> attached event reaches an element in its route that is derived from the current element. This method can also be invoked directly, in order to simulate the event on the derived element.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseMove(e);
            }
            else
            { e.Handled = true; }
        }

        /// <summary>
        /// Called when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseUp" /> attached event reaches an element in its route that is derived from the current element. This method can also be invoked directly, in order to simulate the event on the derived element.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseUp(e);
            }
            else
            { e.Handled = true; }
        }
        #endregion Events
    }
}

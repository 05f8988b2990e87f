/*
 * A drop-down color picker. A toggle button opens a popup that hosts a color picker. While the
 * popup is open, each NewColorChanged from that picker is copied into the SelectedColor dependency
 * property, and every change of SelectedColor raises the bubbling SelectedColorChanged routed
 * event. On Loaded the control wires the toggle and the OK button, and hooks mouse-down on the
 * main window and the windows it owns, so that a click outside the popup content, or the
 * application losing activation, closes the popup. Unloaded removes these hooks again. When the
 * DataContext is a PropertyEditor, opening and closing the popup switch UndoHelper's one-record
 * mode on and off around the edit.
 */
namespace SellaNex.Composer.Controls
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.Events;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class ComboColorPicker
    {
        /// <summary>
        /// Static, so one value is shared by every ComboColorPicker instance. OnChecked_OpenPopup
        /// copies it into the embedded picker each time a popup opens.
        /// </summary>
        private static ColorPickerStates m_enuGlobalColorPickerState;
        public static ColorPickerStates GlobalColorPickerState
        {
            get { return m_enuGlobalColorPickerState; }
            set
            {
                m_enuGlobalColorPickerState = value;
            }
        }

        #region Data Properties

        /// <summary>
        /// Identifies the SelectedColor dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ComboColorPicker), new FrameworkPropertyMetadata(Colors.Black, OnSelectedColorChanged));

        /// <summary>
        /// Gets or sets the SelectedColor property.  This dependency property 
        /// indicates the currently selected color.
        /// </summary>
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Static property-changed callback that forwards to the instance virtual, so derived
        /// classes can react by overriding OnSelectedColorChanged.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboColorPicker)d).OnSelectedColorChanged(e);
        }

        /// <summary>
        /// Bubble routing lets any ancestor element handle SelectedColorChanged without a reference
        /// to this control.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboColorPicker));

        protected virtual void OnSelectedColorChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RaiseSelectedColorChangedEvent();
        }

        /// <summary>
        /// Occurs when the SelectedColor property changes.
        /// </summary>
        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseSelectedColorChangedEvent()
        {
            return RaiseSelectedColorChangedEvent(this);
        }

        /// <summary>
        /// Internal static form so other code can raise the event on any target. A null target
        /// returns null and raises nothing.
        /// </summary>
        internal static RoutedEventArgs RaiseSelectedColorChangedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();

            args.RoutedEvent = ComboColorPicker.SelectedColorChangedEvent;
            // Raised through IFWRoutedEventHelper. The same args object is returned so the caller
            // can inspect it after handlers have run.
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region Constructors
        public ComboColorPicker()
        {
            this.InitializeComponent();

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }
        #endregion

        #region Event Handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If a template part or the main window is missing, nothing is wired. Then neither the
            // outside-click closing nor the deactivation closing is active for this instance.
            if ((tgbOpenPopup != null)
                && (btnOK != null)
                && (Application.Current != null)
                && (Application.Current.MainWindow != null)
                && (Application.Current.MainWindow.OwnedWindows != null))
            {
                tgbOpenPopup.Checked += this.OnChecked_OpenPopup;
                tgbOpenPopup.Unchecked += this.OnUnchecked_OpenPopup;
                btnOK.Click += this.OnClick_OK;

                // The final true means handledEventsToo: the handler still runs for clicks that
                // other elements already marked handled. Only windows owned at load time are
                // hooked.
                Application.Current.MainWindow.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown_Windows), true);
                foreach (Window currWindow in Application.Current.MainWindow.OwnedWindows)
                {
                    currWindow.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown_Windows), true);
                }
                Application.Current.Deactivated += new EventHandler(OnDeactivated_Application);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (tgbOpenPopup != null)
            {
                tgbOpenPopup.Checked -= this.OnChecked_OpenPopup;
                tgbOpenPopup.Unchecked -= this.OnUnchecked_OpenPopup;
            }
            if (btnOK != null)
            {
                btnOK.Click -= this.OnClick_OK;
            }
            if ((Application.Current != null) && (Application.Current.MainWindow != null))
            {
                // RemoveHandler with a fresh delegate still matches the one added in OnLoaded,
                // because delegates compare equal when they have the same target and method. The
                // same holds for the -= on Deactivated.
                Application.Current.MainWindow.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown_Windows));
                if (Application.Current.MainWindow.OwnedWindows != null)
                {
                    foreach (Window currWindow in Application.Current.MainWindow.OwnedWindows)
                    {
                        if (currWindow != null)
                        {
                            currWindow.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown_Windows));
                        }
                    }
                }

                Application.Current.Deactivated -= new EventHandler(OnDeactivated_Application);
            }
        }

        private void OnPreviewMouseDown_Windows(object sender, MouseButtonEventArgs e)
        {
            if (tgbOpenPopup.IsChecked ?? false)
            {
                // The position is measured relative to the popup content. A point outside
                // 0..ActualWidth or 0..ActualHeight counts as an outside click. Example: with
                // content 200 wide and 100 high, a click at (250, 40) closes the popup, and a
                // click at (120, 40) leaves it open.
                Point pt = e.GetPosition(refPopupContent);
                if ((pt.X < 0) || (pt.Y < 0) || (pt.X > refPopupContent.ActualWidth) || (pt.Y > refPopupContent.ActualHeight))
                {
                    this.CloseColorPicker();
                }
            }
        }
        private void OnDeactivated_Application(object sender, EventArgs e)
        {
            if (tgbOpenPopup.IsChecked ?? false)
            {
                this.CloseColorPicker();
            }
        }

        private void OnChecked_OpenPopup(object sender, RoutedEventArgs e)
        {
            // While the popup is open, the toggle ignores hits. A mouse-down on it is then seen
            // only by the outside-click handler, which closes the popup, instead of also toggling
            // it back to checked.
            this.tgbOpenPopup.IsHitTestVisible = false;
            this.refColorPicker.CurrentState = GlobalColorPickerState;
            this.refColorPicker.InitialColor = this.SelectedColor;

            if (this.DataContext is PropertyEditor)
            {
                var editor = this.DataContext as PropertyEditor;
                // Undo recording is set to one-record mode with the label "Editing color" for as
                // long as the popup stays open. OnUnchecked_OpenPopup turns it off.
                UndoHelper.EnableOneRecordMode(editor.ServicesLocator, "Editing color");
            }

            // Subscribed only while open and removed on uncheck. So the picker's changes reach
            // SelectedColor only during an open session.
            this.refColorPicker.NewColorChanged += this.OnNewColorChanged_ColorPicker;
        }
        private void OnUnchecked_OpenPopup(object sender, RoutedEventArgs e)
        {
            this.refColorPicker.NewColorChanged -= this.OnNewColorChanged_ColorPicker;

            if (this.DataContext is PropertyEditor)
            {
                var editor = this.DataContext as PropertyEditor;
                UndoHelper.DisableOneRecordMode(editor.ServicesLocator);
            }

            // Re-enabling is deferred through the dispatcher so it runs after the current input
            // event has finished. The mouse-down that closed the popup therefore cannot reopen it
            // through the toggle.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.tgbOpenPopup.IsHitTestVisible = true;
            }));

        }
        private void OnClick_Close(object sender, RoutedEventArgs e)
        {
            this.CloseColorPicker();
        }
        private void OnClick_OK(object sender, RoutedEventArgs e)
        {
            this.CloseColorPicker();
        }
        private void OnNewColorChanged_ColorPicker(object sender, RoutedEventArgs e)
        {
            // Applied live on every change, so SelectedColorChanged fires for each intermediate
            // color, not only on OK.
            this.SelectedColor = this.refColorPicker.NewColor;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unchecking the toggle runs OnUnchecked_OpenPopup, which unsubscribes from the picker and
        /// ends one-record undo mode. After that, the picker's color options are closed.
        /// </summary>
        protected void CloseColorPicker()
        {
            this.tgbOpenPopup.IsChecked = false;
            this.refColorPicker.CloseColorOptions();
        }
        #endregion
    }
}

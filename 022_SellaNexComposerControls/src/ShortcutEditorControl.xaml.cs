/*
 * A user control that records a keyboard shortcut by catching key presses and turning them into a
 * string. Key events are marked handled so they never reach ShortcutBox as typed text. Setting
 * Shortcut updates ShortcutBox.Text. A mouse click focuses the box and shows the Guidance panel,
 * which hides again when keyboard focus leaves the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Presentation.Views;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Interaction logic for ShortcutEditorControl.xaml
    /// </summary>
    public partial class ShortcutEditorControl : UserControl
    {
        /// <summary>
        /// Default null; each change, whether from a key press or a binding, is written into
        /// ShortcutBox by OnShortcutChanged.
        /// </summary>
        public static readonly DependencyProperty ShortcutProperty =
            DependencyProperty.Register("Shortcut", typeof(string), typeof(ShortcutEditorControl),
            new FrameworkPropertyMetadata(null, OnShortcutChanged));

        public string Shortcut
        {
            get
            {
                return (string)GetValue(ShortcutProperty);
            }
            set
            {
                SetValue(ShortcutProperty, value);
            }
        }

        private static void OnShortcutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ShortcutEditorControl)d;
            var oldShortcut = (string)e.OldValue;
            var newShortcut = instance.Shortcut;
            instance.OnShortcutChanged(oldShortcut, newShortcut);
        }

        protected virtual void OnShortcutChanged(string oldShortcut,
            string newShortcut)
        {
            this.ShortcutBox.Text = newShortcut;
        }

        public ShortcutEditorControl()
        {
            // The named elements exist only after InitializeComponent, so the guidance text is set
            // afterwards.
            this.InitializeComponent();

            this.GuidanceText.Text = "Press your key or keyboard shortcut.";
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Handled so the click is not processed further. Any existing shortcut is selected so
            // the next key press visibly replaces it.
            e.Handled = true;

            this.ShortcutBox.Focus();
            if (string.IsNullOrWhiteSpace(this.Shortcut) == false)
            {
                this.ShortcutBox.SelectAll();
            }

            this.Guidance.Visibility = Visibility.Visible;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs args)
        {
            // Every key-down is swallowed, so keys such as Tab or letters are recorded instead of
            // moving focus or being typed.
            args.Handled = true;

            // With Alt held, or for F10, WPF reports Key.System and puts the real key in
            // SystemKey.
            var key = (args.Key == Key.System) ? args.SystemKey : args.Key;
            // Modifier-only, dead-key and system presses leave Shortcut unchanged; modifiers count
            // only together with the next ordinary key.
            if ((key == Key.LeftCtrl)
                || (key == Key.RightCtrl)
                || (key == Key.LeftShift)
                || (key == Key.RightShift)
                || (key == Key.LeftAlt)
                || (key == Key.RightAlt)
                || (key == Key.LWin)
                || (key == Key.RWin)
                || (key == Key.DeadCharProcessed)
                || (key == Key.System))
            {
                return;
            }

            // Example: holding Ctrl and then pressing S ignores the LeftCtrl press and passes
            // Key.S with ModifierKeys.Control to GetKeyboardShortcut.
            this.Shortcut = KeyboardTreeEventArgs.GetKeyboardShortcut(key, args.KeyboardDevice.Modifiers);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs args)
        {
            // Key-ups are swallowed too, so releasing a key does not trigger anything in the text
            // box.
            args.Handled = true;
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            // Only the loss of focus is acted on. Guidance is shown again by the next mouse click.
            if (((bool)e.NewValue) == false)
            {
                this.Guidance.Visibility = Visibility.Collapsed;
            }
        }
    }
}

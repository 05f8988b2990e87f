namespace SellaNex.Composer.Controls
{
    #region Using Directives
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SellaNex.Helpers;
    using SellaNex.Composer.Common;
    #endregion

    #region Class TextBoxEx - Extended TextBox
    /// <summary>
    /// / TextBox class with extended functionalities comparing to default one
    /// </summary>
    public class TextBoxEx : TextBox
    {
        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public TextBoxEx()
        {
            // handledEventsToo is true so these handlers still run when TextBox has already marked
            // the mouse or focus event handled.
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
            PreviewKeyDown += TextBoxEx_KeyDown;
            this.KeyUp += TextBoxEx_KeyUp;
            LostFocus += TextBoxEx_LostFocus;
        }

        /// <summary>
        /// This sets HasBeenRenamed on every focus loss, even if the text was not changed. It only
        /// applies when the DataContext wraps a DesignNamePropertyVM.
        /// </summary>
        void TextBoxEx_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                var tbx = sender as TextBox;
                if (tbx.DataContext is NamedValueViewForEditionVM)
                {
                    var nvf = tbx.DataContext as NamedValueViewForEditionVM;
                    if (nvf.NamedValue is DesignNamePropertyVM)
                    {
                        var dnp = nvf.NamedValue as DesignNamePropertyVM;
                        dnp.HasBeenRenamed = true;
                    }
                }
            }
        }

        #endregion


        #region EVENT HANDLER PreviewKeyDown
        /// <summary>
        /// Classic event handler, but specialized for TextBoxEx instances
        /// </summary>
        /// <param name="sender">TextBoxEx sender</param>
        /// <param name="e">Event arguments</param>
        private void TextBoxEx_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox sourceTextBox = sender as TextBox;

            // If the Enter key is pressed, move the focus as though Tab were pressed, unless AcceptsReturn == true.
            if ((sourceTextBox != null) && e.Key == Key.Return && !AcceptsReturn)
            {
                // The Enter key is marked handled below, so it never reaches the TextBox or its
                // parents.
                sourceTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                // MoveFocus can leave focus here, for example when there is no next element. Focus
                // is then pushed to the nearest focusable ancestor so the box still loses focus.
                if (sourceTextBox.IsFocused)
                {
                    UIElement current = this.GetFocusableParent(sourceTextBox);
                    if (current != null)
                    {
                        current.Focus();
                    }
                }

                e.Handled = true;
            }
        }
        #endregion

        #region EVENT HANDLER KeyUp
        /// <summary>
        /// Classic event handler, but specialized for TextBoxEx instances
        /// </summary>
        /// <param name="sender">TextBoxEx sender</param>
        /// <param name="e">Event arguments</param>
        private void TextBoxEx_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox sourceTextBox = sender as TextBox;

            // If the Tab key is released while still focused, move the focus to the nearest focusable parent, unless AcceptsTab == true.
            if ((sourceTextBox != null) && e.Key == Key.Tab && !AcceptsTab)
            {
                // KeyUp arrives after Tab navigation has run, so being focused here means Tab did
                // not move focus away.
                if (sourceTextBox.IsFocused)
                {
                    UIElement current = this.GetFocusableParent(sourceTextBox);
                    if (current != null)
                    {
                        current.Focus();
                    }
                }

                e.Handled = true;
            }
        }
        #endregion

        #region EVENTS HANDLER MouseDoubleClick, PreviewMouseLeftButtonDown, GotKeyboardFocus
        /// <summary>
        /// Classic event handler, but specialized for TextBoxEx instances
        /// </summary>
        /// <param name="sender">TextBoxEx sender</param>
        /// <param name="e">Event arguments</param>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBoxEx
            DependencyObject parent = e.OriginalSource as UIElement;
            // OriginalSource may be an inner template element, so the code walks up the visual
            // tree to the owning TextBox.
            while (parent != null && !(parent is TextBox))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Marking the first click handled stops it from placing the caret, which would
                    // undo the SelectAll done on GotKeyboardFocus.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Classic event handler, but specialized for TextBoxEx instances
        /// </summary>
        /// <param name="sender">TextBoxEx sender</param>
        /// <param name="e">Event arguments</param>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // Any exception from this call is swallowed so that SelectAll always runs.
                try
                {
                    textBox.GetLineText(0);
                }
                catch (Exception)
                { }
                textBox.SelectAll();
            }
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Get the nearest parent of the refElement element wich can have the focus
        /// </summary>
        /// <param name="refElement">The element of which we want the first focusable parent</param>
        /// <returns>The focusable element</returns>
        private UIElement GetFocusableParent(UIElement refElement)
        {
            if (refElement == null)
            {
                return null;
            }
            var current = refElement.FindAncestor<UIElement>();
            // The search climbs recursively until it finds a Focusable ancestor. It returns null
            // when none exists.
            if (current == null || current.Focusable)
            {
                return current;
            }
            else
            {
                return GetFocusableParent(current);
            }
        }
        #endregion
    }
    #endregion
}

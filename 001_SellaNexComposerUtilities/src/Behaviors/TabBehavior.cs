namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media;

    /// <summary>
    /// Switch focus between specified controls with tab key (usefull for login form)
    /// </summary>
    public class TabBehavior : Behavior<FrameworkElement>
    {
        private TextBox m_refEmailTextBox;
        private PasswordBox m_refPasswordBox;

        /// <summary>
        /// Called on associated object loaded
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        protected void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means a later Loaded, such as the element being re-added to the
            // tree, does not search and subscribe again.
            this.AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoaded);
            this.Attach();
        }

        /// <summary>
        /// Called after the behavior is attached to the AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The named boxes are only found once the visual tree exists, so the search waits for
            // Loaded if needed.
            if (this.AssociatedObject.IsLoaded)
            {
                this.Attach();
            }
            else
            {
                this.AssociatedObject.Loaded += new RoutedEventHandler(OnAssociatedObjectLoaded);
            }
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoaded);
            this.AssociatedObject.KeyDown -= new KeyEventHandler(this.OnKeyDown);
            base.OnDetaching();
        }

        /// <summary>
        /// Attach the behavior
        /// </summary>
        public void Attach()
        {
            // The whole visual subtree is searched. If several TextBoxes share the name, each gets
            // the LostFocus handler but only the last one found is kept.
            foreach (TextBox textBox in FindVisualChildren<TextBox>(this.AssociatedObject))
            {
                if (textBox.Name == "emailTextBox")
                {
                    m_refEmailTextBox = textBox;
                    m_refEmailTextBox.LostFocus += new RoutedEventHandler(this.OnLostFocus);
                }
            }
            foreach (PasswordBox textBox in FindVisualChildren<PasswordBox>(this.AssociatedObject))
            {
                // If several PasswordBoxes share the name, the last one found is kept.
                if (textBox.Name == "passwordTextBox")
                {
                    m_refPasswordBox = textBox;
                }
            }

            this.AssociatedObject.KeyDown += new KeyEventHandler(this.OnKeyDown);
        }
        /// <summary>
        /// Finds the visual children
        /// </summary>
        /// <typeparam name="T">The visual element type</typeparam>
        /// <param name="depObj">The dependency object</param>
        /// <returns>The found visual element</returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The search is depth-first: each child is yielded before its own descendants, in
                // visual-tree order. It is evaluated lazily as the caller iterates.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Both boxes must have been found. Otherwise Tab is left to normal navigation.
            if (m_refEmailTextBox == null || m_refPasswordBox == null)
            {
                return;
            }

            // There is no modifier check, so Tab and Shift+Tab both toggle between the two boxes.
            // A Tab pressed in any other control is ignored.
            if (e.Key == Key.Tab)
            {
                if (m_refEmailTextBox.IsFocused)
                {
                    FocusManager.SetFocusedElement(this.AssociatedObject, m_refPasswordBox);
                    e.Handled = true;
                }
                else if (m_refPasswordBox.IsFocused)
                {
                    FocusManager.SetFocusedElement(this.AssociatedObject, m_refEmailTextBox);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (m_refEmailTextBox == null)
            {
                return;
            }

            // This pushes the email text when the box loses focus, which matters when its binding
            // uses UpdateSourceTrigger=Explicit. Without a binding on Text, nothing happens.
            if (BindingOperations.GetBindingExpression(m_refEmailTextBox, TextBox.TextProperty) != null)
            {
                BindingOperations.GetBindingExpression(m_refEmailTextBox, TextBox.TextProperty).UpdateSource();
            }
        }
    }
}

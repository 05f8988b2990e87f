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
    /// Update sources bound with UpdateSourceTrigger="Explicit" on key down 
    /// (usefull for login form when user submits his form directly on "return" key down)
    /// </summary>
    public class UpdateBehavior : Behavior<FrameworkElement>
    {
        #region Fields

        /// <summary>
        /// The email text box
        /// </summary>
        private TextBox m_refEmailTextBox;

        #endregion

        #region Protected Methods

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
            // The named box is only found once the visual tree exists, so the search waits for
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
            base.OnDetaching();
        }

        /// <summary>
        /// Attach the behavior
        /// </summary>
        public void Attach()
        {
            // The whole visual subtree is searched. If several TextBoxes share the name, the last
            // one found is kept.
            foreach (TextBox textBox in FindVisualChildren<TextBox>(this.AssociatedObject))
            {
                if (textBox.Name == "emailTextBox")
                {
                    this.m_refEmailTextBox = textBox;
                }
            }

            this.AssociatedObject.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            // Any touch or mouse press anywhere in the element pushes the email first. Preview
            // events tunnel, so a button's Click, raised later on release, reads the pushed value.
            this.AssociatedObject.PreviewTouchDown += new System.EventHandler<TouchEventArgs>(OnPreviewTouchDown);
            this.AssociatedObject.PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseDown);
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
        /// Handles the PreviewKeyDownEvent event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events tunnel, so this runs before the focused control handles the key. A
            // command submitted on Return then sees the typed email. Other keys push nothing.
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Escape)
            {
                UpdateEmail();
            }
        }

        /// <summary>
        /// Handles the PreviewTouchDown event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnPreviewTouchDown(object sender, System.EventArgs e)
        {
            UpdateEmail();
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateEmail();
        }

        /// <summary>
        /// Updates all email explicit bindings
        /// </summary>
        private void UpdateEmail()
        {
            // The box is null until Attach has run, or when no TextBox in the subtree has the
            // name.
            if (this.m_refEmailTextBox == null)
            {
                return;
            }

            // Without a binding on Text there is nothing to push.
            if (BindingOperations.GetBindingExpression(this.m_refEmailTextBox, TextBox.TextProperty) != null)
            {
                BindingOperations.GetBindingExpression(this.m_refEmailTextBox, TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion
    }
}

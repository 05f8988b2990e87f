namespace SellaNex.Composer.Utilities.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Attach UIElement behaviors
    /// </summary>
    public static class FrameworkElementBehavior
    {
        /// <summary>
        /// The mouse clicked command property variable
        /// </summary>
        public static readonly DependencyProperty MouseClickedCommandProperty =
            DependencyProperty.RegisterAttached("MouseClickedCommand", typeof(ICommand), typeof(FrameworkElementBehavior), new UIPropertyMetadata(null, new PropertyChangedCallback(OnMouseClicked)));

        /// <summary>
        /// The mouse double clicked command property variable
        /// </summary>
        public static readonly DependencyProperty MouseDoubleClickedCommandProperty =
            DependencyProperty.RegisterAttached("MouseDoubleClickedCommand", typeof(ICommand), typeof(FrameworkElementBehavior), new UIPropertyMetadata(null, new PropertyChangedCallback(OnMouseDoubleClicked)));

        /// <summary>
        /// The is focused property
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FrameworkElementBehavior), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        /// <summary>
        /// Gets the mouse clicked command of the UIElement
        /// </summary>
        /// <param name="frameworkElement">The UIElement</param>
        /// <returns>The Command</returns>
        public static ICommand GetMouseClickedCommand(FrameworkElement frameworkElement)
        {
            return (ICommand)frameworkElement.GetValue(MouseClickedCommandProperty);
        }

        /// <summary>
        /// Sets the mouse clicked command of the UIElement
        /// </summary>
        /// <param name="frameworkElement">The UIElement</param>
        /// <param name="value">The Command</param>
        public static void SetMouseClickedCommand(FrameworkElement frameworkElement, ICommand value)
        {
            frameworkElement.SetValue(MouseClickedCommandProperty, value);
        }

        /// <summary>
        /// Get the value of the IsFocused property.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <returns>A value indicating whether or not the object is focused.</returns>
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        /// <summary>
        /// Set the value of the IsFocused property.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <param name="value">A value indicating whether or not the object should be focused.</param>
        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Called when mouse clicked command has changed.
        /// </summary>
        /// <param name="depObj">The dependency object</param>
        /// <param name="e">The event arguments</param>
        private static void OnMouseClicked(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = depObj as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // PreviewMouseDown tunnels from the root, so the command runs before the pressed child
            // sees the press. Any mouse button triggers it.
            if (e.NewValue != null)
            {
                // Any earlier subscription is removed first, so the element keeps at most one.
                // A change to null removes it.
                element.PreviewMouseDown -= new MouseButtonEventHandler(item_MouseDown);
                element.PreviewMouseDown += new MouseButtonEventHandler(item_MouseDown);
            }
            else if (e.NewValue == null)
            {
                // Removing a newly created delegate works because delegates to the same static
                // method compare equal.
                element.PreviewMouseDown -= new MouseButtonEventHandler(item_MouseDown);
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private static void item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler is only attached to FrameworkElements, so this cast holds. Focus is
            // taken even when the command refuses to run.
            FrameworkElement element = (FrameworkElement)sender;

            // Set the focus of the control
            element.Focus();

            // Execute the MouseClickedCommand
            ICommand MouseClickedCommand = GetMouseClickedCommand(element);
            // The element itself is the command parameter. The press is marked handled only when
            // the command runs, so a refused command lets it reach the child.
            if (MouseClickedCommand.CanExecute(element))
            {
                MouseClickedCommand.Execute(element);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets the mouse double clicked command of the UIElement
        /// </summary>
        /// <param name="frameworkElement">The UIElement</param>
        /// <returns>The Command</returns>
        public static ICommand GetMouseDoubleClickedCommand(FrameworkElement frameworkElement)
        {
            return (ICommand)frameworkElement.GetValue(MouseDoubleClickedCommandProperty);
        }

        /// <summary>
        /// Sets the mouse double clicked command of the UIElement
        /// </summary>
        /// <param name="frameworkElement">The UIElement</param>
        /// <param name="value">The Command</param>
        public static void SetMouseDoubleClickedCommand(FrameworkElement frameworkElement, ICommand value)
        {
            frameworkElement.SetValue(MouseDoubleClickedCommandProperty, value);
        }

        /// <summary>
        /// Called when mouse double clicked command has changed.
        /// </summary>
        /// <param name="depObj">The dependency object</param>
        /// <param name="e">The event arguments</param>
        private static void OnMouseDoubleClicked(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = depObj as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (e.NewValue != null)
            {
                // This handler is separate from the single-click one, so both commands can be set
                // on the same element.
                element.PreviewMouseDown -= new MouseButtonEventHandler(item_MouseLeftButtonDown);
                element.PreviewMouseDown += new MouseButtonEventHandler(item_MouseLeftButtonDown);
            }
            else if (e.NewValue == null)
            {
                element.PreviewMouseDown -= new MouseButtonEventHandler(item_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private static void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double click. The first press of the pair
            // passes through untouched. Any mouse button counts.
            if (e.ClickCount > 1)
            {
                FrameworkElement element = (FrameworkElement)sender;

                element.Focus();

                ICommand MouseDoubleClickedCommand = GetMouseDoubleClickedCommand(element);
                if (MouseDoubleClickedCommand.CanExecute(element))
                {
                    MouseDoubleClickedCommand.Execute(element);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when the IsFocused property value has changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This is a direct cast, so setting IsFocused on a non-UIElement throws.
            UIElement uie = (UIElement)d;
            if ((bool)e.NewValue)
            {
                // Focus is deferred to Background priority so it runs after layout and loading,
                // when the element can take focus. Only true acts: false never removes focus. The
                // callback fires only on change, so focusing again needs a false in between.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { uie.Focus(); }));
            }
        }
    }
}

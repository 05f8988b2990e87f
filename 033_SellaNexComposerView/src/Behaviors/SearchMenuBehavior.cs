using SellaNex.Composer.Controls;
using SellaNex.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// This behavior manages the focus of the search text box of a menu
    /// </summary>
    public class SearchMenuBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Set only while subscribed to the ancestor panel's events. Null means no panel
        /// subscription is active.
        /// </summary>
        private FrameworkElement _parentPanel;

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.IsVisibleChanged += OnAssociatedObjectIsVisibleChanged;
                AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
                AssociatedObject.GotFocus += OnAssociatedObjectGotFocus;
                // Loaded and IsVisibleChanged may both have fired before attach, so focus is also
                // attempted here.
                if (AssociatedObject.IsVisible && AssociatedObject.IsLoaded)
                {
                    AssociatedObject.Focus();
                }
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.IsVisibleChanged -= OnAssociatedObjectIsVisibleChanged;
                AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
                AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
                AssociatedObject.GotFocus -= OnAssociatedObjectGotFocus;
            }
            // Drops any panel subscription left from a lost focus that was never followed by
            // GotFocus.
            UnbindFromParent(_parentPanel);
            base.OnDetaching();
        }


        #region Search menu

        /// <summary>
        /// If the text box gets loaded after being displayed (because of a filtering for example), give it the focus
        /// </summary>
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs args)
        {
            if (AssociatedObject.IsVisible && AssociatedObject.IsLoaded)
            {
                AssociatedObject.Focus();
            }
        }

        /// <summary>
        /// Bind to the parent in order to come back to the TextBox when an other key is pressed.
        /// </summary>
        private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs args)
        {
            // After focus leaves the box, keys typed in the panel are watched so that typing can
            // return focus to the search text.
            BindToParentEvents();
        }

        /// <summary>
        /// Unbind from the parent when the TextBox has the focus
        /// </summary>
        private void OnAssociatedObjectGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            UnbindFromParent(_parentPanel);
        }

        /// <summary>
        /// Check if the TextBox is visible in order to give it the focus.
        /// Reset the TextBox content when he gets collapsed.
        /// Unbind from the parent when the element gets collapsed.
        /// </summary>
        private void OnAssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (AssociatedObject.IsVisible && AssociatedObject.IsLoaded)
            {
                AssociatedObject.Focus();
            }
            // Hiding the box clears the search text, so it reopens empty, and stops watching the
            // panel.
            if (!AssociatedObject.IsVisible)
            {
                AssociatedObject.Text = string.Empty;
                UnbindFromParent(_parentPanel);
            }
        }

        /// <summary>
        /// Bind to the TextBox parent
        /// </summary>
        private void BindToParentEvents()
        {
            var parent = AssociatedObject.FindAncestor<IndexingStackPanel>();
            if (parent != null)
            {
                parent.IsVisibleChanged += OnParentPanelIsVisibleChanged;
                parent.PreviewKeyDown += OnParentPanelPreviewKeyDown;
                _parentPanel = parent;
            }
        }

        /// <summary>
        /// Unbind from the parent element when it gets collapsed
        /// </summary>
        private void OnParentPanelIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(bool)args.NewValue)
            {
                UnbindFromParent(sender as FrameworkElement);
            }
        }

        /// <summary>
        /// Give the focus back to the TextBox when he parent element gets focus and an other key than "arrows" and "enter" keys is pressed
        /// </summary>
        private void OnParentPanelPreviewKeyDown(object sender, KeyEventArgs args)
        {
            // Unsubscribes on the first key either way, so each loss of focus redirects at most
            // one key press.
            UnbindFromParent(sender as FrameworkElement);
            // Arrow keys and Enter are left to the panel for navigating and choosing items. Any
            // other key sends focus back to the search box.
            if (args.Key != Key.Up && args.Key != Key.Down && args.Key != Key.Left && args.Key != Key.Right && args.Key != Key.Return)
            {
                AssociatedObject.Focus();
            }
        }

        private void UnbindFromParent(FrameworkElement parent)
        {
            if (parent != null)
            {
                parent.IsVisibleChanged -= OnParentPanelIsVisibleChanged;
                parent.PreviewKeyDown -= OnParentPanelPreviewKeyDown;
            }
            _parentPanel = null;
        }
        #endregion
    }
}

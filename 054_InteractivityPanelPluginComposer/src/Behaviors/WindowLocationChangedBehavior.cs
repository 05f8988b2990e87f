/*
 * Closes a popup when its host window moves, receives a mouse press, or is deactivated while the
 * application's main window is also inactive. The window is found by walking up from the popup
 * once it is loaded, and Attach hooks its three events. Unloading calls Detach, which runs
 * OnDetaching to unhook them. The Loaded and Unloaded handlers each remove themselves after their
 * first run.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Helpers;
namespace InteractivityPanel.Plugin.Composer.Behaviors
{
    public class WindowLocationChangedBehavior : Behavior<Popup>
    {
        /// <summary>
        /// Host window found by Attach; null when the popup has no Window ancestor, in which case
        /// no events are hooked.
        /// </summary>
        private Window m_refParentWindow;

        protected void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            Attach();
        }

        protected void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            Detach();
        }

        #region Behavior's methods
        protected override void OnAttached()
        {
            base.OnAttached();
            // FindAncestor needs the popup in the visual tree, so hooking waits for Loaded if the
            // popup is not loaded yet.
            if (AssociatedObject.IsLoaded)
            {
                Attach();
            }
            else
            {
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            }
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            if (m_refParentWindow != null)
            {
                m_refParentWindow.LocationChanged -= OnLocationChanged;
                m_refParentWindow.PreviewMouseDown -= OnMouseDown;
                m_refParentWindow.Deactivated -= OnParentWindowDeactivated;
                m_refParentWindow = null;
            }

            base.OnDetaching();
        }

        public void Attach()
        {
            m_refParentWindow = IFWVisualHelper.FindAncestor<Window>(AssociatedObject);

            if (m_refParentWindow != null)
            {
                m_refParentWindow.LocationChanged += OnLocationChanged;
                m_refParentWindow.PreviewMouseDown += OnMouseDown;
                m_refParentWindow.Deactivated += OnParentWindowDeactivated;
            }
        }
        #endregion

        private void OnLocationChanged(object sender, EventArgs e)
        {
            AssociatedObject.IsOpen = false;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The popup closes only when a Window ancestor can be found from the pressed element.
            Window refOwnerWindow = IFWVisualHelper.FindAncestor<Window>(e.OriginalSource as DependencyObject);
            if (refOwnerWindow != null)
            {
                AssociatedObject.IsOpen = false;
            }
        }

        private void OnParentWindowDeactivated(object sender, EventArgs e)
        {
            // Deactivation alone is not enough; the popup stays open while the main window is
            // still active.
            if (!Application.Current.MainWindow.IsActive)
            {
                AssociatedObject.IsOpen = false;
            }
        }
    }
}

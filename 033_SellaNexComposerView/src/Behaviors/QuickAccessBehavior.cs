/*
 * Hides a quick-access window's content whenever the user interacts elsewhere. The triggers are a
 * mouse press in any other application window, the application losing activation, and the main
 * window being resized or changing state. Subscriptions follow the host window's visibility:
 * ListenToOtherWindows runs when the window is or becomes visible, and UnlistenOtherWindows runs
 * when it hides or the behavior detaches. The content is reached through the window's Content cast
 * to IWindowContent, and its IsVisible flag is what every handler clears.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.Controls;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Composer.View.Behaviors
{
    public class QuickAccessBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// A snapshot of the windows open when listening started. It is kept so the same set can be
        /// unsubscribed; windows opened later are not hooked until the next ListenToOtherWindows.
        /// </summary>
        private Window[] _listenedWindows;
        private Window _parentWindow;
        private IWindowContent _windowContent;

        protected override void OnAttached()
        {
            base.OnAttached();
            _parentWindow = AssociatedObject.GetWindow();
            if (_parentWindow.IsVisible)
            {
                ListenToOtherWindows();
            }
            _parentWindow.IsVisibleChanged += OnParentWindowIsVisibleChanged;
            // Assigned after the listen call above. The handlers only read it once an event fires.
            _windowContent = _parentWindow.Content as IWindowContent;
        }

        protected override void OnDetaching()
        {
            UnlistenOtherWindows();
            _parentWindow.IsVisibleChanged -= OnParentWindowIsVisibleChanged;
            _parentWindow = null;
            _windowContent = null;
            base.OnDetaching();
        }

        private void OnParentWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs arsg)
        {
            if ((bool)arsg.NewValue)
            {
                ListenToOtherWindows();
            }
            else
            {
                UnlistenOtherWindows();
            }
        }

        #region QuickAccess window
        private void OnApplicationDeactivated(object sender, EventArgs eventArgs)
        {
            _windowContent.IsVisible = false;
        }

        /// <summary>
        /// A press inside a QuickAccessRequestorControl is marked handled so the requestor itself
        /// does not act on that click. The content is hidden in either case, as long as the clicked
        /// element belongs to a window.
        /// </summary>
        private void OnOtherWindowPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            var originalElement = args.OriginalSource as FrameworkElement;
            if (originalElement != null && _windowContent.IsVisible)
            {
                var requestor = originalElement.FindAncestor<QuickAccessRequestorControl>();
                if (requestor != null)
                {
                    args.Handled = true;
                }
                var window = originalElement.GetWindow();
                if (window != null)
                {
                    _windowContent.IsVisible = false;
                }
            }
        }

        private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            _windowContent.IsVisible = false;
        }

        private void OnMainWindowStateChanged(object sender, EventArgs eventArgs)
        {
            _windowContent.IsVisible = false;
        }

        /// <summary>
        /// Unsubscribing first keeps repeated visibility changes from stacking duplicate handlers
        /// on the same windows and application events.
        /// </summary>
        private void ListenToOtherWindows()
        {
            if (Application.Current != null)
            {
                UnlistenOtherWindows();
                _listenedWindows = new Window[Application.Current.Windows.Count];
                Application.Current.Windows.CopyTo(_listenedWindows, 0);
                foreach (var window in _listenedWindows)
                {
                    // The quick-access window itself is skipped, so clicks inside it never hide
                    // it.
                    if (window != _parentWindow)
                    {
                        window.PreviewMouseDown += OnOtherWindowPreviewMouseDown;
                    }
                }
                Application.Current.Deactivated += OnApplicationDeactivated;
                Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
                Application.Current.MainWindow.SizeChanged += OnMainWindowSizeChanged;
            }
        }

        /// <summary>
        /// The application and main-window events are removed only when a snapshot exists, which
        /// mirrors the single place where they were added.
        /// </summary>
        private void UnlistenOtherWindows()
        {
            if (_listenedWindows != null)
            {
                foreach (var window in _listenedWindows)
                {
                    if (window != _parentWindow)
                    {
                        window.PreviewMouseDown -= OnOtherWindowPreviewMouseDown;
                    }
                }
                _listenedWindows = null;
                if (Application.Current != null)
                {
                    Application.Current.Deactivated -= OnApplicationDeactivated;
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.StateChanged -= OnMainWindowStateChanged;
                        Application.Current.MainWindow.SizeChanged -= OnMainWindowSizeChanged;
                    }
                }
            }
        }
        #endregion
    }
}

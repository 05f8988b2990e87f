/*
 * A control that follows its view model's picker state. While that state is picking, it watches
 * mouse presses in the application's windows so that a press outside this control's visual tree
 * ends binding mode. A ViewModel change subscribes to CurrentPickerStateChanged and sets
 * IsPickingMode from the current state. Each IsPickingMode change detaches the window handlers
 * added earlier and, when turning on, attaches new ones. Unloading drops the view model, which
 * turns picking mode off, and then removes any handlers still listed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using SellaNex.Helpers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;

using PropertyInspector.Plugin.Composer.ViewModel;

namespace PropertyInspector.Plugin.Composer.Controls
{
    public class BindingSourcePropertiesPanelControl : Control
    {
        #region ViewModel property
        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(
            "ViewModel",
            typeof(BindingSourcePropertiesPanelContentVM),
            typeof(BindingSourcePropertiesPanelControl),
            new FrameworkPropertyMetadata(null, OnViewModelChanged));

        public BindingSourcePropertiesPanelContentVM ViewModel
        {
            get { return (BindingSourcePropertiesPanelContentVM)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingSourcePropertiesPanelControl p = (BindingSourcePropertiesPanelControl)d;
            BindingSourcePropertiesPanelContentVM oldViewModel = (BindingSourcePropertiesPanelContentVM)e.OldValue;
            BindingSourcePropertiesPanelContentVM newViewModel = p.ViewModel;
            p.OnViewModelChanged(oldViewModel, newViewModel);
        }
        #endregion

        #region IsPickingMode property
        public static readonly DependencyProperty IsPickingModeProperty =
        DependencyProperty.Register(
            "IsPickingMode",
            typeof(bool),
            typeof(BindingSourcePropertiesPanelControl),
            new FrameworkPropertyMetadata(false, OnIsPickingModeChanged));

        public bool IsPickingMode
        {
            get { return (bool)GetValue(IsPickingModeProperty); }
            set { SetValue(IsPickingModeProperty, value); }
        }

        private static void OnIsPickingModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingSourcePropertiesPanelControl p = (BindingSourcePropertiesPanelControl)d;
            bool oldIsPickingMode = (bool)e.OldValue;
            bool newIsPickingMode = p.IsPickingMode;
            p.OnIsPickingModeChanged(oldIsPickingMode, newIsPickingMode);
        }
        #endregion

        /// <summary>
        /// This list holds the windows that currently carry OnWindowPreviewMouseDown, so removal
        /// reaches exactly the windows that got a handler. It is filled only when picking starts,
        /// so a window opened later gets no handler.
        /// </summary>
        protected List<Window> m_lstListenedWindows = new List<Window>();

        public BindingSourcePropertiesPanelControl()
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Setting ViewModel to null runs OnViewModelChanged, which sets IsPickingMode to false and
        /// so detaches the window handlers. The loop below then removes any handlers still listed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel = null;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;

            foreach (Window w in m_lstListenedWindows)
            {
                // A new delegate is enough to remove the handler, because delegates compare equal
                // when they wrap the same method on the same instance.
                w.RemoveHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(OnWindowPreviewMouseDown));
            }
            m_lstListenedWindows.Clear();
        }

        /// <summary>
        /// This runs in the tunnelling preview phase, before the pressed element sees the press. A
        /// visual with no common visual ancestor with this control, such as one in a different
        /// window's tree, counts as outside. Such a press leaves binding mode and is marked
        /// handled, so it does not also act on what was clicked.
        /// </summary>
        protected void OnWindowPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            Visual v = e.OriginalSource as Visual;
            if (v != null && v.FindAncestor<Window>() != null
                && v.FindCommonVisualAncestor(this) == null)
            {
                ViewModel.LeaveBindingMode();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The old view model is unsubscribed only after picking mode is cleared, so its window
        /// handlers come off first. The new one is subscribed before IsPickingMode is read from its
        /// current state, so the control starts in step with it.
        /// </summary>
        protected virtual void OnViewModelChanged(BindingSourcePropertiesPanelContentVM oldViewModel, BindingSourcePropertiesPanelContentVM newViewModel)
        {
            if (oldViewModel != null)
            {
                IsPickingMode = false;
                oldViewModel.CurrentPickerStateChanged -= OnViewModelCurrentPickerStateChanged;
            }

            if (newViewModel != null)
            {
                newViewModel.CurrentPickerStateChanged += OnViewModelCurrentPickerStateChanged;
                IsPickingMode = newViewModel.CurrentPickerState != null && newViewModel.CurrentPickerState is PickingBindingPanelState;
            }
        }

        protected void OnViewModelCurrentPickerStateChanged(object sender, IFWPropertyChangedEventArgs<BindingPanelState> args)
        {
            IsPickingMode = args.NewValue is PickingBindingPanelState;
        }

        /// <summary>
        /// Only a real change of the bool reaches this method, so exactly one branch runs: true to
        /// false detaches the handlers, and false to true attaches them to the windows open at that
        /// moment.
        /// </summary>
        protected virtual void OnIsPickingModeChanged(bool oldIsPickingMode, bool newIsPickingMode)
        {
            if (oldIsPickingMode)
            {
                foreach (Window w in m_lstListenedWindows)
                {
                    w.RemoveHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(OnWindowPreviewMouseDown));
                }
                m_lstListenedWindows.Clear();
            }

            if (newIsPickingMode)
            {
                foreach (object o in System.Windows.Application.Current.Windows)
                {
                    if (o is Window)
                    {
                        (o as Window).AddHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(OnWindowPreviewMouseDown));
                        m_lstListenedWindows.Add(o as Window);
                    }
                }
            }
        }
    }
}

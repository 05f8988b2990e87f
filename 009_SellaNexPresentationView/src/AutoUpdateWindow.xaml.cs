using System;
using System.ComponentModel;
using System.Windows;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Interaction logic for AutoUpdateWindow.xaml
    /// </summary>
    public partial class AutoUpdateWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the AutoUpdateWindow class
        /// </summary>
        public AutoUpdateWindow()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UpdateWindow_IsVisibleChanged);
            ContentRendered += OnContentRendered;
        }

        /// <summary>
        /// Occurs when the content is rendered
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            // Initialization waits for the first render so the status and the update list are
            // filled only once the window is actually on screen.
            if (DataContext != null && DataContext is AutoUpdateWindowVM)
            {
                
                (DataContext as AutoUpdateWindowVM).Initiliaze();
            }
        }

        /// <summary>
        /// Occurs when the IsVisible property has changed
        /// </summary>
        private void UpdateWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any transition to hidden closes the window, so the view model hiding it, for example
            // through Later, also ends its lifetime.
            if (!(bool)e.NewValue)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Closing override
        /// </summary>
        /// <param name="e">Event param</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The handler is removed and the view model disposed even if a Closing handler set
            // Cancel, so a cancelled close still leaves the window unsubscribed.
            base.OnClosing(e);
            IsVisibleChanged -= new DependencyPropertyChangedEventHandler(UpdateWindow_IsVisibleChanged);

            // Disposing the data context detaches the view model from the update and downloader
            // services when the window goes away.
            if (DataContext is IDisposable)
            {
                ((IDisposable)DataContext).Dispose();
            }
        }
    }
}

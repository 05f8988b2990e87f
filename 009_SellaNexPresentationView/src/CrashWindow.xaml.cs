using System;
using System.Windows;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// A Window to display the crash information
    /// </summary>
    public partial class CrashWindow : Window
    {
        /// <summary>
        /// Set when the view model asked for the close, so OnClosed does not run the No command a
        /// second time.
        /// </summary>
        private bool m_bclosedByVM = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public CrashWindow()
        {
            // Subscribed before InitializeComponent so a data context set during initialization is
            // still observed.
            DataContextChanged += new DependencyPropertyChangedEventHandler(CrashWindow_DataContextChanged);
            InitializeComponent();
            Input.TouchExtensions.StartForcingMouseUsage();
        }

        /// <summary>
        /// Closed event
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A close from the window itself (e.g. the title bar) counts as declining: the report
            // is archived and removed through the No command.
            if (!m_bclosedByVM && DataContext is CrashWindowVM)
            {
                CrashWindowVM vm = (DataContext as CrashWindowVM);
                // Only a CrashWindowVM gets this fallback; a CustomCrashWindowVM is closed without
                // any command.
                vm.NoCommand.Execute(null);
            }
            Input.TouchExtensions.StopForcingMouseUsage();
        }

        /// <summary>
        /// Data context changed event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Arguments</param>
        void CrashWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches the close event of the old view model
            if (e.OldValue is CrashWindowVM)
            {
                ((CrashWindowVM)e.OldValue).Close -= OnCloseRequested;

            }
            else if (e.OldValue is CustomCrashWindowVM)
            {
                ((CustomCrashWindowVM)e.OldValue).CloseRequested -= OnCloseRequested;
            }

            // Observes close event
            if (e.NewValue is CrashWindowVM)
            {
                ((CrashWindowVM)e.NewValue).Close += OnCloseRequested;
            }
            else if (e.NewValue is CustomCrashWindowVM)
            {
                ((CustomCrashWindowVM)e.NewValue).CloseRequested += OnCloseRequested;
            }
        }

        /// <summary>
        /// Manages the close event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Arguments</param>
        void OnCloseRequested(object sender, EventArgs e)
        {
            // Must be set before Close, because Close raises OnClosed synchronously and reads this
            // flag.
            m_bclosedByVM = true;
            Close();
        }
    }
}

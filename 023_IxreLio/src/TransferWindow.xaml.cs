/*
 * Code-behind for a WPF window that exposes a Progress value as a dependency property, so it can
 * take part in binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxreLio
{
    public partial class TransferWindow : System.Windows.Window
    {
        #region Constructor
        public TransferWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region DependencyProperty ProgressProperty
        /// <summary>
        /// Defaults to 0.0, and every change is routed through OnProgressChanged below.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress",
            typeof(double),
            typeof(TransferWindow),
            new FrameworkPropertyMetadata(0.0)
            {
                PropertyChangedCallback = OnProgressChanged
            });
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        /// <summary>
        /// WPF calls this static callback on each change. It forwards the old and new values to the
        /// instance overload, reading the new one back through Progress.
        /// </summary>
        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var volumeSelectionUC = (TransferWindow)d;
            double oldValue = (double)e.OldValue;
            double newValue = volumeSelectionUC.Progress;
            volumeSelectionUC.OnProgressChanged(oldValue, newValue);
        }
        /// <summary>
        /// Does nothing here; a subclass can override it to react to progress changes.
        /// </summary>
        protected virtual void OnProgressChanged(double oldProgress, double newProgress) { }
        #endregion
    };
}

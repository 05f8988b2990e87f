using System;
using System.Windows;
using System.Windows.Threading;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Window used to hide .NET application while UpdateWindow is not shown
    /// </summary>
    public partial class LoadingWindow : Window, IDisposable
    {
        #region Constants

        /// <summary>
        /// Delay, in seconds, between Show and the overlay becoming visible, so short operations
        /// finish without it ever appearing.
        /// </summary>
        private const int c_nTIME_BEFORE_SHOW_LOADING_WINDOW = 1;
        #endregion


        #region private members

        protected DispatcherTimer m_refDispatcherTimer;
        #endregion

        #region ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LoadingWindow()
        {
            this.InitializeComponent();
            // The timer is created here but only started by Show, so a freshly built window stays
            // hidden.
            this.m_refDispatcherTimer = new DispatcherTimer();
            this.m_refDispatcherTimer.Interval = TimeSpan.FromSeconds(LoadingWindow.c_nTIME_BEFORE_SHOW_LOADING_WINDOW);
            this.m_refDispatcherTimer.Tick += new EventHandler(this.OnDispatcherTimerTick);
            this.Visibility = Visibility.Hidden;
        }

        #endregion

        #region private methods

        protected void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // The timer keeps running after this, so later ticks set Visible again until Mask or
            // Show stops it.
            this.Visibility = Visibility.Visible;
        }

        #endregion

        #region public methods

         /// <summary>
        /// Defines the rect of this loading window from a reference (in absolute screen coordinates)
        /// </summary>
        /// <param name="refReferential">element the window is placed over</param>
        public void Show(FrameworkElement refReferential)
        {
            // Stopping first restarts the delay from zero when Show is called again before the
            // overlay appeared.
            this.m_refDispatcherTimer.Stop();

            // PointToScreen needs the element to be connected to a presentation source; when it is
            // not, or is null, the window is neither placed nor shown.
            if (refReferential != null && PresentationSource.FromVisual(refReferential) != null)
            {
                //get the referential's top-left corner
                var fromDevice = PresentationSource.FromVisual(refReferential).CompositionTarget.TransformFromDevice;
                Point topLeft = fromDevice.Transform(refReferential.PointToScreen(new Point(0, 0)));
                //get the referential's bottom-right corner
                Point bottomRight = fromDevice.Transform(refReferential.PointToScreen(new Point(refReferential.ActualWidth, refReferential.ActualHeight)));

                // Min and Abs keep the rectangle valid when screen coordinates are mirrored, for
                // example under a right-to-left or rotated transform, where bottom-right can lie
                // left of or above top-left.
                this.Left = Math.Min(topLeft.X, bottomRight.X);
                this.Top = Math.Min(topLeft.Y, bottomRight.Y);
                this.Width = Math.Abs(bottomRight.X - topLeft.X);
                this.Height = Math.Abs(bottomRight.Y - topLeft.Y);

                this.m_refDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Masks the loading window
        /// </summary>
        public void Mask()
        {
            // Stopping the timer before hiding prevents a pending tick from showing the overlay
            // again right after it was masked.
            this.m_refDispatcherTimer.Stop();
            this.Visibility = Visibility.Hidden;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            if (this.m_refDispatcherTimer != null)
            {
                // Unsubscribing with a new delegate of the same target and method still removes
                // the original handler, because delegates compare by target and method.
                this.m_refDispatcherTimer.Tick -= new EventHandler(this.OnDispatcherTimerTick);
                this.m_refDispatcherTimer.Stop();
                this.m_refDispatcherTimer = null;
            }
            // Closing ends the window itself, so the instance cannot be shown again after Dispose.
            this.Close();
        }
        #endregion
    }
}

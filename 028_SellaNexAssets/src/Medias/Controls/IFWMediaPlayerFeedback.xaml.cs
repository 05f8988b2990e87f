/*
 * Shows a short play, pause or rewind indicator. Each Do…Feedback method picks one of three
 * packaged images, publishes its path through the read-only FeedbackImagePath property, and then
 * passes the services locator to Feedback.DoFeedback. The control takes no part in hit testing,
 * and when it is disabled the methods return before changing anything.
 */
using System.Windows;

using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Medias.Controls
{
    /// <summary>
    /// Interaction logic for IFWMediaPlayerFeedback.xaml
    /// </summary>
    public partial class IFWMediaPlayerFeedback
    {
        #region ContentWidthProperty
        /// <summary>
        /// ContentWidth and ContentHeight both default to 155 and have no change callback, so this
        /// class does not react to them.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth",
                                        typeof(double),
                                        typeof(IFWMediaPlayerFeedback),
                                        new FrameworkPropertyMetadata(155.0d));

        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }
        #endregion //ContentWidthProperty
        #region ContentHeightProperty
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight",
                                        typeof(double),
                                        typeof(IFWMediaPlayerFeedback),
                                        new FrameworkPropertyMetadata(155.0d));
        
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }
        #endregion //ContentHeightProperty
        #region FeedbackImagePathProperty
        /// <summary>
        /// Registered read-only so outside code can read and bind to the path, while only this
        /// class and derived classes can set it through SetFeedbackImagePath.
        /// </summary>
        private static readonly DependencyPropertyKey FeedbackImagePathPropertyKey =
        DependencyProperty.RegisterReadOnly("FeedbackImagePath",
                                            typeof(string),
                                            typeof(IFWMediaPlayerFeedback),
                                            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty FeedbackImagePathProperty = FeedbackImagePathPropertyKey.DependencyProperty;

        public string FeedbackImagePath
        {
            get { return (string)GetValue(FeedbackImagePathProperty); }
        }

        protected void SetFeedbackImagePath(string value)
        {
            SetValue(FeedbackImagePathPropertyKey, value);
        }
        #endregion //FeedbackImagePathProperty
        
        /// <summary>
        /// Pack URIs pointing at image resources built into the assets assembly, one for each kind
        /// of feedback.
        /// </summary>
        private const string PlayFeedbackImage = "pack://application:,,,/SellaNexAssets028;Component/Resources/Feedbacks/feedbackPlay.png";
        private const string PauseFeedbackImage = "pack://application:,,,/SellaNexAssets028;Component/Resources/Feedbacks/feedbackPause.png";
        private const string RewindFeedbackImage = "pack://application:,,,/SellaNexAssets028;Component/Resources/Feedbacks/feedbackRewind.png";

        public IFWMediaPlayerFeedback()
        {
            InitializeComponent();
            // Keeps the overlay out of hit testing so clicks and hovers reach the elements beneath
            // it.
            IsHitTestVisible = false;
        }

        public void DoPlayFeedback(IIFWServicesLocator servicesLocator)
        {
            // A disabled control leaves both the image path and the feedback untouched, so the
            // previous image path stays set.
            if (!IsEnabled)
                return;
            
            // Setting the path first means it already holds the new value when DoFeedback is
            // called.
            SetFeedbackImagePath(PlayFeedbackImage);
            
            Feedback.DoFeedback(servicesLocator);
        }

        public void DoPauseFeedback(IIFWServicesLocator servicesLocator)
        {
            if (!IsEnabled)
                return;
            
            SetFeedbackImagePath(PauseFeedbackImage);
            
            Feedback.DoFeedback(servicesLocator);
        }

        public void DoRewindFeedback(IIFWServicesLocator servicesLocator)
        {
            if (!IsEnabled)
                return;
            
            SetFeedbackImagePath(RewindFeedbackImage);
            
            Feedback.DoFeedback(servicesLocator);
        }
    }
}

using System.Windows;
using System.Windows.Documents;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class implements base adorner required for feedback to plug IFWFeedbackManagerBehavior to control
    /// This adorner implements base functionnalities for feedback purpose such as visibility setup, regarding contact states.
    /// Each contact for a given control is associated with its own adorner, stored as a dictionary of contact id/Adorner.
    /// </summary>
    public abstract class IFWFeedbackAdorner : Adorner 
    {
        #region Dependency properties
        /// <summary>
        /// Read-only so that only this adorner and derived classes can set it, through
        /// SetStartPoint.
        /// </summary>
        private static readonly DependencyPropertyKey StartPointPropertyKey = DependencyProperty.RegisterReadOnly("StartPoint", typeof(Point), typeof(IFWFeedbackAdorner), new FrameworkPropertyMetadata(new Point()));
        /// <summary>
        /// Gets the StartPoint property.  This dependency property stores the original contact point at creation time.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty = StartPointPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the StartPoint property.  This dependency property stores the original contact point at creation time.
        /// </summary>
        public Point StartPoint {
            get { return (Point)GetValue(StartPointProperty); }
        }

        /// <summary>
        /// Protected method to set StartPoint value
        /// </summary>
        /// <param name="value"></param>
        protected void SetStartPoint(Point value)
        {
            SetValue(StartPointPropertyKey, value);
        }

        /// <summary>
        /// IsValid Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(
            "IsValid",
            typeof(bool),
            typeof(IFWFeedbackAdorner),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback (OnIsValidChanged)));

        /// <summary>
        /// Gets or sets the IsValid property.  This dependency property is used by this adorner object to handle its visibility. This value is regarded by IFWFeedbackManagerBehavior object to decide which adorners should be rendered
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsValid property.
        /// </summary>
        private static void OnIsValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWFeedbackAdorner)d).OnIsValidChanged(e);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsValid property.
        /// </summary>
        protected virtual void OnIsValidChanged(DependencyPropertyChangedEventArgs e)
        {
            // Visibility follows IsValid directly; setting IsValid to false hides the adorner
            // again.
            bool bIsValid = (bool)e.NewValue;

            Visibility = bIsValid ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Create a new IFWFeedbackAdorner, used to provide generic functions for feedback purposes.
        /// </summary>
        /// <param name="eltAdornedElement"></param>
        /// <param name="ptStartPoint"></param>
        public IFWFeedbackAdorner(UIElement eltAdornedElement, Point ptStartPoint) : base(eltAdornedElement) 
        {
            // Starts collapsed so nothing shows until a feedback behavior marks the adorner valid,
            // for example after the minimum displacement.
            Visibility = Visibility.Collapsed;
            // Not hit-test visible so the overlay never steals touches or hit tests from the
            // elements beneath it.
            IsHitTestVisible = false;          
            SetStartPoint(ptStartPoint);
        }
        #endregion

    }
}

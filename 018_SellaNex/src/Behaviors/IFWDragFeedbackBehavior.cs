using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This filter provides drag feedback:
    /// By creating a relevant IFWDragAdorner that overlaps exactly onto the control the behavior is attached to.
    /// This behavior is meant to be attached to a specific element to display drag feedback.
    /// IFWFeedbackManagerBehavior must be attached onto an element (commonly a canvas) to raise for touch events that will be transferred to feedback behavior.
    /// Feedback manager will destroy all created adorners when lost contact is raised.
    /// You can disable this feature by setting ClearOnLostContact to false
    /// </summary>
    public class IFWDragFeedbackBehavior : IFWFeedbackBehavior
    {
        #region Methods
        /// <summary>
        /// Creates a drag adorner on touch down, but only when this behavior has no live adorner,
        /// so a second finger gets none.
        /// </summary>
        public override IFWFeedbackAdorner InitializeAdorner(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs)
        {
            //test whether feedback is allowed to create more contacts
            //if not, return null, we don't want to display this feedback.
            if ((FeedbackAdorners != null) && (FeedbackAdorners.Count > 0))
            {
                // Null tells the caller no feedback is shown for this contact.
                return null;
            }

            Point ptStartPoint = GetPosition(refManagerBehavior, refTouchEventArgs);
            IFWDragAdorner refNewAdorner = new IFWDragAdorner(AssociatedObject, ptStartPoint);
            // Explicit size matches the adorned element so the painted copy overlaps it exactly.
            refNewAdorner.Width = AssociatedObject.ActualWidth;
            refNewAdorner.Height = AssociatedObject.ActualHeight;

            // Dictionary is created lazily on the first adorner.
            if (FeedbackAdorners == null)
            {
                FeedbackAdorners = new Dictionary<int, IFWFeedbackAdorner>();
            }

            // Keyed by touch device id so move and lost-contact events find it again.
            FeedbackAdorners[refTouchEventArgs.TouchDevice.Id] = refNewAdorner;
            return refNewAdorner;
        }

        protected override Point GetPosition(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs)
        {
            // Relative to the attached element, matching the coordinate space of the adorner's
            // start point.
            return (refTouchEventArgs.GetTouchPoint(AssociatedObject)).Position;
        }

        protected override void UpdateAdorner(IFWFeedbackAdorner refAdorner, Point ptNewPosition)
        {
            IFWDragAdorner refDragAdorner = refAdorner as IFWDragAdorner;
            if (refDragAdorner != null)
            {
                // Invalid adorners are not moved, so the image does not jump while the minimum
                // displacement is pending.
                if (refDragAdorner.IsValid)
                {
                    refDragAdorner.UpdateContactPosition(ptNewPosition);
                }
            }
        }
        #endregion
    }
}

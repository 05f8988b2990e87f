using System.Windows;
using System.Windows.Media;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class can be used to display a translating adorner, whose content is linked to a control
    /// Use the IFWFeedbackManagerBehavior and the IFWDragFeedbackBehavior to plug this adorner into a control
    /// </summary>
    public class IFWDragAdorner : IFWFeedbackAdorner
    {
        #region Member objects
        /// <summary>
        /// Brush used for filling of adorner
        /// </summary>
        protected VisualBrush m_brsDraggedElement;
        /// <summary>
        /// Store the last known position registered on last contact update
        /// Used to compute translation
        /// </summary>
        protected Point m_ptPreviousPosition = new Point();
        /// <summary>
        /// The total translation of this adorner since contact started.
        /// </summary>
        protected TranslateTransform m_trsTranslateTransform = new TranslateTransform(0, 0);

        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Create an IFWDragAdorner draggable object that overlaps adorned element
        /// </summary>
        /// <param name="eltAdornedElement">Anchor of adorner, the object where adnorer is attached</param>
        /// <param name="ptStartPoint">The position of the contact</param>
        public IFWDragAdorner(UIElement eltAdornedElement, Point ptStartPoint) : base(eltAdornedElement, ptStartPoint) 
        {
            // Seeding the previous position with the start point makes the first move translate by
            // its offset from the touch-down point.
            m_ptPreviousPosition = ptStartPoint;
            // The brush paints a live copy of the adorned element, so the dragged image follows
            // its current look.
            m_brsDraggedElement = new VisualBrush(eltAdornedElement);
            // The translation is applied once, as the RenderTransform of this adorner.
            RenderTransform = m_trsTranslateTransform;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method is used to update adorner transformation regarding contact movement
        /// </summary>
        /// <param name="ptContactPosition">The new contact position</param>
        public void UpdateContactPosition(Point ptContactPosition) 
        {
            // Translation accumulates deltas: start (10,10), moves to (15,12) then (20,20) give a
            // total of (10,10).
            m_trsTranslateTransform.X += ptContactPosition.X - m_ptPreviousPosition.X;
            m_trsTranslateTransform.Y += ptContactPosition.Y - m_ptPreviousPosition.Y;

            // Must be stored after the deltas are applied, or the next delta would be measured
            // from a stale point.
            m_ptPreviousPosition = ptContactPosition;
        }

        /// <summary>
        /// Visual rendering
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            drawingContext.PushTransform(Transform.Identity);

            // Size comes from ActualWidth and ActualHeight, which the drag behavior seeds from the
            // adorned element's size.
            drawingContext.DrawRectangle(m_brsDraggedElement, null, new Rect(0, 0, ActualWidth, ActualHeight));

            // Pops the pushed transform so later drawing in this context is not translated.
            drawingContext.Pop();
        }
        #endregion
    }
}

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Feedback shown on the visual under a drag-and-drop operation.
    /// </summary>
    public class DragAndDropTargetVisualFeedBackVM : VisualFeedbackVM
    {
        #region IsDraggedFromScene Read / Write

        /// <summary>
        /// Whether the dragged item comes from the scene.
        /// </summary>
        protected bool m_refIsDraggedFromScene = false;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        /// <returns>
        /// The property value
        /// </returns>
        public bool IsDraggedFromScene
        {
            get
            {
                return m_refIsDraggedFromScene;
            }
            set
            {
                if (m_refIsDraggedFromScene != value)
                {
                    m_refIsDraggedFromScene = value;

                    NotifyPropertyChanged("IsDraggedFromScene");
                }
            }
        }

        #endregion

        /// <summary>
        /// Defaults to a drag that starts outside the scene. Setting the property here raises a
        /// change notification only when true is passed.
        /// </summary>
        public DragAndDropTargetVisualFeedBackVM(bool bIsDraggedFromScene = false)
        {
            IsDraggedFromScene = bIsDraggedFromScene;
        }
    }
}

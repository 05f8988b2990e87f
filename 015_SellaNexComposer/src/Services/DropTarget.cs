using System.Windows;
using SellaNex.Composer.Common.Interfaces;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Define a drop target.
    /// </summary>
    public class DropTarget
    {
        #region Public

        /// <summary>
        /// Gets or sets the ViewModel associated with the target.
        /// </summary>
        public object TargetModel { get; set; }

        /// <summary>
        /// Gets or sets the position of the element associated with the target.
        /// </summary>
        public Point? TargetPosition { get; set; }

        /// <summary>
        /// Gets or sets the index of the target in relation to the collection indicated by its parent ViewModel
        /// </summary>
        public int TargetIndex { get; set; }

        /// <summary>
        /// Constructor of a drop target.
        /// </summary>
        /// <param name="refTargetModel">The ViewModel associated with the target.</param>
        /// <param name="refTargetPosition">The position of the element associated with the target.</param>
        /// <param name="nTargetIndex">The index of the target in relation to the collection
        /// indicated by its parent ViewModel.</param>
        public DropTarget(object refTargetModel, Point? refTargetPosition, int nTargetIndex)
        {    
            // The target stores the model it is given as it is; it makes no copy and checks
            // nothing, so a null model or a null position can be stored.
            TargetModel = refTargetModel;
            TargetPosition = refTargetPosition;
            // The index is taken as given, with no range check against the parent collection; code
            // reading it must not assume it is in bounds.
            TargetIndex = nTargetIndex;
        }

        #endregion
    }
}

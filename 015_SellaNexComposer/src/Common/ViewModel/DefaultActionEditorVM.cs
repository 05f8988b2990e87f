using SellaNex.Presentation.Model.Actions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Implements the <see cref="IViewModel"/> and the <see cref="IModelTarget"/> interfaces
    /// implementing the view model for an editor used by the <see cref="ActionModel"/> object.
    /// </summary>
    public class DefaultActionEditorVM : ActionEditorVM<ActionModel>
    {
        #region Public and protected properties, constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultActionEditorVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The <see cref="IIFWServicesLocator"/> to use.</param>
        public DefaultActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Handles the changes on the <see cref="ActionEditorVM{T}.ActionModel"/>.
        /// </summary>
        /// <param name="refOldValue">The old <see cref="ActionModel"/>.</param>
        /// <param name="refNewValue">The new <see cref="ActionModel"/>.</param>
        protected override void HandleActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
        }
        #endregion
    }
}

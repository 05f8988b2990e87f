/*
 * Specializes the local visual definition for a space model, changing only two hooks of the base:
 * readiness for consolidation also demands a model, and the default visual is taken from the
 * presentation definition's space default style.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

/**
* @ingroup ComposerCommon
* @{
*/
namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A space local resource (visual and behaviors).
    /// </summary>
    public class DesignLocalSpaceDefinitionVM : DesignLocalVisualDefinitionVM
    {
        public DesignLocalSpaceDefinitionVM(IIFWServicesLocator refServicesLocator, SpaceModel refModel) : base(refServicesLocator, refModel)
        {

        }

        #region Overriden methods

        /// <summary>
        /// @copydoc DesignLocalVisualDefinitionVM::IsReadyForConsolidation()
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            // The && stops before the base check when no model is set, so consolidation reports
            // not ready.
            return Model != null && base.IsReadyForConsolidation();
        }

        /// <summary>
        /// @copydoc DesignLocalVisualDefinitionVM::GetDefaultVisual()
        /// </summary>
        protected override string GetDefaultVisual()
        {
            AbstractDesignVisualStyleDefinition refVisual = m_refPresentationDefinition.GetDefaultVisualStyleForSpace();
            // With no default space style this returns null instead of throwing.
            return refVisual != null ? refVisual.ViewName : null;
        }

        #endregion
    }
}

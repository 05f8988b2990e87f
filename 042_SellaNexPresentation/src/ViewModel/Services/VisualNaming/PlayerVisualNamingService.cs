/*
 * Answers visual-name lookups for the player by passing each one to the presentation view model,
 * which the constructor stores as the visual node. The service holds no other state.
 */
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Assets.Services.VisualNaming;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Services.VisualNaming
{
    public class PlayerVisualNamingService : IIFWVisualNamingService, IIFWService
    {
        #region IIFWVisualNamingService implementation
        public IIFWVisualNode VisualNode
        {
            get;
            protected set;
        }
        #endregion

        public PlayerVisualNamingService(PresentationVM refPresentationVM)
        {
            VisualNode = refPresentationVM;
        }

        /// <summary>
        /// Returns null when VisualNode is null, which happens when the constructor received null
        /// or a subclass cleared it.
        /// </summary>
        public IFWVisualVM GetVisualByName(string strVisualName)
        {
            if (VisualNode != null)
            {
                return VisualNode.GetVisualByName(strVisualName);
            }

            return null;
        }
    }
}

using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Assets.Services.TemporaryVisuals
{
    /// <summary>
    /// Keeps the link between a parent visual and the temporary visuals attached to it.
    /// </summary>
    public interface IIFWTemporaryVisualsMappingService : IIFWService
    {
        /// <summary>
        /// Retrieves the temporary visuals VMs attached to a visual
        /// </summary>
        List<IFWVisualVM> GetTemporaryVisuals(IFWVisualVM refParentVisualVM);

        /// <summary>
        /// Associate a temporary visual to a visual
        /// </summary>
        void AddTemporaryVisual(IFWVisualVM refParentVisualVM, IFWVisualVM refTemporaryVisualVM);

        /// <summary>
        /// Removes the association between the temporary visuals and their parent
        /// </summary>
        void RemoveTemporaryVisual(IFWVisualVM refTemporaryVisualVM);

        /// <summary>
        /// Removes the association for all temporary visuals of a parent
        /// </summary>
        void UnreferenceParentVisual(IFWVisualVM refParentVisualVM);
    }
}

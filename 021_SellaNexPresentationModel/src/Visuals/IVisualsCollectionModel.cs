/*
 * Contract for a model with a settable observable collection of ContainableVisualModel items.
 */
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Visuals
{
    public interface IVisualsCollectionModel
    {
        IFWObservableCollectionEx<ContainableVisualModel> Items { get; set; }
    }
}

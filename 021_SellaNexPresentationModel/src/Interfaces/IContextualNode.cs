/*
 * Contract for a node that exposes a settable VisualContext.
 */
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.Interfaces
{
    public interface IContextualNode
    {
        VisualContext VisualContext { get; set; }
    }
}

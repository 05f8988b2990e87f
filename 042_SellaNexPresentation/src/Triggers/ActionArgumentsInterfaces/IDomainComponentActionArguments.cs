/*
 * Action arguments that expose, through a getter-only property, the domain component view model
 * they carry.
 */
using SellaNex.Assets.DomainComponents;
using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Presentation.Triggers.ActionArgumentsInterfaces
{
    public interface IDomainComponentActionArguments : IActionArguments
    {
        IFWDomainComponentVM DomainComponent { get; }
    }
}

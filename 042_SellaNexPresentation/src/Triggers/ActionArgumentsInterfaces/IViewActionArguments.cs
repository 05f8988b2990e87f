/*
 * Action arguments that expose, through a getter-only property, the IFWAbstractViewVM they carry.
 */
using SellaNex.Presentation.Model.Actions;
using SellaNex.Assets.Common;

namespace SellaNex.Presentation.Triggers.ActionArgumentsInterfaces
{
    public interface IViewActionArguments : IActionArguments
    {
        IFWAbstractViewVM View { get; }
    }
}

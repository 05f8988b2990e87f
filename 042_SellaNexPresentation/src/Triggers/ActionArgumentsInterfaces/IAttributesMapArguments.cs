/*
 * Action arguments that expose a getter-only map from attribute names to object values.
 */
using SellaNex.Presentation.Model.Actions;
using System.Collections.Generic;


namespace SellaNex.Presentation.Triggers.ActionArgumentsInterfaces
{
    public interface IAttributesMapArguments : IActionArguments
    {
        Dictionary<string, object> MapAttributeNamesToValues { get; }
    }
}

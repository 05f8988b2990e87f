/*
 * A dictionary from string keys to arbitrary object values, with no members of its own.
 */
using System.Collections.Generic;

namespace SellaNex.Assets.Controls
{
    public class IFWValuesPoolDefinition : Dictionary<string, object> {}
}

/*
 * Declares a lookup that returns the visual models matching a role GUID string.
 */
using System.Collections.Generic;
using SellaNex.DataModel.Attributes;

namespace SellaNex.DataModel.Interfaces
{
    public interface IIFWVisualsCollection
    {
        List<IFWVisualModel> GetVisualsByRoleGUID(string roleGUID);
    }
}

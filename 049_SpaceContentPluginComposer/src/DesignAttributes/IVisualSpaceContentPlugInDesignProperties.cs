/*
 * Declares one contract: build the popup menu entries for a given visual model.
 */
using System.Collections.Generic;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Contracts.Services;

namespace SpaceContent.Plugin.Composer.DesignAttributes
{
    public interface IVisualSpaceContentPlugInDesignProperties
    {
        List<PopUpMenuItemInfos> PreparePopupMenuForModel(VisualModel refModel);
    }
}

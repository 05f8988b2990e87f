/*
 * Blacklists the domain's Text property for the web page asset painter and leaves asset-view
 * properties unfiltered.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Common;

namespace EvsaRa.Extension.Web
{
    public class WebPagePropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
    {
        protected override List<string> GetDomainBlackListedProperties()
        {
            return new List<string> { "Text" };
        }

        protected override List<string> GetAssetViewBlackListedProperties()
        {
            // An empty list, not null, means no asset-view property is blacklisted.
            return new List<string>();
        }

    }
}

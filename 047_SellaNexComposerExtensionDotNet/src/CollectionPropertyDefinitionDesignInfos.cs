/*
 * Overrides the base collection painter properties so that each call returns a new, empty list of
 * blacklisted collection-view properties.
 */
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Composer properties declaration for CollectionPropertyDefinitionVM
    /// </summary>
    public class CollectionPropertyDefinitionDesignInfos : SellaNex.Composer.Extensibility.DefaultCollectionPropertyPainterProperties
    {
        protected override List<string> GetCollectionViewBlackListedProperties()
        {
            return new List<string>();
        }
    }
}

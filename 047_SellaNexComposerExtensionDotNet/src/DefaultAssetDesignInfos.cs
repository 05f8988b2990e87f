/*
 * Asset design infos whose constructor registers a new AssetPropertyDefinitionDesignInfos instance
 * as their property painter properties through SetDesignInfosProperties.
 */
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    [CompositeDesignInfos]
    public class DefaultAssetDesignInfos : AssetDesignInfos
    {
        public DefaultAssetDesignInfos()
        {
            SetDesignInfosProperties<IPropertyPainterProperties>(new AssetPropertyDefinitionDesignInfos());
        }
    }
}

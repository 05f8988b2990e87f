/*
 * Returns empty domain and asset-view blacklists, so no property names are excluded for this asset
 * kind. Each call builds a new list.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class AssetPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			return new List<string>();
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			return new List<string>();
		}
	}
}

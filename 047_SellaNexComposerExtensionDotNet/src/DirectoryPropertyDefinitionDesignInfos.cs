/*
 * The domain blacklist names Source and Items, and the asset-view blacklist is empty. Each call
 * returns a new list, so a caller adding to it affects nothing shared.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class DirectoryPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			//remove the source and items in property panel
			return new List<string> { "Source", "Items" };
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			return new List<string>();
		}
	}


}

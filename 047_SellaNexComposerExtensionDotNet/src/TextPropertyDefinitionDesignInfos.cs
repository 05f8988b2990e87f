/*
 * Puts only Text on the domain blacklist and leaves the asset-view blacklist empty. Both lists are
 * created new on each call.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class TextPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			return new List<string> { "Text" };
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			return new List<string>();
		}
	}
}

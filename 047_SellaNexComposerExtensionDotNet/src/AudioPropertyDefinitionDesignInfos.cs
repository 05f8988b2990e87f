/*
 * Extends the media blacklists. The domain list becomes Source plus Title. The asset-view list is
 * whatever the media base returns. The base builds a new list per call, so adding Title never
 * piles up across calls.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class AudioPropertyDefinitionDesignInfos : MediaPropertyDesignInfos
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			List<string> lstToRemove = base.GetDomainBlackListedProperties();

			lstToRemove.Add("Title");

			return lstToRemove;
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			return base.GetAssetViewBlackListedProperties();
		}
	}
}

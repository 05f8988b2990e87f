/*
 * Adds Title to the media domain blacklist, giving Source and Title. The asset-view list passes
 * through from the base. Each base call yields a new list, so Title is never added twice to one
 * list.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class DeepZoomPropertyDefinitionDesignInfos : MediaPropertyDesignInfos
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

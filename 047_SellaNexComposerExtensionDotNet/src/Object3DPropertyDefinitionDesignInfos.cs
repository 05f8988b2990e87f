/*
 * Appends Title to the media domain blacklist, giving Source and Title. The asset-view list is the
 * base one. Each base call returns a new list, so Title is added once.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class Object3DPropertyDefinitionDesignInfos : MediaPropertyDesignInfos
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

/*
 * Leaves the domain blacklist empty and puts only Text on the asset-view blacklist. A new list is
 * built on each call, so a caller adding to it changes no shared state.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class ToggleButtonTriggerPropertiesDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			return new List<string>();
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			lstToRemove.Add("Text");

			return lstToRemove;
		}
	}
}

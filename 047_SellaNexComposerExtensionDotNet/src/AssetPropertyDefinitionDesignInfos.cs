using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Hides nothing: both lists are returned empty.
	/// </summary>
	public class AssetPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			return lstToRemove;
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			return lstToRemove;
		}
	}
}

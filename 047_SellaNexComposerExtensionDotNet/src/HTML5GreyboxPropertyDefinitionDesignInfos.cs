using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Hides nothing in either list.
	/// </summary>
	public class HTML5GreyboxPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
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

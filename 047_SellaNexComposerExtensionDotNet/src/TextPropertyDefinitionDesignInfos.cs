using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Hides only the domain "Text". The asset view list stays empty.
	/// </summary>
	public class TextPropertyDefinitionDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			List<string> lstToRemove = new List<string> { "Text" };

			return lstToRemove;
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			return lstToRemove;
		}
	}
}

using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Hides only "Text" from the asset view. The domain list is empty.
	/// </summary>
	public class ButtonTriggerPropertiesDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			return lstToRemove;
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			lstToRemove.Add("Text");

			return lstToRemove;
		}
	}
}

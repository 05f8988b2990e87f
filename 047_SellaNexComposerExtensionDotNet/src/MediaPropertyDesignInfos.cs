using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Base for media assets. It hides "Source" from the domain properties, and subclasses that
	/// call base keep that entry.
	/// </summary>
	public abstract class MediaPropertyDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			//remove the source in property panel
			List<string> lstToRemove = new List<string> { "Source" };

			return lstToRemove;
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			return lstToRemove;
		}
	}
}

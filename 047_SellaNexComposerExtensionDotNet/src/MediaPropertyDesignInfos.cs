/*
 * Abstract base for media assets. The domain blacklist holds only Source and the asset-view
 * blacklist is empty. Each list is built new per call, so subclasses can safely append to it.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public abstract class MediaPropertyDesignInfos : DefaultAssetPropertyPainterProperties
	{
		protected override List<string> GetDomainBlackListedProperties()
		{
			//remove the source in property panel
			return new List<string> { "Source" };
		}

		protected override List<string> GetAssetViewBlackListedProperties()
		{
			return new List<string>();
		}
	}
}

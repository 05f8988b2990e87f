/*
 * Returns a fresh, empty container blacklist on each call, so no property is excluded for this
 * container.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class GroupLayoutContainerPropertiesDesignInfos : DefaultContainerPropertyPainterProperties
	{
		protected override List<string> GetContainerBlackListedProperties()
		{
			return new List<string>();
		}
	}
}

/*
 * Blacklists ItemStartDate, Duration and Y for this container. A new list is returned on every
 * call, so appending to it changes no later result.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class TimeLineContainerPropertiesDesignInfos : DefaultContainerPropertyPainterProperties
	{
		protected override List<string> GetContainerBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			lstToRemove.Add("ItemStartDate");
			lstToRemove.Add("Duration");
			lstToRemove.Add("Y");

			return lstToRemove;
		}
	}
}

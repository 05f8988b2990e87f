/*
 * Blacklists Width and Height for this container. The list is built afresh on every call, so
 * appending to a returned list affects no later call.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class CircularPanelContainerPropertiesDesignInfos : DefaultContainerPropertyPainterProperties
	{
		protected override List<string> GetContainerBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			lstToRemove.Add("Width");
			lstToRemove.Add("Height");

			return lstToRemove;
		}
	}
}

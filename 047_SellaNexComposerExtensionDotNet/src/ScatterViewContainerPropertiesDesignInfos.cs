/*
 * Blacklists X, Y, Orientation, Width and Height for this container. The position, orientation and
 * size fields are grouped in one list that is built afresh on each call.
 */
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
	public class ScatterViewContainerPropertiesDesignInfos : DefaultContainerPropertyPainterProperties
	{
		protected override List<string> GetContainerBlackListedProperties()
		{
			List<string> lstToRemove = new List<string>();

			lstToRemove.Add("X");
			lstToRemove.Add("Y");
			lstToRemove.Add("Orientation");

			lstToRemove.Add("Width");
			lstToRemove.Add("Height");

			return lstToRemove;
		}
	}
}

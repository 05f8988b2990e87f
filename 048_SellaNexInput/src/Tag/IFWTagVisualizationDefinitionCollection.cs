/*
 * Ordered list of visualization definitions, adding nothing to Collection.
 */
using System.Collections.ObjectModel;

namespace SellaNex.Input.Tag
{
	public class IFWTagVisualizationDefinitionCollection : Collection<IFWTagVisualizationDefinition>
	{
		public IFWTagVisualizationDefinitionCollection()
		{
		}
	}
}

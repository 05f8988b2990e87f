/*
 * Creates a fresh T section editor through its parameterless constructor each time CreateSection
 * is called.
 */
using SellaNex.Composer.Common.Interfaces.Editors;

namespace SellaNex.Composer.Common
{
	public class ContainerSectionDefinition<T> : IContainerSectionDefinition where T : IPropertiesSectionEditor, new()
	{
		public IPropertiesSectionEditor CreateSection()
		{
			return new T();
		}
	}
}

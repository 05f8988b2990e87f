/*
 * Defines something that builds a properties section editor when asked, through CreateSection.
 */
using SellaNex.Composer.Common.Interfaces.Editors ;

namespace SellaNex.Composer.Common {
	#region IContainerSectionDefinition
    public interface IContainerSectionDefinition {
		IPropertiesSectionEditor CreateSection();
	}
	#endregion
}

/*
 * Receives a local composite and a properties view through Initialize, and exposes Clear.
 */
namespace SellaNex.Composer.Common.Interfaces {
	public interface IPropertiesViewImpactor {
		void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView);
		void Clear();
	}
}

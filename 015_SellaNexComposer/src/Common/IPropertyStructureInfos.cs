/*
 * Returns a raw property name, inline category and subcategory through out parameters.
 */
namespace SellaNex.Composer.Common {
    public interface IPropertyStructureInfos {
		void GetRawPropertyName(out string strRawPropertyName);
		void GetInlineCategory(out string strInlineCategory);
		void GetInlineSubCategory(out string strInlineSubCategory);
	}
}

/*
 * Pairs a category name with an icon key; both are set in the constructor and only subclasses can
 * change them afterwards.
 */
namespace SellaNex.Composer.Extensibility.PlugIns
{
	public class CategoryIconDefinition
	{
		public string Category { get; protected set; }
		public string IconKey { get; protected set; }

		public CategoryIconDefinition(string strCategory, string strIconKey)
		{
			Category = strCategory;
			IconKey = strIconKey;
		}
	}
}

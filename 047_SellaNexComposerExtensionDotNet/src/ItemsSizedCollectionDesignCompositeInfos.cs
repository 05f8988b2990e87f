using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;


namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Defines the infos about IFWCollection visuals.
    /// </summary>
    public class ItemsSizedCollectionDesignCompositeInfos<T, U, V> : DefaultDesignCollectionVisualsInfos<T, U>
        where T : Composer.Common.Interfaces.Editors.IPropertiesSectionEditor, new()
        where U : IconsSetDefinition, new()
        where V : Composer.Common.Interfaces.Editors.IPropertiesSectionEditor, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemsSizedCollectionDesignCompositeInfos{T, U, V}" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        /// <param name="bAreSizePropertiesBrowsable"></param>
        public ItemsSizedCollectionDesignCompositeInfos(IIFWServicesLocator refServicesLocator, bool bAreSizePropertiesBrowsable = true)
            : base(refServicesLocator, false)
        {

        }

        /// <summary>
        /// Gets the black listed properties.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns>List&lt;BlacklistedItemDefinition&gt;.</returns>
        public override List<BlacklistedItemDefinition> GetBlackListedProperties(Composer.Common.DesignCompositeDefinitionVM refComposite)
        {
            // The base may return null; a new list is made so the two entries below are always
            // added.
            List<BlacklistedItemDefinition> result = base.GetBlackListedProperties(refComposite);
            if (result == null)
            {
                result = new List<BlacklistedItemDefinition>();
            }
            // Hides the item size properties of the asset, so the collection's fixed item sizes
            // are not edited in the designer.
            result.Add(new BlacklistedItemDefinition() { Part = PartEnumType.Asset, Name = "ItemWidth" });
            result.Add(new BlacklistedItemDefinition() { Part = PartEnumType.Asset, Name = "ItemHeight" });
            return result;
        }

    }
}

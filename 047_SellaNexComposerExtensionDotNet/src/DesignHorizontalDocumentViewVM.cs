/*
 * Describes the Horizontal Document view on top of DesignAbstractDocumentViewVM. It replaces only
 * the panel layout, using a single Appearance category that holds the border and curtain-shadow
 * toggles.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "Horizontal Document")]
    public class DesignHorizontalDocumentViewVM : DesignAbstractDocumentViewVM
    {
        #region PROPERTIES DEFINITION

        /// <summary>
        /// Built once and shared by all instances. The category icon and the subcategory position
        /// are passed as null, while the other views in this document pass an icon constant and a
        /// number.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
                new CategoryStructureDefinition(
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    null,
                    new SubCategoryStructureDefinition(
                    null,
                    PropertyPanelRational.TITLE_DOCUMENT,
                        new PropertyStructureDefinition(0, "ShowBorder"),
                        new PropertyStructureDefinition(1, "ShowCurtainShadows")))
            );
        public DesignHorizontalDocumentViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Returns the shared static instance declared above.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion
    }
}

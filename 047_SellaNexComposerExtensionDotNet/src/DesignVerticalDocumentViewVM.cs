/*
 * Gives the "Vertical Document" asset view its property-panel layout: an Appearance category with
 * no icon, containing a Document subcategory with no id that holds the ShowBorder and
 * ShowCurtainShadows properties. All other behaviour comes from DesignAbstractDocumentViewVM, and
 * GetStructureDefinition returns the single static layout shared by every instance.
 */
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "Vertical Document")]
    public class DesignVerticalDocumentViewVM : DesignAbstractDocumentViewVM
    {
        #region attributes

        #region static

        #region static attributes

        /// <summary>
        /// The null arguments are a missing category icon and a missing subcategory id. The
        /// property ids come from AbstractDocumentGeneratedProperty.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(new[] {
            new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE, null, new []{
                new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_DOCUMENT, new []{
                    new PropertyStructureDefinition((int)AbstractDocumentGeneratedProperty.Document.ShowBorder, "ShowBorder"),
                    new PropertyStructureDefinition((int)AbstractDocumentGeneratedProperty.Document.ShowCurtainShadows, "ShowCurtainShadows"),
                    }),
                }),
        });

        #endregion
        #endregion
        #endregion

        #region constructors

        public DesignVerticalDocumentViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region methods

        #region overridden methods

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion
        #endregion
    }
}

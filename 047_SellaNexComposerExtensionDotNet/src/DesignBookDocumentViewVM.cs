/*
 * Describes the book document view. Its properties-panel layout is built once and shared by every
 * instance, and a document-specific edition impactor replaces the inherited one. Triggers and
 * extra properties come from DesignAbstractDocumentViewVM.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The View string ties this definition to the "Book Document" asset view.
    /// </summary>
    [DesignPartAssetViewDefinitionAttribute(View = "Book Document")]
    public class DesignBookDocumentViewVM : DesignAbstractDocumentViewVM
    {
        #region Methods

        public DesignBookDocumentViewVM(IIFWServicesLocator refServicesLocator)
           : base(refServicesLocator)
        { }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Replaces the abstract document view's TitleAndToolsAndControlsPropertiesViewImpactor
        /// with a new DefaultDocumentViewEditionImpactor on each call.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new DefaultDocumentViewEditionImpactor();
        }

        /// <summary>
        /// Built once by the static constructor. Every instance and every GetStructureDefinition
        /// call share this same object, so a change made through it is seen by all book views.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        /// <summary>
        /// Runs once before the type is first used, so the layout already exists when any instance
        /// returns it.
        /// </summary>
        static DesignBookDocumentViewVM()
        {
            // There is one category under TITLE_APPEARANCE, with null passed for its first and
            // third arguments. It holds three subcategories numbered 1 to 3: document options,
            // cover style and controls, with four, four and one property names. Each property
            // keeps the number written beside it.
            CategoryStructureDefinition[] arrBehaviorCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE, null,
                   new SubCategoryStructureDefinition[]
                   {
                       new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_DOCUMENT,
                       new PropertyStructureDefinition[] 
                       {
                           new PropertyStructureDefinition(0, "ShowBorder"),
                           new PropertyStructureDefinition(1, "ShowBookCover"),
                           new PropertyStructureDefinition(2, "ShowPageNumbers"),
                           new PropertyStructureDefinition(3, "ReadingDirection"),
                       }),

                       new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_APPEARANCE_COVER_STYLE,
                       new PropertyStructureDefinition[] 
                       {
                           new PropertyStructureDefinition(10, "BookCoverFillColor"),
                           new PropertyStructureDefinition(11, "BookCoverOutlineColor"),
                           new PropertyStructureDefinition(12, "BookCoverRadius"),
                           new PropertyStructureDefinition(13, "BookCoverFlat"),
                       }),

                       new SubCategoryStructureDefinition(3, PropertyPanelRational.TITLE_CONTROLS,
                       new PropertyStructureDefinition[] 
                       {
                           new PropertyStructureDefinition(0, "ShowScrollIndicator")
                       }),
                   }
                )
            };

            // Wraps the finished category array in the structure that GetStructureDefinition
            // returns.
            s_refStructure = new PropertiesStructureDefinition(arrBehaviorCategory);
        }

        #endregion Methods
    }
}

/*
 * Configures PDF document parts for the designer. It sets a one-category layout showing DPIToUse,
 * a source property that defaults to a bundled sample PDF, a DPI property tied to a dedicated
 * editor, and a change-content action set up for IFWPdfDocumentDCVM. Source and DPIToUse are added
 * to the base list of ignored generated properties and ChangeContent to the base list of ignored
 * actions. These match the names of the definitions built by hand here.
 */
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Assets.Medias.DomainComponents;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "PDF Document")]
	public class DesignPdfDocumentDCVM : DesignPartDomainDefinitionVM
	{
        #region Properties
        /// <summary>
        /// Static layout shared by every instance, with the single property DPIToUse in the
        /// Appearance category.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                category: "Appearance",
                lstSubCategories: new SubCategoryStructureDefinition(null, "",
                                  new PropertyStructureDefinition(6, "DPIToUse"))
                )
            );
        #endregion

        #region Constructors
        /// <summary>
        /// The empty static constructor ties the run of the s_refStructure initializer to the first
        /// use of this type.
        /// </summary>
        static DesignPdfDocumentDCVM()
        {
        }

		public DesignPdfDocumentDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
		{
		}
		#endregion


		#region Methods
		/// <summary>
		/// Builds two definitions on each call. The source definition wraps the part's Source
		/// property, with DefaultAssets/DefaultDoc.pdf as its default relative path, the label
		/// Document and the flag true. The model definition wraps DPIToUse and sets
		/// ExplicitEditorType to DPIPropertyEditor.
		/// </summary>
		public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
		{
			return new List<DesignPropertyDefinitionVM>
			{
                new DesignSourcePropertyDefinitionVM(ServicesLocator,
                                                              Part,
                                                              refCompositeDefinition.GetWrapperPropertyInfos(Part, "Source"),
                                                              new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultDoc.pdf" },
                                                              "Document",
                                                              true),

			     new DesignModelPropertyDefinitionVM(ServicesLocator, 
													 Part,
													 refCompositeDefinition.GetWrapperPropertyInfos(Part, "DPIToUse"))
										            {
												        ExplicitEditorType = typeof(DPIPropertyEditor)
                                                    }
	        };
		}
	    
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns one action made by ConfigureForType for IFWPdfDocumentDCVM, labelled
            // Document, whose description warns that it works only for PDF content.
            return new List<DesignActionDefinitionVM>
            {
                DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator,
                                                                           typeof(IFWPdfDocumentDCVM),
                                                                           "Document",
                                                                           "Replace current content with new content located at a specified URI. \n" +
                                                                           "WARNING : this action only works if the content is a PDF file.",
                                                                           "Document",
                                                                           "Content",
                                                                           null)
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the base entries and appends the two names that DeclareCustomProperties wraps.
            var ignored = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            ignored.Add("Source");
            ignored.Add("DPIToUse");
            return ignored;
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // ChangeContent is appended to the base list, next to the action declared in
            // DeclareCustomAction.
            var ignored = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            ignored.Add("ChangeContent");
            return ignored;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static layout instance.
            return s_refStructure;
        }
        #endregion
	}
}

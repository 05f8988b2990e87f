/*
 * Extends the base designer setup for scratch-card parts with an image source property and a
 * ratio-reached event trigger. The custom property list starts from the base list and appends
 * Source. The ignore list is a new list holding only Source, so base ignore entries are not
 * carried over.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "DefaultScratchCard")]
    public class DesignScratchCardDCVM : DesignPartDomainDefinitionVM
    {
        #region Constructors

        public DesignScratchCardDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the base definitions and appends to the same list.
            var list = base.DeclareCustomProperties(refCompositeDefinition);

            // Defaults to DefaultAssets/DefaultImage.png, labelled Image with the flag false, as
            // in the vectorial image class; the PDF and video classes pass true.
            list.Add(new DesignSourcePropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "Source"),
                                                          new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultImage.png" },
                                                          "Image",
                                                          false));

            return list;
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns a single trigger, made anew on each call, and does not merge in any base
            // triggers.
            return new List<DesignTriggerDefinitionVM>
            {
                new RatioReachedTriggerDefinitionVM(ServicesLocator),
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A new list, so only Source is ignored here, whatever the base method would list.
            return new List<string> { "Source" };
        }
        #endregion
    }
}

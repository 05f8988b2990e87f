/*
 * Builds the page-navigation triggers, hides the matching generated trigger, adds experience-style
 * properties and picks the properties-panel impactor for document part views. Derived document
 * views, such as the book view, supply their own layout on top of this.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    public abstract class DesignAbstractDocumentViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors

        public DesignAbstractDocumentViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Both triggers are built from the same "PageChanged" wrapper event infos of Part, so
        /// page-changed and page-reached conditions are both driven by that one event.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignTriggerDefinitionVM>()
            {
                new PageChangedTriggerDefinitionVM(ServicesLocator, refCompositeDefinition.GetWrapperEventInfos(Part, "PageChanged")),
                new PageReachedTriggerDefinitionVM(ServicesLocator, refCompositeDefinition.GetWrapperEventInfos(Part, "PageChanged"))
            };
        }

        /// <summary>
        /// The base list is extended rather than replaced. "PageChanged" is added because the two
        /// custom triggers above already wrap that event.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            var labels = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            labels.Add("PageChanged");

            return labels;
        }

        /// <summary>
        /// Starts from the base properties and appends two experience-style flags, one for
        /// StylablePropertyType.Control and one for StylablePropertyType.TITLE.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            var properties = base.DeclareCustomProperties(refComposite);

            properties.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.Control));
            properties.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.TITLE));
            return properties;
        }

        /// <summary>
        /// Returns a new impactor on each call. Derived views may override this, as the book view
        /// does.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new TitleAndToolsAndControlsPropertiesViewImpactor();
        }

        #endregion Methods
    }
}

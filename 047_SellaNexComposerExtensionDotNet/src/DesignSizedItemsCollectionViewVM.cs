/*
 * Base for collection views whose items have a size. It supplies the sized-items instance manager,
 * and it appends an experience-style property to whatever properties its own base declares.
 * Derived views such as the Asset Flow view inherit both.
 */
using System.Collections.Generic;
using SellaNex.Assets.Common;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    public abstract class DesignSizedItemsCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        protected bool m_bIgnoreItemsSizeChanges;

        public override string Name { get { return "Default"; } }

        public override string Description { get { return ""; } }

        public DesignSizedItemsCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        protected override IDesignPartCollectionViewInstanceManager CreateDefinitionInstanceManager()
        {
            return new DesignPartSizedItemsCollectionViewInstanceManager();
        }
        
        /// <summary>
        /// Calls the base first and appends to the list it returns, so the style property follows
        /// the base entries. StylablePropertyType.Custom is passed together with the composite's
        /// own services locator.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(
                                                DesignCompositeDefinitionVM refComposite)
        {
            List<DesignPropertyDefinitionVM> l_lstResult =
                                                base.DeclareCustomProperties(refComposite);

            l_lstResult.Add(
                new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator,
                                                                 StylablePropertyType.Custom));

            return l_lstResult;
        }
    }
}

/*
 * Defines the lower-bound counterpart of a bounded numeric pair: it stores the name of the partner
 * upper-bound property and produces a DesignMinBoundPropertyVM for a local composite.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extension.DotNet
{
    public class DesignMinBoundPropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        /// <summary>
        /// Name of the upper-bound partner property, set once at construction; only derived classes
        /// can change it.
        /// </summary>
        public string MaxBoundPropertyName
        {
            get;
            protected set;
        }


        public DesignMinBoundPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType,
            IFWPropertyInfo refPropertyInfos,string strMaxBoundPropertyName)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            MaxBoundPropertyName = strMaxBoundPropertyName;
        }

        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // Same precondition as the max-bound definition: both the provider and its Definition
            // must be the local composite types.
            var refComposite = refProvider as DesignLocalCompositeVM;
            return new DesignMinBoundPropertyVM(refComposite.ServicesLocator, (refComposite.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM,
                (refComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }
    }
}

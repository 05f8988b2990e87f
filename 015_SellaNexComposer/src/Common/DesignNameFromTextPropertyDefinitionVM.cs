/*
 * Describes a model property that carries a default name, uses it in its description, and builds a
 * DesignNameFromTextPropertyVM.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignNameFromTextPropertyDefinitionVM : DesignModelPropertyDefinitionVM
    {
        public string DefaultName { get; protected set; }

        public DesignNameFromTextPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, Presentation.Model.Common.PartEnumType ePartType, IFWPropertyInfo refPropertyInfos, string strDefaultName)
            : base(refServicesLocator, ePartType, refPropertyInfos)
        {
            // Example: a default name of "Label" yields the description "Text in a Label".
            Description = "Text in a " + strDefaultName;
            DefaultName = strDefaultName;
        }

        /// <summary>
        /// The provider must be a DesignLocalCompositeVM whose Definition is a
        /// DesignLocalCompositeDefinitionVM; otherwise a cast yields null and dereferencing it
        /// throws NullReferenceException.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(Interfaces.Providers.IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refLocalComposite = refProvider as DesignLocalCompositeVM;

            return new DesignNameFromTextPropertyVM(refLocalComposite.ServicesLocator, (refLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }
    }
}

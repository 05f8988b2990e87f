/*
 * Defines a non-bindable boolean property that resets all asset properties, and builds a
 * DesignResetSpacePropertyVM for it.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignResetSpacePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get
            {
                return false;
            }
        }
        public DesignResetSpacePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Reset all asset properties";
            Description = "Reset all asset properties";
            ValueType = new DesignExplicitTypeVM(typeof(bool));
        }

        /// <summary>
        /// Takes the model from refLocalComposite.Model directly rather than from its definition; a
        /// provider that is not a DesignLocalCompositeVM makes the cast yield null and the call
        /// throw.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refLocalComposite = refProvider as DesignLocalCompositeVM;

            return new DesignResetSpacePropertyVM(refLocalComposite.ServicesLocator, refLocalComposite.Model, this);
        }

        /// <summary>
        /// Only delegates to the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

    }
}

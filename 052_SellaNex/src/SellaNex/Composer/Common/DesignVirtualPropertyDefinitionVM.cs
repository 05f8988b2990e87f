/*
 * Declares a property from just a name and a value type that is never shown in the property
 * browser. Its design property is a DesignVirtualPropertyTextVM built from this definition and the
 * local composite provider.
 */
using System;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignVirtualPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBrowsable
        {
            get { return false;}
        }

        public DesignVirtualPropertyDefinitionVM(IIFWServicesLocator refIIFWServicesLocator, string name, Type type)
            : base(refIIFWServicesLocator)
        {
            Name = name;
            ValueType = new DesignExplicitTypeVM(type);
        }

        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider is expected to be a DesignLocalCompositeVM; any other provider is
            // passed on as null.
            DesignLocalCompositeVM refVM = refProvider as DesignLocalCompositeVM;
            return new DesignVirtualPropertyTextVM(this, refVM);
        }
    }
}

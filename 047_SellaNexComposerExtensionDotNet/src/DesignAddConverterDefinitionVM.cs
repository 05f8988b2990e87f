/*
 * Registers a design-time converter definition for a native method named "Add". It passes the
 * services locator, name and method info straight to its base and only sets a logic icon. Both
 * overrides forward their arguments unchanged, so browsability and input-name formatting behave
 * exactly as in DesignNativeConverterDefinitionVM.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignNativeConverterDefinitionAttribute(MethodName = "Add")]
    public class DesignAddConverterDefinitionVM : DesignNativeConverterDefinitionVM
    {
        public DesignAddConverterDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, IFWMethodInfo refMethodInfos)
            :base(refServicesLocator, strName, refMethodInfos)
        {
            // The icon is a WPF pack URI resolved against this assembly's component resources, so
            // the path must match where the image is built into the assembly.
            Icon = "pack://application:,,,/SellaNex.Composer.Extension.DotNet;Component/Resources/Images/Converters/ico_converter_logic.png";
        }

        public override bool GetIsBrowsable(DesignNamedValueDefinitionVM refInputProperty, DesignNamedValueDefinitionVM refOutputProperty)
        {
            // Returns the base answer unchanged for every input/output pair.
            return base.GetIsBrowsable(refInputProperty, refOutputProperty);
        }

        public override string GetFormatedInputPropertyName(DesignConverterBindingValueVM refConverter, 
            DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
           return base.GetFormatedInputPropertyName(refConverter, refInputValue, refOutputValue);
        }
    }
}

/*
 * Base for design-time type view models: subclasses supply SystemType, and ConvertValue coerces
 * incoming values to it. Pass-through cases are tried first, then XML deserialization for
 * IIFWXmlSerializable types, then a TypeDescriptor converter. ConvertType is the factory that maps
 * a type descriptor to a concrete subclass and throws for any other descriptor.
 * ConvertValueToString delegates to PresentationModelHelper.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Composer.Extensibility.Helpers;

using System;
using System.ComponentModel;
using System.Xml.Linq;
using System.Reflection;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;


#endregion

using TypHelper = System.IFWTypeHelper;
using SellaNex.Common;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.Common
{
    public abstract class DesignTypeVM : IFWViewModel
    {
        #region Properties

        public abstract Type SystemType { get; protected set; }

        #endregion

        #region Constructors

        protected DesignTypeVM()
        {
        }

        #endregion

        #region Methods

        public virtual object ConvertValue(object refValue)
        {
            // Values are returned unchanged when SystemType is object, when null targets a class
            // type, or when the value is already assignable. For example, SystemType string with
            // "abc" returns "abc". Null aimed at a value type such as int falls through.
            if (SystemType == typeof(object) || ((refValue == null && SystemType.IsClass) || (refValue != null && SystemType.IsAssignableFrom(refValue.GetType()))))
            {
                return refValue;
            }
              
            if (TypHelper.IsInheritingType(SystemType, typeof(IIFWXmlSerializable)))
            {
                // Needs a public parameterless constructor. The value's text is parsed as XML into
                // the new instance; any failure is logged and leaves bIsValid false.
                object refObject = Activator.CreateInstance(SystemType);
                bool bIsValid = false;
                try
                {
                    XElement refExportedInfo = XElement.Parse(refValue.ToString());
                    (refObject as IIFWXmlSerializable).Deserialize(refExportedInfo);
                    bIsValid = true;
                }
                catch (Exception) { Logger.Error("Error deserializing IIFWXmlSerializable"); }

                // A failed parse still returns the default-constructed instance if no converter is
                // found; otherwise conversion continues below.
                if (bIsValid || TypeDescriptor.GetConverter(SystemType) == null)
                {
                    return refObject;
                }
            }

            var customTypeConverter = TypeDescriptor.GetConverter(SystemType);
            if (customTypeConverter != null)
            {
                try
                {
                    // The invariant culture keeps parsing independent of the machine's settings;
                    // for a double, "1.5" means one and a half everywhere.
                    return customTypeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, refValue);
                }
                catch(Exception refException)
                {
                    Logger.Error(refException.StackTrace);

                    // On failure, class and interface types yield null and value types yield their
                    // default instance, such as 0 for int.
                    return (SystemType.IsClass || SystemType.IsInterface) ? null : Activator.CreateInstance(SystemType);
                }
                
            }
            
            // Reached only when no converter was found; the original value is returned
            // unconverted.
            return refValue;
        }

        public virtual string ConvertValueToString(object refValue, out ValuePropertyValueFormats refFormats)
        {
            #region Code
            
            return PresentationModelHelper.ConvertValueToString(refValue, out refFormats);
           
            #endregion
        }

        public static DesignTypeVM ConvertType(IIFWServicesLocator refServicesLocator, IFWTypeDescriptor refType)
        {
            // The checks run in order and the first matching descriptor kind wins, so the order
            // matters for a descriptor that implements several of these kinds.
            if (refType is IFWExplicitTypeDescriptor)
            {
                 return new DesignExplicitTypeVM((refType as IFWExplicitTypeDescriptor).Type);
            }
            else if (refType is IFWDynamicObjectTypeDescriptor)
            {
                return new DesignComplexTypeVM(refServicesLocator, refType as IFWDynamicObjectTypeDescriptor);
            }
            else if (refType is IFWDynamicCollectionTypeDescriptor)
            {
                return new DesignCollectionTypeVM(refServicesLocator, refType as IFWDynamicCollectionTypeDescriptor);
            }
            else if (refType is IIFWExternalPropertiesProvider)
            {
                return new DesignComplexTypeVM(refServicesLocator, refType as IIFWExternalPropertiesProvider);
            }
            else
            {
                // The message embeds the descriptor's text; a null descriptor also ends here.
                throw new Exception("Unhandled complex type " + refType);
            }
        }

        #endregion
    }
}

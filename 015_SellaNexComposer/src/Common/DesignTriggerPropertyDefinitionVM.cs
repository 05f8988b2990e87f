/*
 * Wraps one event argument's property info as a bindable property definition for a trigger. Name
 * and description come from the "Composer" metadata when present; otherwise the raw property name
 * and an empty description are used. The value type is converted from the property's type
 * descriptor in both cases. BindingName reads the raw property name, and CreateDesignProperty
 * throws instead of building a property.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignTriggerPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties

        public IFWPropertyInfo PropertyInfos { get; protected set; }

        /// <summary>
        /// Binding uses the raw property name even when the displayed Name comes from metadata and
        /// differs.
        /// </summary>
        public override string BindingName { get { return PropertyInfos.Name; } }

        public override bool IsBindable
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        public DesignTriggerPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, IFWPropertyInfo refPropertyInfo)
            : base(refServicesLocator)
        {
            #region Code
            
            PropertyInfos = refPropertyInfo;
            IFWComposerInfo composerInfo = refPropertyInfo.GetMetadata("Composer") as IFWComposerInfo;
            if (composerInfo != null)
            {
                Name = composerInfo.DisplayedName;
                Description = composerInfo.Description;
                // Both branches convert the same type descriptor; ConvertType throws for
                // descriptor kinds it does not handle.
                ValueType = DesignTypeVM.ConvertType(ServicesLocator, refPropertyInfo.Type);
            }
            else
            {
                Name = refPropertyInfo.Name;
                Description = "";
                ValueType = DesignTypeVM.ConvertType(ServicesLocator, refPropertyInfo.Type);
            }
            #endregion
        }

        #endregion

        #region Methods

        public override DesignPropertyVM CreateDesignProperty(Composer.Common.Interfaces.Providers.IPropertiesProvider refProvider)
        {
            #region Code

            throw new System.Exception("Cannot create a design property for this definition !");

            #endregion
        }
        #endregion
    }
}

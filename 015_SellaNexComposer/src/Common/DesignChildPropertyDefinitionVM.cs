/*
 * Describes a bindable child property whose name, binding name, description and value type all
 * come from the constructor; it only carries metadata and refuses to build a design property.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.SystemCore.Reflection;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignChildPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Fields
        /// <summary>
        /// Stays empty until the constructor stores the caller's binding name, which BindingName
        /// returns and which may differ from Name.
        /// </summary>
        protected string m_strBindingName = "";
        #endregion

        #region Properties
        public override bool IsBindable
        {
            get { return true; }
        }

        public override string BindingName
        {
            get
            {
                return m_strBindingName;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of DesignChildPropertyDefinitionVM.
        /// </summary>
        public DesignChildPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, DesignTypeVM refType, String strName, String strBindingName, String strDescription = "")
            : base(refServicesLocator)
        {
            this.Name = strName;
            m_strBindingName = strBindingName;
            this.Description = strDescription;
            this.ValueType = refType;
        }
        #endregion

        #region Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // Every call throws, so callers must never ask this definition for a design property.
            throw new Exception("Cannot create a design property for this definition !");
        }
        #endregion //Methods
    }
}

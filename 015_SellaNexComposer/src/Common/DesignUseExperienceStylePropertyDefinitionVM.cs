/*
 * Defines the boolean flag that says whether a stylable property follows the experience style.
 * Each definition carries one StylablePropertyType value, which is folded into the binding name,
 * so flags for different property types stay distinct. It is neither bindable nor a binding
 * target, yet the base binding-path lookup still accepts a single segment equal to its binding
 * name. Its IPropertyStructureInfos members report that binding name as the raw property name,
 * with empty inline categories.
 */
using SellaNex.Common;
using SellaNex.SystemCore.Reflection;
using System;
using SellaNex.Presentation.Model.Style;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common
{
    public class DesignUseExperienceStylePropertyDefinitionVM : DesignPropertyDefinitionVM, IPropertyStructureInfos
    {
        #region BindingName 
        private const string BindingNamePrefix = "UseExperienceStyle";

        /// <summary>
        /// Appends the enum's ToString to the prefix: a member named X gives "UseExperienceStyleX",
        /// and an undefined numeric value gives its digits instead.
        /// </summary>
        public string GetBindingNameForType(StylablePropertyType type)
        {
            return BindingNamePrefix + type.ToString();
        }

        public override bool IsBindable
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeBindingTarget
        {
            get
            {
                return false;
            }
        }

        public override bool IsBrowsable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Computed from StyleType on every read, so it reflects the type set in the constructor.
        /// </summary>
        public override string BindingName
        {
            get
            {
                return GetBindingNameForType(this.StyleType);
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Set only in the constructor here, and decides BindingName.
        /// </summary>
        public StylablePropertyType StyleType
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor

        public DesignUseExperienceStylePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, StylablePropertyType styleType)
            : base(refServicesLocator)
        {
            Name = "Use experience style";
            Description = "Use experience style";
            StyleType = styleType;
            ValueType = new DesignExplicitTypeVM(typeof(bool));  // UseExperienceStyle is a flag and must be a bool
        }
        #endregion

        #region Methods

        /// <summary>
        /// The provider must be a DesignLocalCompositeVM whose Definition is a
        /// DesignLocalCompositeDefinitionVM, or an as-cast yields null and the access throws.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM objLocalComposite = refProvider as DesignLocalCompositeVM;
            return new DesignUseExperienceStylePropertyVM(objLocalComposite.ServicesLocator, (objLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion


        #region IPropertyStructureInfos
        /// <summary>
        /// Reports the type-specific binding name, e.g. "UseExperienceStyleX", rather than the
        /// shared display Name.
        /// </summary>
        public void GetRawPropertyName(out string strRawPropertyName)
        {
            strRawPropertyName = this.BindingName;
        }

        /// <summary>
        /// No inline category or subcategory: both are reported as empty strings, not null.
        /// </summary>
        public void GetInlineCategory(out string strInlineCategory)
        {
            strInlineCategory = "";
        }

        public void GetInlineSubCategory(out string strInlineSubCategory)
        {
            strInlineSubCategory = "";
        }

        #endregion
    }
}

/*
 * Wraps an IFWPropertyInfo as a property library entry and derives the entry's display state from
 * it. Assigning PropertyInfos, in the constructor or with null in Dispose, runs
 * HandlePropertyInfosChanged. That handler clears Name, Description and ValueType for the old
 * value, then refills them from the new value's "Composer" metadata, or from its raw name when
 * that metadata is absent. IsBindable and BindingName read PropertyInfos on every call, and
 * IsReadOnly does too unless the override flag is set, so they expect it to be non-null. The three
 * Get... methods instead return empty strings when it is null.
 */
using System;
using System.ComponentModel.Composition;

using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Events;
using System.ComponentModel;
using SellaNex.Common;
using System.Windows;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A custom <see cref="SellaNex.MVVM.ViewModel.IIFWViewModel"/> that represents a core property library entry. 
    /// </summary>
    public abstract class DesignCorePropertyDefinitionVM : DesignPropertyDefinitionVM, IPropertyStructureInfos
    {
        #region Fields

        /// <summary>
        /// Backing field for PropertyInfos; assign through the property so that Name, Description
        /// and ValueType are kept in step with it.
        /// </summary>
        protected IFWPropertyInfo m_refPropertyInfos;

        #endregion // Fields

        #region Properties

        #region PropertyInfos

        /// <summary>
        /// Get or set the <see cref="IFWPropertyInfo"/> associated to this <see cref="DesignCorePropertyDefinitionVM"/>.
        /// </summary>
        public IFWPropertyInfo PropertyInfos
        {
            get { return m_refPropertyInfos; }
            set
            {
                // The old value is captured before the assignment so that
                // HandlePropertyInfosChanged can clear the state derived from it.
                IFWPropertyInfo refOldVersionValue = m_refPropertyInfos;

                if (m_refPropertyInfos != value)
                {
                    m_refPropertyInfos = value;
                    // The handler runs before the notification, so listeners of "PropertyInfos"
                    // already see the updated Name, Description and ValueType.
                    HandlePropertyInfosChanged(refOldVersionValue, m_refPropertyInfos);
                    NotifyPropertyChanged("PropertyInfos");
                }
            }
        }

        #endregion // PropertyInfos

        #region IsReadOnly

        /// <summary>
        /// Written only when a new property info carries Composer metadata, taking that metadata's
        /// IsReadOnly; it makes IsReadOnly true even when the property has a setter.
        /// </summary>
        protected bool m_bIsReadOnlyComposerInfosOverride = false;

        /// <see cref="IFWPropertyDefinition.IsReadOnly"/>.
        public override bool IsReadOnly { get { return m_bIsReadOnlyComposerInfosOverride || !PropertyInfos.HasSetMethod; } }

        #endregion // IsReadOnly

        #region IsBindable

        /// <see cref="IFWPropertyDefinition.IsBindable"/>.
        public override bool IsBindable { get { return PropertyInfos.HasGetMethod; } }

        #endregion // IsBindable
        
        #region BindingName

        /// <see cref="DesignPropertyDefinitionVM.BindingName"/>.
        public override string BindingName { get { return PropertyInfos.Name; } }

        #endregion // BindingName
        
        #endregion // Properties

        #region Constructors
        
        /// <summary>
        /// Initialize a new instance of <see cref="DesignCorePropertyDefinitionVM"/>.
        /// </summary>
        /// <param name="refServicesLocator">The service locator.</param>
        /// <param name="refPropertyInfos">The <see cref="IFWPropertyInfo"/>.</param>
        public DesignCorePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, IFWPropertyInfo refPropertyInfos) : base (refServicesLocator)
        {
            // Goes through the setter with a null old value, so only the fill branch runs; a
            // property named "Width" with no Composer metadata gets Name "Width" and an empty
            // Description.
            PropertyInfos = refPropertyInfos;
        }
        
        #endregion // Constructors

        #region Virtual methods

        /// <summary>
        /// Called when <see cref="PropertyInfos"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="PropertyInfos"/> old value.</param>
        /// <param name="refNewValue"><see cref="PropertyInfos"/> new value.</param>
        protected virtual void HandlePropertyInfosChanged(IFWPropertyInfo refOldValue, IFWPropertyInfo refNewValue)
        {
            // Clears the values taken from the old property info; when the new value is null, as
            // in Dispose, the entry stays blank.
            if (refOldValue != null)
            {
                Name = ""; 
                Description = "";
                ValueType = null;
            }

            if (refNewValue != null)
            {
                // The metadata is cast with as, so metadata stored under "Composer" that is not an
                // IFWComposerInfo is handled as if absent.
                IFWComposerInfo refComposerInfos = refNewValue.GetMetadata("Composer") as IFWComposerInfo;

                if (refComposerInfos != null)
                {
                    Name = refComposerInfos.DisplayedName;
                    Description = refComposerInfos.Description;
                    // Both branches convert the reflected type with DesignTypeVM.ConvertType and
                    // the services locator, so ValueType does not depend on the metadata.
                    ValueType = DesignTypeVM.ConvertType(ServicesLocator, refNewValue.Type);
                    m_bIsReadOnlyComposerInfosOverride = refComposerInfos.IsReadOnly;
                }
                else
                {
                    // Without metadata, the raw property name doubles as the displayed name.
                    Name = refNewValue.Name;
                    Description = "";
                    ValueType = DesignTypeVM.ConvertType(ServicesLocator, refNewValue.Type);
                }
            }
        }

        #endregion // Virtual methods
        
        #region Overriden members

        /// <see cref="SellaNex.Composer.Common.IPropertyStructureInfos.GetRawPropertyName"/>.
        public void GetRawPropertyName(out string strRawPropertyName)
        {
            // The out parameter is assigned first, so callers get an empty string when no property
            // info is set.
            strRawPropertyName = "";

            if (PropertyInfos == null) return;

            strRawPropertyName = PropertyInfos.Name;
        }

        public void GetInlineCategory(out string strInlineCategory)
        {
            strInlineCategory = "";

            if (PropertyInfos == null) return;

            IFWComposerInfo refComposerInfos = PropertyInfos.GetMetadata("Composer") as IFWComposerInfo;

            // Whitespace-only categories collapse to an empty string; for example, a Category of "
            // " yields "".
            if (refComposerInfos != null) strInlineCategory = !string.IsNullOrWhiteSpace(refComposerInfos.Category) ? refComposerInfos.Category : "";
        }

        public void GetInlineSubCategory(out string strInlineSubCategory)
        {
            strInlineSubCategory = "";

            if (PropertyInfos == null) return;

            IFWComposerInfo refComposerInfos = PropertyInfos.GetMetadata("Composer") as IFWComposerInfo;

            // Follows the same rule as the category: a missing or whitespace-only sub-category
            // yields an empty string.
            if (refComposerInfos != null) strInlineSubCategory = !string.IsNullOrWhiteSpace(refComposerInfos.SubCategory) ? refComposerInfos.SubCategory : "";
        }

        /// <see cref="DisposableObject.Dispose"/>.
        public override void Dispose()
        {
            // Setting null runs HandlePropertyInfosChanged, which clears Name, Description and
            // ValueType before the base disposal.
            PropertyInfos = null;

            base.Dispose();
        }

        #endregion // Overriden members
    }
}

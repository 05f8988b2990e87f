/*
 * Represents a property of a model part (domain, view or presenter) as a property library entry,
 * built on DesignCorePropertyDefinitionVM. The constructor records the part type, uses its name as
 * Family, and prefixes the property name with a part-specific path to form BindingName.
 * CreateDesignProperty and CreatePropertyEditor build the design property and its editor. They use
 * ExplicitDesignPropertyType and ExplicitEditorType through Activator when these are set, and
 * built-in types otherwise. ExplicitIsBrowsable likewise overrides the inherited IsBrowsable
 * whenever it is non-null.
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
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using System.Windows;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A custom <see cref="SellaNex.MVVM.ViewModel.IIFWViewModel"/> that represents a model property library entry. 
    /// </summary>
    public class DesignModelPropertyDefinitionVM : DesignCorePropertyDefinitionVM
    {
        #region Properties

        /// <summary>
        /// Defaults to Domain, so when the constructor assigns Domain the setter sees no change and
        /// neither the handler nor the event fires.
        /// </summary>
        protected PartEnumType m_refOwnerPartType = PartEnumType.Domain;

        /// <summary>
        /// Get or set the <see cref="PartEnumType"/> of the owner <see cref="Type"/>.
        /// </summary>
        public PartEnumType OwnerPartType
        {
            get { return m_refOwnerPartType; }
            set
            {
                // The old value is kept so that both the handler and the event receive the value
                // being replaced.
                PartEnumType ePartEnumTypeOldValue = m_refOwnerPartType;

                if (m_refOwnerPartType != value)
                {
                    m_refOwnerPartType = value;
                    // The order is the handler, then the PropertyChanged notification, then the
                    // typed OwnerPartTypeChanged event; the handler is empty in this class.
                    HandleOwnerPartTypeChanged(ePartEnumTypeOldValue, m_refOwnerPartType);
                    NotifyPropertyChanged("OwnerPartType");
                    RaiseOwnerPartTypeChanged(ePartEnumTypeOldValue, m_refOwnerPartType);
                }
            }
        }

        /// <summary>
        /// Event raised when <see cref="OwnerPartType"/> is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PartEnumType> OwnerPartTypeChanged;

        /// <summary>
        /// Call when <see cref="OwnerPartType"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="OwnerPartType"/> old value.</param>
        /// <param name="refNewValue"><see cref="OwnerPartType"/> new value.</param>
        protected void RaiseOwnerPartTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
        {
            // Copying the delegate to a local keeps it from becoming null if the last subscriber
            // detaches between the check and the call.
            IFWPropertyChangedEventHandler<PartEnumType> refChanged = OwnerPartTypeChanged;

            if (refChanged != null)
                refChanged(this, new IFWPropertyChangedEventArgs<PartEnumType>(refOldValue, refNewValue));
        }

        #endregion // Properties

        #region Overriden members

        /// <see cref="SellaNex.Composer.Common.IPropertyStructureInfos.BindingName"/>.
        protected string m_strBindingName = "";
        /// <summary>
        /// A property is bindable whenever it has a getter, the same rule as the base class.
        /// </summary>
        public override bool IsBindable { get { return PropertyInfos.HasGetMethod; } }
        /// <summary>
        /// The value is fixed in the constructor from the part type and raw name; later changes to
        /// PropertyInfos or OwnerPartType do not update it.
        /// </summary>
        public override string BindingName { get { return m_strBindingName; } }
        public override bool IsBrowsable
        {
            // A null ExplicitIsBrowsable defers to the inherited value; true or false forces the
            // result.
            get { return ExplicitIsBrowsable ?? base.IsBrowsable; }
        }

        /// <see cref="DesignPropertyDefinitionVM.CreateDesignProperty"/>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider must be a DesignLocalCompositeVM whose Definition is a
            // DesignLocalCompositeDefinitionVM; otherwise the as casts give null and the member
            // accesses below throw.
            DesignLocalCompositeVM refLocalComposite = refProvider as DesignLocalCompositeVM;
            
            // The explicit type needs a public constructor taking the services locator, the
            // composite's model and this definition, in that order.
            if (ExplicitDesignPropertyType != null)
                return (DesignPropertyVM)Activator.CreateInstance(ExplicitDesignPropertyType, refLocalComposite.ServicesLocator, ((refLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model), this);

            return new DesignModelPropertyVM(refLocalComposite.ServicesLocator, ((refLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model), this);
        }

        /// <see cref="DesignPropertyDefinitionVM.CreatePropertyEditor"/>.
        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // The explicit editor type needs a constructor taking the services locator and the
            // design property.
            if (ExplicitEditorType != null)
                return (PropertyEditor)Activator.CreateInstance(ExplicitEditorType, ServicesLocator, refProperty);

            // A composite property whose owner model is an ExternalAssetModel gets a
            // RetainedPropertyEditor instead of the default editor.
            if (refProperty is DesignCompositePropertyVM && (refProperty as DesignCompositePropertyVM).OwnerModel != null &&
                (refProperty as DesignCompositePropertyVM).OwnerModel is ExternalAssetModel)
                return new RetainedPropertyEditor(ServicesLocator, refProperty);

            return new DefaultPropertyEditor(ServicesLocator, refProperty);
        }

        /// <see cref="DisposableObject.Dispose"/>.
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion // Overriden members


        /// <summary>
        /// These are read each time a design property or editor is created, so setting them affects
        /// only objects created afterwards.
        /// </summary>
        public Type ExplicitEditorType { get; set; }
        public Type ExplicitDesignPropertyType { get; set; }
        public bool? ExplicitIsBrowsable { get; set; }

        #region Constructor

        /// <summary>
        /// Initialize a new instance of <see cref="DesignModelPropertyDefinitionVM"/>.
        /// </summary>
        /// <param name="refServicesLocator">The service locator.</param>
        /// <param name="ePartType">The part type.</param>
        /// <param name="refPropertyInfos">The <see cref="IFWPropertyInfo"/>.</param>
        public DesignModelPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartType, IFWPropertyInfo refPropertyInfos)
            : base (refServicesLocator, refPropertyInfos)
        {
            // The prefix stays empty for any part type other than the three below, so BindingName
            // is then just the raw property name.
            string strBinding = "";

            OwnerPartType = ePartType;
            // Family takes the enum member's name; for example, Visual gives "Visual".
            Family = OwnerPartType.ToString();

            if (OwnerPartType == PartEnumType.Domain)
                strBinding = "DomainComponent/";
            else if (OwnerPartType == PartEnumType.Visual)
                strBinding = "View/";
            else if (OwnerPartType == PartEnumType.Presenter)
                strBinding = "ContainerInterface/";

            // For example, a Visual part with a property named "Text" gives "View/Text", and a
            // Presenter part gives "ContainerInterface/Text".
            m_strBindingName = strBinding + refPropertyInfos.Name;
        }

        #endregion // Constructor

        #region Virtual methods

        /// <summary>
        /// Called when <see cref="DesignCorePropertyDefinitionVM.OwnerType"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="DesignCorePropertyDefinitionVM.OwnerType"/> old value.</param>
        /// <param name="refNewValue"><see cref="DesignCorePropertyDefinitionVM.OwnerType"/> new value.</param>
        protected virtual void HandleOwnerTypeChanged(Type refOldValue, Type refNewValue)
        {
        }

        /// <summary>
        /// Called when <see cref="OwnerPartType"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="OwnerPartType"/> old value.</param>
        /// <param name="refNewValue"><see cref="OwnerPartType"/> new value.</param>
        protected virtual void HandleOwnerPartTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
        {
        }
        
        #endregion // Virtual methods
    }
}

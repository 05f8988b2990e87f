/*
 * Boolean design property meaning "use the experience style" for the owner's stylable properties
 * of StyleType. It is true when the owner holds none of those properties locally. Setting true
 * removes each local stylable property for which the current style has a value. Setting false adds
 * local copies from the current style for the missing ones. Handlers on the owner's property
 * collection switch the flag to false when a stylable property is added from elsewhere, and back
 * to true when the last one is removed. m_bIgnorePropertiesChanges silences these handlers while
 * SetValue itself edits the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common
{
    public class DesignUseExperienceStylePropertyVM : DesignCompositePropertyVM
    {
        /// <summary>
        /// Set for the whole of SetValue. Without it, each Add or Remove inside SetValue would fire
        /// the collection handlers and call SetValue again.
        /// </summary>
        private bool m_bIgnorePropertiesChanges;

        public StylablePropertyType StyleType
        {
            get;
            protected set;
        }

        public VisualModel OwnerVisualModel
        {
            get { return OwnerModel as VisualModel; }
        }

        public DesignUseExperienceStylePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignUseExperienceStylePropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            this.StyleType = refDefinition.StyleType;
            UpdateCurrentValue();
            // Value is seeded from CurrentValue because the collection handlers only act when
            // Value holds an explicit bool.
            this.Value = new DesignExplicityValueVM(this.CurrentValue);
        }

        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            // Handlers are detached from the old owner before being attached to the new one, so
            // only the current owner's collection drives this property.
            if (refOldValue != null && refOldValue.Properties != null)
            {
                refOldValue.Properties.ItemAdded -= OnPropertiesItemAdded;
                refOldValue.Properties.ItemRemoved -= OnPropertiesItemRemoved;
            }

            if (refNewValue != null && refNewValue.Properties != null)
            {
                refNewValue.Properties.ItemAdded += OnPropertiesItemAdded;
                refNewValue.Properties.ItemRemoved += OnPropertiesItemRemoved;
            }
        }

        private void OnPropertiesItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            if (!this.m_bIgnorePropertiesChanges)
            {
                bool bIsStylableProperty = false;

                if (e.Param is PropertyModel)
                {
                    bIsStylableProperty = IsStylableProperty(e.Param as PropertyModel);
                }

                // Acts only while the flag is true. Adding one stylable property switches it to
                // false, and SetValue(false) then adds style copies of the other missing stylable
                // properties.
                if (bIsStylableProperty && this.Value is DesignExplicityValueVM && (this.Value as DesignExplicityValueVM).ExplicitValue is bool && (bool)(this.Value as DesignExplicityValueVM).ExplicitValue)
                {
                    SetValue(new DesignExplicityValueVM(false));
                }
            }
        }
        private void OnPropertiesItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            if (!this.m_bIgnorePropertiesChanges)
            {
                if (this.ServicesLocator == null || OwnerModel == null)
                {
                    return;
                }

                bool bIsStylableProperty = false;

                if (e.Param is PropertyModel)
                {
                    bIsStylableProperty = IsStylableProperty(e.Param as PropertyModel);
                }

                // Acts only while the flag is false. It flips back to true only when no stylable
                // property is left, so removing one of two leaves it false.
                if (bIsStylableProperty && this.Value is DesignExplicityValueVM && (this.Value as DesignExplicityValueVM).ExplicitValue is bool && !(bool)(this.Value as DesignExplicityValueVM).ExplicitValue)
                {
                    bool bHasStylableProperties = HasStylableProperties();
                    if (!bHasStylableProperties)
                    {
                        SetValue(new DesignExplicityValueVM(true));
                    }
                }
            }
        }
        protected void UpdateCurrentValue()
        {
            if (this.ServicesLocator == null || OwnerModel == null)
            {
                return;
            }

            // No local stylable properties means the style is in use.
            this.CurrentValue = !HasStylableProperties();
        }

        private bool HasStylableProperties()
        {
            List<StylableProperty> stylableProperties = this.ServicesLocator.Resolve<IExperienceStylesService>().GetStylablePropertiesForType(this.StyleType);
            foreach (StylableProperty property in stylableProperties)
            {
                // A property counts only when both its Type and its Name match a stylable entry.
                if (OwnerModel.Properties.Any(model => model.Type == property.PropertyType && model.Name == property.PropertyName))
                {
                    return true;
                }
            }
            return false;
        }
        private bool IsStylableProperty(PropertyModel refPropertyCandidate)
        {
            List<StylableProperty> stylableProperties = this.ServicesLocator.Resolve<IExperienceStylesService>().GetStylablePropertiesForType(this.StyleType);
            foreach (StylableProperty property in stylableProperties)
            {
                if (property.PropertyType == refPropertyCandidate.Type && property.PropertyName == refPropertyCandidate.Name)
                {
                    return true;
                }
            }
            return false;
        }
        public override void PerformPropertyRemoving()
        {
            // Removal always throws, so this property stays on the owner.
            throw new Exception("Cannot remove this property.");
        }
        public override void SetValue(DesignValueVM refValue)
        {
            if (this.ServicesLocator == null || OwnerModel == null)
            {
                return;
            }

            this.m_bIgnorePropertiesChanges = true;
            
            DesignExplicityValueVM refExplicitValueVM = refValue as DesignExplicityValueVM;
            if (refExplicitValueVM != null && refExplicitValueVM.ExplicitValue is bool)
            {
                bool bUseStyle = (bool)refExplicitValueVM.ExplicitValue;
                PresentationModel refPresentationModel = this.ServicesLocator.Resolve<IPresentationModelService>().PresentationModel;
                ExperienceStyleModel refExperienceStyle = this.ServicesLocator.Resolve<IExperienceStylesService>().GetCurrentStyle(refPresentationModel);
                List<StylableProperty> stylableProperties = this.ServicesLocator.Resolve<IExperienceStylesService>().GetStylablePropertiesForType(this.StyleType);

                if (bUseStyle)
                {
                    foreach (StylableProperty property in stylableProperties)
                    {
                        // When switching to the style, a local property is removed only if the
                        // style has a value for it. A property the style lacks stays, and
                        // CurrentValue then remains false.
                        PropertyModel refExistingProperty = OwnerModel.Properties.FirstOrDefault(model => model.Type == property.PropertyType && model.Name == property.PropertyName);
                        if (refExistingProperty != null)
                        {
                            PropertyValueModel refPropertyValue = refExperienceStyle.GetPropertyValue(property.PropertyName, property.PropertyType);
                            if(refPropertyValue != null)
                            {
                                // The style's value is cloned into the property just before the
                                // property leaves the collection.
                                refExistingProperty.Value = refPropertyValue.Clone(this.ServicesLocator) as PropertyValueModel;
                                OwnerModel.Properties.Remove(refExistingProperty);
                            }
                        }
                    }
                }
                else
                {
                    foreach (StylableProperty property in stylableProperties)
                    {
                        PropertyModel refExistingProperty = OwnerModel.Properties.FirstOrDefault(model => model.Type == property.PropertyType && model.Name == property.PropertyName);
                        // Existing local properties keep their values; only missing ones are
                        // created, and only when the style defines a value for them.
                        if (refExistingProperty == null)
                        {
                            PropertyModel refNewProperty = new PropertyModel() { Name = property.PropertyName, Type = property.PropertyType, ServicesLocator = this.ServicesLocator };
                            PropertyValueModel refPropertyValue = refExperienceStyle.GetPropertyValue(property.PropertyName, property.PropertyType);
                            if (refPropertyValue != null)
                            {
                                refNewProperty.Value = refPropertyValue.Clone(this.ServicesLocator) as PropertyValueModel;
                                OwnerModel.Properties.Add(refNewProperty);
                            }
                        }
                    }
                }

            }

            // Recomputed from the resulting model, so CurrentValue can differ from the value that
            // was requested.
            UpdateCurrentValue();
            this.Value = refExplicitValueVM;
            // Cleared last, so the collection handlers resume only after every change above is
            // done.
            this.m_bIgnorePropertiesChanges = false;
        }
    }
}

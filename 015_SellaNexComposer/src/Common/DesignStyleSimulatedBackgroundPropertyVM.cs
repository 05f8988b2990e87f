/*
 * Controls a simulated background color shared across experience styles. The constructor applies a
 * light grey default through SetValue. SetValue acts when it gets an explicit IFWColor and the
 * resolved styles service is a ComposerExperienceStylesService. In that case it writes the color's
 * string form into the "SimulatedBackgroundColor" property of every style composite model,
 * creating the property where a style lacks it. It then stores the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Common;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignStyleSimulatedBackgroundPropertyVM : DesignCompositePropertyVM
    {
        public DesignStyleSimulatedBackgroundPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignStyleSimulatedBackgroundPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            SetValue(new DesignExplicityValueVM(new IFWColor("#FFE8E8E8")));
        }


        public override void SetValue(DesignValueVM refPropertyValue)
        {
            // Without a services locator or an owner model, the call returns before Value is
            // assigned.
            if (ServicesLocator == null || OwnerModel == null)
                return;

            DesignExplicityValueVM refSimulatedBackgroundColorValueVm = refPropertyValue as DesignExplicityValueVM;

            if (refSimulatedBackgroundColorValueVm != null && refSimulatedBackgroundColorValueVm.ExplicitValue is IFWColor)
            {
                IFWColor simColor = (IFWColor)refSimulatedBackgroundColorValueVm.ExplicitValue;
                // Other styles service implementations get no update, but Value is still assigned
                // below.
                if (ServicesLocator.Resolve<Presentation.Model.Services.IExperienceStylesService>() is ComposerExperienceStylesService)
                {
                    // Update styles models
                    ComposerExperienceStylesService expStylesService = ServicesLocator.Resolve<Presentation.Model.Services.IExperienceStylesService>() as ComposerExperienceStylesService;
                    List<CompositeModel> lstComposites = expStylesService.GetExperienceStyleCompositeModels();
                    foreach (CompositeModel stycompomodel in lstComposites)
                    {
                        // Matches the exact name, and only the first matching property is updated.
                        PropertyModel existingPropertyModel = stycompomodel.Properties.FirstOrDefault(model => model.Name == "SimulatedBackgroundColor");

                        if (existingPropertyModel != null)
                        {

                            // update the property value model of the style composite model
                            ValuePropertyValueModel newPropValueMode = new ValuePropertyValueModel { ExplicitValue = simColor.ToString() };

                            // not null at all security
                            if (newPropValueMode != null)
                                existingPropertyModel.Value = newPropValueMode.Clone(ServicesLocator) as PropertyValueModel;
                        }
                        else
                        {
                            // The style composite model doesn't have set a property definition for the simulated background color.
                            // This case is handled because not all the styles have the property definition to set the simulated background color.
                            PropertyModel newPropertyModel = new PropertyModel
                            {
                                Name = "SimulatedBackgroundColor",
                                Type = PartEnumType.Styles,
                                ServicesLocator = ServicesLocator
                            };

                            ValuePropertyValueModel newPropValueMode = new ValuePropertyValueModel { ExplicitValue = simColor.ToString() };
                            if (newPropValueMode != null)
                            {
                                // not null at all security
                                newPropertyModel.Value = newPropValueMode.Clone(ServicesLocator) as PropertyValueModel;
                                // The property is added to the style's own collection, so later
                                // calls find it and take the update branch.
                                stycompomodel.Properties.Add(newPropertyModel);
                            }

                        }

                    }
                }

            }

            // Stores the cast result, so a value that isn't a DesignExplicityValueVM sets Value to
            // null. An explicit value that isn't a color is stored without touching the styles.
            Value = refSimulatedBackgroundColorValueVm;
        }

        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
